// Stand-in for Unity (UnityEngine.SceneManagement): scenes built by code that a Launcher registers by name, loaded single or additive, unloaded. Unity is not on these machines; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public bool isLoaded
        {
            get { return SceneManager.Info(this)?.Loaded ?? false; }
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return PlayerLoop.LiveGameObjects.Where(g => g.transform.parent == null && g.OwnScene.handle == h).ToArray();
        }

        public bool Equals(Scene other)
        {
            return handle == other.handle;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene other && Equals(other);
        }

        public override int GetHashCode()
        {
            return handle;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handle == b.handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handle != b.handle;
        }
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo
        {
            public string Name;
            public string Path;
            public int BuildIndex;
            public bool Loaded;
        }

        private static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        private static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
        private static int nextHandle;
        private static Scene active;
        private static Scene building;
        private static Scene dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static void RegisterScene(string path, Action builder)
        {
            builders.Add(new KeyValuePair<string, Action>(path, builder));
        }

        private static string ShortName(string path)
        {
            string n = path.Replace('\\', '/');
            n = n.Substring(n.LastIndexOf('/') + 1);
            return n.EndsWith(".unity") ? n.Substring(0, n.Length - 6) : n;
        }

        internal static SceneInfo Info(Scene scene)
        {
            scenes.TryGetValue(scene.handle, out SceneInfo info);
            return info;
        }

        private static Scene NewScene(string name, string path, int buildIndex)
        {
            Scene s = new Scene(++nextHandle);
            scenes[s.handle] = new SceneInfo { Name = name, Path = path, BuildIndex = buildIndex, Loaded = true };
            return s;
        }

        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                if (dontDestroy.handle == 0)
                {
                    dontDestroy = NewScene("DontDestroyOnLoad", "", -1);
                }
                return dontDestroy;
            }
        }

        internal static Scene SceneForNewObjects
        {
            get { return building.handle != 0 ? building : GetActiveScene(); }
        }

        public static Scene GetActiveScene()
        {
            if (active.handle == 0)
            {
                active = NewScene("Untitled", "", -1);
            }
            return active;
        }

        public static Scene GetSceneByName(string name)
        {
            string shortName = ShortName(name);
            return new Scene(scenes.Where(p => p.Value.Loaded && p.Value.Name == shortName).Select(p => p.Key).FirstOrDefault());
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            PlayerLoop.AtNextFrame(() =>
            {
                LoadNow(sceneName, mode);
                op.Finish();
            });
            return op;
        }

        public static Scene LoadNow(string sceneName, LoadSceneMode mode)
        {
            string shortName = ShortName(sceneName);
            int index = builders.FindIndex(b => b.Key == sceneName || ShortName(b.Key) == shortName);
            if (index < 0)
            {
                throw new ArgumentException("Scene '" + sceneName + "' is not registered with the stand-in SceneManager.");
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (int h in scenes.Where(p => p.Value.Loaded && p.Key != dontDestroy.handle).Select(p => p.Key).ToList())
                {
                    UnloadNow(new Scene(h));
                }
            }
            Scene scene = NewScene(shortName, builders[index].Key, index);
            if (mode == LoadSceneMode.Single || active.handle == 0 || !active.isLoaded)
            {
                active = scene;
            }
            Scene outer = building;
            building = scene;
            try
            {
                using (PlayerLoop.DeferAwake())
                {
                    builders[index].Value();
                    SceneReferenceFiller.Fill(scene);
                }
            }
            finally
            {
                building = outer;
            }
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            PlayerLoop.AtNextFrame(() =>
            {
                UnloadNow(scene);
                op.Finish();
            });
            return op;
        }

        private static void UnloadNow(Scene scene)
        {
            SceneInfo info = Info(scene);
            if (info == null || !info.Loaded)
            {
                return;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                Object.DestroyImmediate(root);
            }
            info.Loaded = false;
            scenes.Remove(scene.handle);
            if (active == scene)
            {
                active = scenes.Where(p => p.Value.Loaded && p.Key != dontDestroy.handle).Select(p => new Scene(p.Key)).FirstOrDefault();
            }
            sceneUnloaded?.Invoke(scene);
        }
    }

    internal static class SceneReferenceFiller
    {
        // What Unity's editor puts behind a reference of an abstract kind: a graphic is an Image, a text a TextMeshProUGUI.
        private static readonly Type[] MadeForAbstract = { typeof(UnityEngine.UI.Image), typeof(TMPro.TextMeshProUGUI) };

        public static void Fill(Scene scene)
        {
            // The scene's controllers: the scripts its builder put on its root objects and directly under them (not the
            // engine's parts beside them, such as a canvas group, nor UI widgets), each one object of its kind that every
            // field of its type shares.
            List<Component> controllers = scene.GetRootGameObjects().SelectMany(g => g.transform.ChildList.Select(t => t.gameObject).Prepend(g))
                .SelectMany(g => g.LiveComponents).Where(c => c is MonoBehaviour && !(c is UnityEngine.EventSystems.UIBehaviour)).ToList();
            Dictionary<Type, Object> assets = new Dictionary<Type, Object>();
            HashSet<Component> done = new HashSet<Component>();
            bool more = true;
            while (more)
            {
                more = false;
                List<Component> components = scene.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<Component>(true)).Where(c => !done.Contains(c)).ToList();
                foreach (Component c in components)
                {
                    done.Add(c);
                    more = true;
                    FillObject(c, controllers, assets);
                }
            }
        }

        private static void FillObject(Component c, List<Component> controllers, Dictionary<Type, Object> assets)
        {
            foreach (FieldInfo f in ObjectCloner.SerializedFields(c.GetType()))
            {
                object value = f.GetValue(c);
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t))
                {
                    // A reference to the owner's own kind (a chain to the next one like it) stays empty: the
                    // scene would hold no such chain unless someone had set it.
                    if (value is Object o && o != null || t.IsInstanceOfType(c))
                    {
                        continue;
                    }
                    // A stand-in's private reference (a cache, such as a graphic's own rect) is not saved with the scene.
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    // A reference to an input action exists only for an action of an actions asset: a field
                    // the scene set to none stays empty.
                    if (t == typeof(UnityEngine.InputSystem.InputActionReference))
                    {
                        continue;
                    }
                    Object found = FindShared(t, c, controllers, assets) ?? MakeOwn(t, f.Name, c, assets);
                    if (found != null)
                    {
                        f.SetValue(c, found);
                    }
                }
                else if (value == null)
                {
                    f.SetValue(c, ObjectCloner.EmptyValue(t));
                }
                else if (IsPlainRecord(t))
                {
                    f.SetValue(c, FillPlain(value, 0));
                }
            }
        }

        // Unity serializes the values inside a serializable struct or class too: their arrays, lists and strings
        // are never null (object references in them stay as saved).
        private static bool IsPlainRecord(Type t)
        {
            return t.IsSerializable && !t.IsPrimitive && !t.IsEnum && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && t.Namespace?.StartsWith("System") != true;
        }

        private static object FillPlain(object record, int depth)
        {
            if (depth > 8)
            {
                return record;
            }
            foreach (FieldInfo f in ObjectCloner.SerializedFields(record.GetType()))
            {
                object value = f.GetValue(record);
                Type t = f.FieldType;
                if (typeof(Object).IsAssignableFrom(t))
                {
                    continue;
                }
                if (value == null)
                {
                    f.SetValue(record, ObjectCloner.EmptyValue(t));
                }
                else if (IsPlainRecord(t))
                {
                    f.SetValue(record, FillPlain(value, depth + 1));
                }
            }
            return record;
        }

        // A component beside the owner or above it (an item pointing at its list), else the scene's controller of that
        // type; an asset (a ScriptableObject) is one for the whole scene. A GameObject, a transform and any other
        // component (a widget: a selectable, a text, an image, a checkbox...) get objects of their own under the owner
        // (MakeOwn), as the saved scene holds each field's own.
        private static Object FindShared(Type t, Component owner, List<Component> controllers, Dictionary<Type, Object> assets)
        {
            if (assets.TryGetValue(t, out Object asset))
            {
                return asset;
            }
            if (!typeof(Component).IsAssignableFrom(t) || typeof(Transform).IsAssignableFrom(t))
            {
                return null;
            }
            return owner.gameObject.SelfAndAncestors(true).SelectMany(g => g.LiveComponents).FirstOrDefault(t.IsInstanceOfType)
                ?? controllers.FirstOrDefault(t.IsInstanceOfType);
        }

        private static Object MakeOwn(Type t, string fieldName, Component owner, Dictionary<Type, Object> assets)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                Type made = t.IsAbstract ? MadeForAbstract.FirstOrDefault(t.IsAssignableFrom) : t;
                if (made == null)
                {
                    return null;
                }
                // An object made under a UI object (a list's holder of items) is a UI object too.
                bool ui = owner.transform is RectTransform || t != typeof(Transform) && t != typeof(GameObject);
                GameObject go = new GameObject(fieldName, ui ? new[] { typeof(RectTransform) } : new Type[0]);
                go.transform.SetParent(owner.transform, false);
                return t == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(t) ? go.transform : go.AddComponent(made);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
            {
                Object made = ScriptableObject.CreateInstance(t);
                assets[t] = made;
                return made;
            }
            if (t == typeof(Material))
            {
                // A material asset without art: a blank one of its own for each field.
                return new Material((Shader)null) { name = fieldName };
            }
            return null;
        }
    }
}
