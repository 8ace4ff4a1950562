using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Changes image sprite at runtime based on the aspect ratio the set of images was configured with.
/// 
/// Since Clockwork is done with a reference resolution, this generates an issue for images that don't scale as well as they could (icon).
/// To that end I've taken a similar approach to what gartavel does in the way of a priority multiple resolution image selection.
/// </summary>
public class ImageSelector : MonoBehaviour {
    [Serializable]
    public class ImageSetting {
        /// <summary>
        /// Screen width divided by screen height that this sprite is meant for.
        /// </summary>
        public float AspectRatio;
        public Sprite Sprite;
    }

    [SerializeField]
    ImageSetting[] m_imageSettings;

    void Awake() {
        var image = GetComponent<Image>();

        // get the "floating point" aspect ratio
        float ratio = (float)Screen.width / Screen.height;

        // Get the image setting closest to the aspect ratio.
        // We pick the sprite which has the largest aspect ratio that is still smaller than the output aspect ratio.
        int closestIdx = -1;
        // The width is cast first because integer division would drop the fraction. For example,
        // 1920 / 1080 gives about 1.78.
        for(int i = 0; i < m_imageSettings.Length; i++) {
            var setting = m_imageSettings[i];
            // The comparison is strict, so a setting equal to the screen ratio is never chosen.
            // Settings of 1.33 and 1.77 on a 1.6 screen pick 1.33.
            if(ratio > setting.AspectRatio) {
                if(closestIdx == -1 || setting.AspectRatio > m_imageSettings[closestIdx].AspectRatio) {
                    closestIdx = i;
                }
            }
        }

        // If every setting's ratio is at or above the screen's, the sprite set on the Image stays.
        if(closestIdx != -1) {
            image.sprite = m_imageSettings[closestIdx].Sprite;
        }
    }
}
