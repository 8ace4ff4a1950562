// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): plain components written from the game's callers; nothing is drawn, Render copies source to destination.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Base of the post effects that check their shader resources.
    /// </summary>
    public class PostEffectsBase : MonoBehaviour
    {
        /// <summary>Always true: the stand-in needs no resources.</summary>
        public virtual bool CheckResources()
        {
            return true;
        }
    }

    /// <summary>
    /// Base of the simple image effects.
    /// </summary>
    public class ImageEffectBase : MonoBehaviour
    {
    }

    /// <summary>
    /// Bloom; renders as a plain copy.
    /// </summary>
    public class BloomOptimized : PostEffectsBase
    {
        /// <summary>Copies source to destination.</summary>
        public void Render(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }
    }

    /// <summary>
    /// Blur with an amount; renders as a plain copy.
    /// </summary>
    public class Blur : MonoBehaviour
    {
        /// <summary>The blur amount.</summary>
        public float _amount;

        /// <summary>Copies source to destination.</summary>
        public void Render(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }
    }

    /// <summary>
    /// Motion blur; renders as a plain copy and keeps no accumulation texture.
    /// </summary>
    public class MotionBlur : ImageEffectBase
    {
        /// <summary>Copies source to destination.</summary>
        public void Render(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }

        /// <summary>Drops the accumulated frames; nothing is kept here.</summary>
        public void ResetAccumTexture()
        {
        }
    }

    /// <summary>
    /// Vignette and chromatic aberration; renders as a plain copy.
    /// </summary>
    public class VignetteAndChromaticAberration : PostEffectsBase
    {
        /// <summary>Vignette intensity.</summary>
        public float intensity;

        /// <summary>Chromatic aberration amount.</summary>
        public float chromaticAberration;

        /// <summary>Copies source to destination.</summary>
        public void Render(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);
        }
    }
}
