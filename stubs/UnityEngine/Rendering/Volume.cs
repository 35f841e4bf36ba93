// Stand-in for UnityEngine.Rendering GraphicsSettings / RenderPipelineAsset (engine) and VolumeProfile / VolumeComponent / VolumeParameter types (SRP Core package): keep the settings they are given; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : ScriptableObject { }

    public sealed class GraphicsSettings : Object
    {
        // The game runs on URP: one pipeline asset whose settings the options write into.
        public static RenderPipelineAsset currentRenderPipeline { get; } = new UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset();
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public abstract class VolumeParameter
    {
        internal abstract object boxed { get; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        /// <summary>
        /// overrideState is dropped, so no parameter records whether it overrides; Unity keeps that
        /// flag and uses it when blending volumes.
        /// </summary>
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        internal override object boxed => value;
        public void SetValue(VolumeParameter parameter) { if (parameter.boxed is T v) value = v; }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
}
