// Stand-in for the engine's post-processing package built-in effects (UnityEngine.Rendering.PostProcessing): their
// settings classes with the parameters the project reads by field name; the renderers draw nothing. Also the added
// effects the project's profile holds beside them (Recolor, Sharpen, Invert): their settings only, as UPPS finds them.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum VignetteMode { Classic = 0, Masked = 1 }

    public enum GradingMode { LowDefinitionRange = 0, HighDefinitionRange = 1, External = 2 }

    public enum Tonemapper { None = 0, Neutral = 1, ACES = 2, Custom = 3 }

    public enum KernelSize { Small = 0, Medium = 1, Large = 2, VeryLarge = 3 }

    [Serializable] public sealed partial class VignetteModeParameter : ParameterOverride<VignetteMode> { }

    [Serializable] public sealed partial class GradingModeParameter : ParameterOverride<GradingMode> { }

    [Serializable] public sealed partial class TonemapperParameter : ParameterOverride<Tonemapper> { }

    [Serializable] public sealed partial class KernelSizeParameter : ParameterOverride<KernelSize> { }

    [Serializable]
    [PostProcess(typeof(GrainRenderer), PostProcessEvent.AfterStack, "Unity/Grain")]
    public sealed partial class Grain : PostProcessEffectSettings
    {
        public BoolParameter colored = new BoolParameter { value = true };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter size = new FloatParameter { value = 1f };
        public FloatParameter lumContrib = new FloatParameter { value = 0.8f };
    }

    [Serializable]
    [PostProcess(typeof(ChromaticAberrationRenderer), PostProcessEvent.AfterStack, "Unity/Chromatic Aberration")]
    public sealed partial class ChromaticAberration : PostProcessEffectSettings
    {
        public TextureParameter spectralLut = new TextureParameter { value = null };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public BoolParameter fastMode = new BoolParameter { value = false };
    }

    [Serializable]
    [PostProcess(typeof(VignetteRenderer), PostProcessEvent.AfterStack, "Unity/Vignette")]
    public sealed partial class Vignette : PostProcessEffectSettings
    {
        public VignetteModeParameter mode = new VignetteModeParameter { value = VignetteMode.Classic };
        public ColorParameter color = new ColorParameter { value = new Color(0f, 0f, 0f, 1f) };
        public Vector2Parameter center = new Vector2Parameter { value = new Vector2(0.5f, 0.5f) };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter smoothness = new FloatParameter { value = 0.2f };
        public FloatParameter roundness = new FloatParameter { value = 1f };
        public BoolParameter rounded = new BoolParameter { value = false };
        public TextureParameter mask = new TextureParameter { value = null };
        public FloatParameter opacity = new FloatParameter { value = 1f };
    }

    [Serializable]
    [PostProcess(typeof(LensDistortionRenderer), PostProcessEvent.AfterStack, "Unity/Lens Distortion")]
    public sealed partial class LensDistortion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter intensityX = new FloatParameter { value = 1f };
        public FloatParameter intensityY = new FloatParameter { value = 1f };
        public FloatParameter centerX = new FloatParameter { value = 0f };
        public FloatParameter centerY = new FloatParameter { value = 0f };
        public FloatParameter scale = new FloatParameter { value = 1f };
    }

    [Serializable]
    [PostProcess(typeof(ColorGradingRenderer), PostProcessEvent.AfterStack, "Unity/Color Grading")]
    public sealed partial class ColorGrading : PostProcessEffectSettings
    {
        public GradingModeParameter gradingMode = new GradingModeParameter { value = GradingMode.HighDefinitionRange };
        public TonemapperParameter tonemapper = new TonemapperParameter { value = Tonemapper.None };
        public TextureParameter externalLut = new TextureParameter { value = null };
        public FloatParameter temperature = new FloatParameter { value = 0f };
        public FloatParameter tint = new FloatParameter { value = 0f };
        public ColorParameter colorFilter = new ColorParameter { value = new Color(1f, 1f, 1f, 1f) };
        public FloatParameter hueShift = new FloatParameter { value = 0f };
        public FloatParameter saturation = new FloatParameter { value = 0f };
        public FloatParameter brightness = new FloatParameter { value = 0f };
        public FloatParameter postExposure = new FloatParameter { value = 0f };
        public FloatParameter contrast = new FloatParameter { value = 0f };
    }

    [Serializable]
    [PostProcess(typeof(BloomRenderer), PostProcessEvent.AfterStack, "Unity/Bloom")]
    public sealed partial class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
        public FloatParameter softKnee = new FloatParameter { value = 0.5f };
        public FloatParameter clamp = new FloatParameter { value = 65472f };
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public FloatParameter anamorphicRatio = new FloatParameter { value = 0f };
        public ColorParameter color = new ColorParameter { value = new Color(1f, 1f, 1f, 1f) };
        public BoolParameter fastMode = new BoolParameter { value = false };
        public TextureParameter dirtTexture = new TextureParameter { value = null };
        public FloatParameter dirtIntensity = new FloatParameter { value = 0f };
    }

    [Serializable]
    [PostProcess(typeof(DepthOfFieldRenderer), PostProcessEvent.BeforeStack, "Unity/Depth of Field", false)]
    public sealed partial class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    [Serializable]
    [PostProcess(typeof(MotionBlurRenderer), PostProcessEvent.BeforeStack, "Unity/Motion Blur", false)]
    public sealed partial class MotionBlur : PostProcessEffectSettings
    {
        public FloatParameter shutterAngle = new FloatParameter { value = 270f };
        public IntParameter sampleCount = new IntParameter { value = 10 };
    }

    [Serializable]
    public sealed partial class Recolor : PostProcessEffectSettings
    {
        public ColorParameter edgeColor = new ColorParameter { value = new Color(0f, 0f, 0f, 0f) };
        public FloatParameter edgeThreshold = new FloatParameter { value = 0f };
        public FloatParameter edgeContrast = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed partial class Sharpen : PostProcessEffectSettings
    {
        public FloatParameter strength = new FloatParameter { value = 0f };
    }

    [Serializable]
    public sealed partial class Invert : PostProcessEffectSettings
    {
        public FloatParameter strength = new FloatParameter { value = 0f };
    }

    public sealed partial class GrainRenderer : PostProcessEffectRenderer<Grain>
    {
        public override void Render(PostProcessRenderContext context) { }
    }

    public sealed partial class ChromaticAberrationRenderer : PostProcessEffectRenderer<ChromaticAberration>
    {
        public override void Render(PostProcessRenderContext context) { }
    }

    public sealed partial class VignetteRenderer : PostProcessEffectRenderer<Vignette>
    {
        public override void Render(PostProcessRenderContext context) { }
    }

    public sealed partial class LensDistortionRenderer : PostProcessEffectRenderer<LensDistortion>
    {
        public override void Render(PostProcessRenderContext context) { }
    }

    public sealed partial class ColorGradingRenderer : PostProcessEffectRenderer<ColorGrading>
    {
        public override void Render(PostProcessRenderContext context) { }
    }

    public sealed partial class BloomRenderer : PostProcessEffectRenderer<Bloom>
    {
        public override void Render(PostProcessRenderContext context) { }
    }

    public sealed partial class DepthOfFieldRenderer : PostProcessEffectRenderer<DepthOfField>
    {
        public override void Render(PostProcessRenderContext context) { }
    }

    public sealed partial class MotionBlurRenderer : PostProcessEffectRenderer<MotionBlur>
    {
        public override void Render(PostProcessRenderContext context) { }
    }
}
