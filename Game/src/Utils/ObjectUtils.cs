using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Null test that also follows Unity's rule: a destroyed Unity object counts as null. Usable
        /// as a predicate, e.g. Where(ObjectUtils.NotNull).
        /// </summary>
        public static bool NotNull<T>(this T obj)
        {
            if (obj is Object unityObject)
            {
                return unityObject != null;
            }
            return obj != null;
        }

        /// <summary>Destroys every child object of the transform (at the end of the frame).</summary>
        public static void DestroyChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }

        public static RectTransform RectTransform(this Component component)
        {
            return (RectTransform)component.transform;
        }

        public static RectTransform RectTransform(this GameObject gameObject)
        {
            return (RectTransform)gameObject.transform;
        }

        /// <summary>True when a component on the object asks layout groups to skip it.</summary>
        public static bool ObjectIgnoresLayout(this RectTransform rectTransform)
        {
            foreach (var ignorer in rectTransform.GetComponents<ILayoutIgnorer>())
            {
                if (ignorer is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                if (ignorer.ignoreLayout)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Changes the pivot without moving the rectangle on screen.</summary>
        public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
        {
            Vector2 size = rectTransform.rect.size;
            Vector2 delta = pivot - rectTransform.pivot;
            rectTransform.pivot = pivot;
            rectTransform.anchoredPosition += new Vector2(delta.x * size.x, delta.y * size.y);
        }
    }
}
