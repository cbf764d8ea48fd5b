// Stand-in for Unity's assets and asset loading (UnityEngine): ScriptableObject, Material, Shader,
// Sprite, AssetBundle and the async operations that complete on the next frame. The mod's bundle
// is Unity editor output and is not rebuilt: AssetBundle.LoadFromFileAsync gives the bundle that
// the host's part placed at that path, else null, as Unity does for a missing file.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)System.Activator.CreateInstance(typeof(T), true);
    }

    public class Shader : Object { }

    public class Material : Object {
        public Shader shader { get; set; }
    }

    public class Sprite : Object { }

    public class SkinnedMeshRenderer : Component { }

    public class AsyncOperation {
        internal int doneFrame = Time.frameCount + 1;
        public bool isDone => Time.frameCount >= doneFrame;
        public float progress => isDone ? 1 : 0;
    }

    public class AssetBundleCreateRequest : AsyncOperation {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object {
        static readonly Dictionary<string, AssetBundle> placed = new Dictionary<string, AssetBundle>();
        readonly Object[] assets;

        AssetBundle(Object[] assets) => this.assets = assets;

        /// <summary>The host's part: puts a bundle of these assets at that path.</summary>
        public static AssetBundle Place(string path, params Object[] assets) => placed[Path.GetFullPath(path)] = new AssetBundle(assets);

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) {
            placed.TryGetValue(Path.GetFullPath(path), out var bundle);
            return new AssetBundleCreateRequest { assetBundle = bundle };
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object =>
            new AssetBundleRequest { asset = assets.OfType<T>().FirstOrDefault(a => a.name == name) };
    }
}
