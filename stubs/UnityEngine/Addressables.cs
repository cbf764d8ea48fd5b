// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets). The game's art is not here:
// a key gives the asset that the host's part placed under it, else a blank asset of the type asked,
// named by the key (the same one for the same key). Loads are served one a frame, in the order
// asked, and a handle's Result is null until its load is done.
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets {
    public class AsyncOperationHandle<T> : AsyncOperation {
        internal T asset;
        public T Result => isDone ? asset : default;
    }

    public static class Addressables {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static int lastDoneFrame;

        /// <summary>The host's part: puts a game asset under its address.</summary>
        public static void Place(string key, Object asset) => assets[key] = asset;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object {
            if(!assets.TryGetValue(key, out var asset)) {
                if(typeof(T) == typeof(GameObject)) {
                    var blank = new GameObject(key);
                    blank.SetActive(false);
                    asset = blank;
                }
                else {
                    asset = (Object)System.Activator.CreateInstance(typeof(T), true);
                    asset.name = key;
                }
                assets[key] = asset;
            }
            lastDoneFrame = Mathf.Max(lastDoneFrame, Time.frameCount) + 1;
            return new AsyncOperationHandle<T> { asset = (T)asset, doneFrame = lastDoneFrame };
        }
    }
}
