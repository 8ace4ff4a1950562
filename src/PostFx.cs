/*
 * Chains up to four image effects inside a single OnRenderImage: Awake disables the bloom,
 * vignette/chromatic-aberration, motion blur and blur components, and their Render methods are
 * then called in a fixed order, motion blur, bloom, blur, then vignette with chromatic aberration.
 * Two temporary buffers are swapped so each stage reads the previous stage's output. The flags
 * change through the setters, through an FxLevelChanged event that toggles bloom, and in Update,
 * which derives the chromatic aberration flag from its amount.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityStandardAssets.ImageEffects;

// Container class for post FX effects.
// You need to make sure you set execution order in project settings to be after the image effect classes.
[ExecuteInEditMode]
public class PostFx : MonoBehaviour
{
    [SerializeField]
    private bool                            m_bloomEnabled = true;
    [SerializeField]
    private bool                            m_vignetteEnabled = true;
    [SerializeField]
    private bool                            m_chromaticAberrationEnabled = true;
    [SerializeField]
    private bool                            m_motionBlurEnabled = true;
    [SerializeField]
    private bool                            m_blurEnabled;
    [SerializeField]
    private float                           m_chromaticAberration;

    private BloomOptimized                  m_bloom;
    private VignetteAndChromaticAberration  m_vignetteCa;
    private MotionBlur                      m_motionBlur;
    private Blur                            m_blur;

    /// <summary>
    /// When this is false, OnRenderImage does nothing but copy the frame through.
    /// </summary>
    private bool                            HasFx                   { get { return m_motionBlurEnabled || m_bloomEnabled || m_vignetteEnabled || m_chromaticAberrationEnabled || m_blurEnabled; } }

    public void                             SetBlurEnabled(bool enable) { m_blurEnabled = enable; }
    /// <summary>
    /// This writes straight to the Blur component, so it relies on Awake having already run.
    /// </summary>
    public void                             SetBlurAmount(float amount) { m_blur._amount = amount; }
    public void                             SetBloomEnabled(bool enable) 
                                            { 
                                                // SupportsBloom returns true, so the requested value
                                                // passes through unchanged; the same holds for the
                                                // vignette and motion blur setters.
                                                if (!SupportsBloom())
                                                {
                                                    enable = false;
                                                }

                                                m_bloomEnabled = enable; 
                                            }
    public void                             SetVignetteEnabled(bool enable)
                                            {
                                                if (!SupportsVignette())
                                                {
                                                    enable = false;
                                                }

                                                m_vignetteEnabled = enable; 
                                                if (!enable) 
                                                { 
                                                    // These turn off immediately - so we just set the intensity to 0 so the loop fx can fade away by itself.
                                                    m_vignetteCa.intensity = 0f; 
                                                } 
                                            }
    public void                             SetChromaticAberration(float amount) { m_chromaticAberration = amount; }
    public void                             SetMotionBlurEnabled(bool enable) 
                                            { 
                                                if (!SupportsMotionBlur())
                                                {
                                                    enable = false;
                                                }

                                                m_motionBlurEnabled = enable; 
                                                // Turning motion blur back on resets its
                                                // accumulation texture, so frames from before it was
                                                // switched off are not blended into new ones.
                                                if (enable) 
                                                { 
                                                    m_motionBlur.ResetAccumTexture(); 
                                                } 
                                            }
    
    private void                            Awake( )
    {
        m_bloom = GetComponent<BloomOptimized>( );
        m_vignetteCa = GetComponent<VignetteAndChromaticAberration>( );
        m_motionBlur = GetComponent<MotionBlur>( );

        // Disabled so the camera does not run these effects on its own; they only render when
        // OnRenderImage calls them. All four components must be on this GameObject, because the
        // GetComponent results are used directly.
        m_bloom.enabled = false;
        m_vignetteCa.enabled = false;
        m_motionBlur.enabled = false;
        
        m_blur = GetComponent<Blur>();
        m_blur.enabled = false;

        // We check for resources now - if we didn't, other gameobjects that use PostFX might not have their dependencies initialised (ie expensive if these are the first effects triggered).
        m_bloom.CheckResources();
        m_vignetteCa.CheckResources();

        EventManager        eventManager = EventManager.Instance;
        // When no EventManager exists, for example in edit mode or before Boot has created one, no
        // subscription is made and bloom keeps its serialized setting.
        if (eventManager != null)
        {
            eventManager.RegisterEventCallback(EventManager.Event.FxLevelChanged, OnFxLevelChanged);
        }
    }

    private void                            OnFxLevelChanged(object userdata)
    {
        // Bloom is only enabled above the minimum fx level.
        bool            enableBloom = SaveController.Instance.CurrentFxLevel > SaveController.FxLevelMin;
        SetBloomEnabled(enableBloom);
    }
    private void                            Update( )
    {
        // Chromatic aberration is enabled whenever its amount is non-zero.
        if (m_chromaticAberration != m_vignetteCa.chromaticAberration)
        {
            m_vignetteCa.chromaticAberration = m_chromaticAberration;
            m_chromaticAberrationEnabled = m_chromaticAberration != 0f;
        }
    }

    // Called by camera to apply image effect
    void                                    OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!HasFx)
        {
            // With no effect enabled, the frame is copied as is and no temporary buffers are
            // taken.
            Graphics.Blit(source, destination);
            return;
        }

        int                 width = source.width;
        int                 height = source.height;
        // Both buffers match the source size and are taken from Unity's temporary pool each frame,
        // then returned at the end.
        RenderTexture       tempBuffer1 = RenderTexture.GetTemporary(width, height, 24);
        RenderTexture       tempBuffer2 = RenderTexture.GetTemporary(width, height, 24);

        // The stages read and write only these two buffers, so the frame is copied into one of
        // them first.
        Graphics.Blit(source, tempBuffer2);

        RenderTexture       currentSource = tempBuffer2;
        RenderTexture       currentTarget = tempBuffer1;

        if (m_motionBlurEnabled)
        {
            // If no later stage will run, this stage is the last one, so its target is set to null
            // and it renders to the screen instead of into a buffer.
            if (!m_bloomEnabled && !m_vignetteEnabled && !m_chromaticAberrationEnabled && !m_blurEnabled)
            {
                currentTarget = null;
            }

            if (currentTarget)
            {
                // DiscardContents marks the buffer's old contents as not needed before this stage
                // overwrites them.
                currentTarget.DiscardContents();
            }

            m_motionBlur.Render(currentSource, currentTarget);
            // The swap makes this stage's output the next stage's input. With every stage on:
            // motion blur goes from tempBuffer2 to tempBuffer1, bloom from 1 to 2, blur from 2 to
            // 1, and the vignette reads tempBuffer1 into destination.
            RenderTexture   temp = currentSource;
            currentSource = currentTarget;
            currentTarget = temp;
        }

        if (m_bloomEnabled)
        {
            if (!m_vignetteEnabled && !m_chromaticAberrationEnabled && !m_blurEnabled)
            {
                currentTarget = null;
            }

            if (currentTarget)
            {
                currentTarget.DiscardContents();
            }

            m_bloom.Render(currentSource, currentTarget);
            RenderTexture   temp = currentSource;
            currentSource = currentTarget;
            currentTarget = temp;
        }

        if (m_blurEnabled)
        {
            if (!m_vignetteEnabled && !m_chromaticAberrationEnabled)
            {
                currentTarget = null;
            }

            if (currentTarget)
            {
                currentTarget.DiscardContents();
            }

            m_blur.Render(currentSource, currentTarget);
            RenderTexture   temp = currentSource;
            currentSource = currentTarget;
            currentTarget = temp;
        }

        if (m_vignetteEnabled || m_chromaticAberrationEnabled)
        {
            // The vignette stage is always last and is the only stage that writes to destination.
            m_vignetteCa.Render(currentSource, destination);
        }

        // Both buffers are released on every path after the early return, so none are held from
        // one frame to the next.
        RenderTexture.ReleaseTemporary(tempBuffer2);
        RenderTexture.ReleaseTemporary(tempBuffer1);
    }

    private bool                    SupportsMotionBlur( ) { return true; }
    private bool                    SupportsVignette( ) { return true; }
    private bool                    SupportsBloom( ) { return true; }
}
