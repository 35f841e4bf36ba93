// Stand-in for UnityEngine.Rendering.Universal types (URP package): the pipeline asset, renderer features and depth-of-field settings keep the values they are given.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public int msaaSampleCount { get; set; } = 1;
        public bool supportsHDR { get; set; } = true;
        /// <summary>
        /// URP clamps a negative shadow distance to 0; this stub keeps the value as given.
        /// </summary>
        public float shadowDistance { get; set; } = 50f;
    }

    public class ScriptableRendererFeature : ScriptableObject
    {
        bool _active = true;
        /// <summary>
        /// Nothing here reads the stored flag. In URP it backs isActive.
        /// </summary>
        public void SetActive(bool active) { _active = active; }
    }

    public enum DepthOfFieldMode { Off = 0, Gaussian = 1, Bokeh = 2 }

    public sealed class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode>
    {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public DepthOfFieldModeParameter mode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter gaussianStart = new MinFloatParameter(10f, 0f);
        public MinFloatParameter gaussianEnd = new MinFloatParameter(30f, 0f);
        public ClampedFloatParameter gaussianMaxRadius = new ClampedFloatParameter(1f, 0.5f, 1.5f);
    }
}
