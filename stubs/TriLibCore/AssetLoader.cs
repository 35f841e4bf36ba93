// Stand-in for TriLibCore (TriLib model loader): loads nothing; the model is a blank placeholder GameObject named after the file, put under the wrapper, and the callbacks are answered at once.
using System;
using System.IO;
using UnityEngine;

namespace TriLibCore
{
    public interface IContextualizedError { }

    public class AssetLoaderOptions : ScriptableObject
    {
        public bool AutomaticallyPlayLegacyAnimations;
    }

    public class AssetLoaderContext { }

    public static class AssetLoader
    {
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false) => new AssetLoaderOptions();

        /// <summary>
        /// Unlike TriLib, the stream is never read: every callback runs before this returns,
        /// onError never runs, and the context holds no loaded model.
        /// </summary>
        public static AssetLoaderContext LoadModelFromStream(Stream stream, string filename = null, string fileExtension = null,
            Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null,
            object customContextData = null, bool haltTask = false, Action<AssetLoaderContext> onPreLoad = null, bool isZipFile = false)
        {
            var root = new GameObject(Path.GetFileNameWithoutExtension(filename ?? "Model"));
            if (wrapperGameObject != null) root.transform.parent = wrapperGameObject.transform;
            var context = new AssetLoaderContext();
            onPreLoad?.Invoke(context);
            onLoad?.Invoke(context);
            onProgress?.Invoke(context, 1f);
            onMaterialsLoad?.Invoke(context);
            return context;
        }
    }
}
