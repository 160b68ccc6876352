// Stand-in for Unity (UnityEngine): Instantiate's cloning (GameObject with children and components, serialized fields copied, inner references re-pointed). Unity is not on these machines; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private static readonly string[] standInNamespaces = { "UnityEngine", "TMPro", "DG.", "Cinemachine", "FMOD", "Mirror", "Steamworks", "ModIO", "Unity.", "kcp2k" };
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(ScriptableObject) };

        private static bool IsStandIn(Type t)
        {
            string ns = t.Namespace ?? "";
            return standInNamespaces.Any(p => ns == p.TrimEnd('.') || ns.StartsWith(p.EndsWith(".") ? p : p + "."));
        }

        private static bool HasAttribute(FieldInfo f, string name)
        {
            return f.GetCustomAttributes(true).Any(a => a.GetType().Name == name);
        }

        private static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType && IsStandIn(t))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer)
            {
                return false;
            }
            // Arrays and lists are accepted at any nesting here, so a jagged array or a list of
            // lists is copied. Unity serializes neither, and its clone would leave such a field at
            // its default.
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return SerializableType(t.GetGenericArguments()[0]);
            }
            return t.IsSerializable || IsEventType(t);
        }

        private static bool IsEventType(Type t)
        {
            return (t.Namespace ?? "") == "UnityEngine.Events";
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !coreTypes.Contains(t); t = t.BaseType)
            {
                bool standIn = IsStandIn(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (standIn)
                    {
                        fields.Add(f);
                        continue;
                    }
                    bool marked = f.IsPublic || HasAttribute(f, "SerializeField") || HasAttribute(f, "SerializeFieldAttribute");
                    // A [SerializeReference] field is copied like any other, so one plain object
                    // reached from two such fields becomes two separate copies. Unity keeps that
                    // sharing within the cloned object.
                    bool reference = HasAttribute(f, "SerializeReference") || HasAttribute(f, "SerializeReferenceAttribute");
                    if (!f.IsInitOnly && (reference || marked && SerializableType(f.FieldType)))
                    {
                        fields.Add(f);
                    }
                }
            }
            FieldInfo[] result = fields.ToArray();
            fieldCache[type] = result;
            return result;
        }

        internal static object EmptyValue(Type t)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(t);
            }
            if (t.IsClass && !t.IsAbstract && (t.IsSerializable || IsEventType(t)) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                return CloneScriptableObject(so);
            }
            GameObject sourceRoot = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject cloneRoot = CreateShells(sourceRoot, null, map);
            cloneRoot.name = sourceRoot.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component source && !(pair.Key is Transform))
                {
                    CopyFields(source, pair.Value, map);
                }
            }
            Transform src = sourceRoot.transform;
            Transform dst = cloneRoot.transform;
            MakeLive(cloneRoot);
            if (parent != null)
            {
                if (worldPositionStays)
                {
                    dst.position = src.position;
                    dst.rotation = src.rotation;
                }
                dst.SetParent(parent, worldPositionStays);
            }
            else
            {
                dst.localPosition = src.position;
                dst.localRotation = src.rotation;
            }
            if (position.HasValue)
            {
                dst.position = position.Value;
            }
            if (rotation.HasValue)
            {
                dst.rotation = rotation.Value;
            }
            if (cloneRoot.activeInHierarchy)
            {
                PlayerLoop.HierarchyActiveChanged(cloneRoot, true);
            }
            return map[original];
        }

        private static GameObject CreateShells(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            Transform st = source.transform;
            Transform t = (Transform)Activator.CreateInstance(st.GetType(), true);
            GameObject go = new GameObject(source.name, t, true);
            go.tag = source.tag;
            go.layer = source.layer;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            map[st] = t;
            CopyTransform(st, t);
            if (parent != null)
            {
                parent.ChildList.Add(t);
                t.SetParentSilently(parent);
            }
            if (!source.activeSelf)
            {
                go.SetActive(false);
            }
            foreach (Component c in source.LiveComponents)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                PlayerLoop.ComponentAdded(copy);
                if (c is Behaviour b && !b.enabled)
                {
                    ((Behaviour)copy).enabled = false;
                }
                map[c] = copy;
            }
            foreach (Transform child in st.ChildList.ToList())
            {
                if (!child.destroyed)
                {
                    CreateShells(child.gameObject, t, map);
                }
            }
            return go;
        }

        private static void CopyTransform(Transform s, Transform d)
        {
            if (s is RectTransform rs && d is RectTransform rd)
            {
                rd.anchorMin = rs.anchorMin;
                rd.anchorMax = rs.anchorMax;
                rd.pivot = rs.pivot;
                rd.sizeDelta = rs.sizeDelta;
                rd.anchoredPosition3D = rs.anchoredPosition3D;
            }
            else
            {
                d.localPosition = s.localPosition;
            }
            d.localRotation = s.localRotation;
            d.localScale = s.localScale;
        }

        private static void MakeLive(GameObject root)
        {
            foreach (GameObject go in root.SelfAndDescendants(true).ToList())
            {
                go.isAsset = false;
                go.MoveToScene(SceneManagement.SceneManager.SceneForNewObjects);
                PlayerLoop.Register(go);
            }
        }

        private static ScriptableObject CloneScriptableObject(ScriptableObject original)
        {
            ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFieldsOnly(original, copy, map);
            copy.name = original.name + "(Clone)";
            PlayerLoop.ScriptableObjectCreated(copy);
            return copy;
        }

        private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            CopyFieldsOnly(source, target, map);
        }

        private static void CopyFieldsOnly(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null stays null here. For a field that is not [SerializeReference], Unity's
            // serializer holds no null string, array, list or serializable class, so its clone
            // gets an empty one instead, as EmptyValue builds.
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            // A call saved on an event (a listener on a prefab's own object) calls the copy of that object.
            if (value is Delegate call && call.Target is Object target && map.TryGetValue(target, out Object copyTarget))
            {
                return Delegate.CreateDelegate(call.GetType(), copyTarget, call.Method);
            }
            Type t = value.GetType();
            // Past 8 nested levels a value is returned as it is, shared with the original rather
            // than copied. Unity's serializer instead stops at a depth limit of 10.
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 8)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (!t.IsValueType && (t.IsSerializable || IsEventType(t)) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in SerializedFields(t))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                }
                return copy;
            }
            if (t.IsValueType && !IsStandIn(t) && t.IsSerializable)
            {
                object copy = value;
                foreach (FieldInfo f in SerializedFields(t))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                }
                return copy;
            }
            return value;
        }
    }
}
