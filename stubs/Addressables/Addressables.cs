// Stand-in for Unity Addressables (UnityEngine.AddressableAssets): addresses resolve through a registry the Launcher fills (scenes hand on to the SceneManager stand-in, assets are objects). See README.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base("No Location found for Key=" + key + ", Type=" + type)
        {
            Key = key;
        }

        public object Key { get; }
    }

    public static class Addressables
    {
        static readonly Dictionary<string, object> assets = new Dictionary<string, object>();
        static readonly HashSet<string> scenes = new HashSet<string>();
        static readonly HashSet<GameObject> instances = new HashSet<GameObject>();

        public static void RegisterAsset(string address, object asset)
        {
            assets[address] = asset;
        }

        public static void RegisterScene(string address, Action builder)
        {
            scenes.Add(address);
            SceneManager.RegisterScene(address, builder);
        }

        static string Address(object key)
        {
            return key is AssetReference reference ? reference.RuntimeKey as string : key as string ?? key?.ToString();
        }

        static AsyncOperationHandle<T> Fail<T>(object key)
        {
            var exception = new InvalidKeyException(Address(key), typeof(T));
            Debug.LogError(exception.Message);
            return AsyncOperationHandle<T>.Failed(exception);
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var address = Address(key);
            if (address != null && assets.TryGetValue(address, out var asset) && asset is TObject typed)
            {
                return AsyncOperationHandle<TObject>.Succeeded(typed);
            }
            return Fail<TObject>(key);
        }

        /// <summary>
        /// trackHandle is ignored in this stub and every instance is tracked; in Addressables a
        /// false value leaves the instance unknown to ReleaseInstance.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var address = Address(key);
            if (address != null && assets.TryGetValue(address, out var asset) && asset is GameObject prefab)
            {
                var instance = parent != null ? Object.Instantiate(prefab, parent, instantiateInWorldSpace) : Object.Instantiate(prefab);
                instances.Add(instance);
                return AsyncOperationHandle<GameObject>.Succeeded(instance);
            }
            return Fail<GameObject>(key);
        }

        // With activateOnLoad the scene is built at once; otherwise SceneInstance.ActivateAsync builds it.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            var address = Address(key);
            if (address == null || !scenes.Contains(address))
            {
                return Fail<SceneInstance>(key);
            }
            var loading = new SceneInstance.Loading { Address = address, Mode = loadMode };
            if (activateOnLoad)
            {
                loading.Scene = SceneManager.LoadNow(address, loadMode);
                loading.Activated = true;
            }
            return AsyncOperationHandle<SceneInstance>.Succeeded(new SceneInstance(loading));
        }

        // Only instances made by InstantiateAsync are released (destroyed); any other object answers false.
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null || !instances.Remove(instance))
            {
                return false;
            }
            Object.Destroy(instance);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            handle.MarkReleased();
            return ReleaseInstance(handle.Result);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            // This stub only marks the handle released; Addressables also lowers the reference
            // count and can unload the asset.
            handle.MarkReleased();
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        string m_AssetGUID;

        AsyncOperationHandle operation;

        public AssetReference()
        {
        }

        public virtual object RuntimeKey => m_AssetGUID;

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            // Loading again while the earlier handle is valid is not checked in this stub;
            // Addressables logs an error for an AssetReference that is already loaded.
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            operation = handle;
            return handle;
        }

        public override string ToString()
        {
            return "[" + m_AssetGUID + "]";
        }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            return LoadAssetAsync<TObject>();
        }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
    }
}
