// Stand-in for the GartaVel carousel UI components: a plain replacement written from the game's callers; not the library's code.
using UnityEngine;
using UnityEngine.UI;

namespace GartaVel
{
    /// <summary>
    /// Marks a carousel whose items are toggles. The stand-in never animates, so moving stays false unless set.
    /// </summary>
    public class CarouselToggler : MonoBehaviour
    {
        /// <summary>True while the carousel is moving; clicks on its items are ignored meanwhile.</summary>
        public bool moving;
    }

    /// <summary>
    /// Steps through the children of its transform, one at a time and without animation. The child at the
    /// current index is the centred one; if it carries a Toggle, stepping switches that toggle on.
    /// </summary>
    public class CarouselRotator : MonoBehaviour
    {
        private int m_index;

        /// <summary>Always false: the stand-in steps at once.</summary>
        public bool IsAnimating
        {
            get { return false; }
        }

        /// <summary>
        /// Moves to the next child (down) or the previous one (up), wrapping round at the ends.
        /// </summary>
        public void Step(bool down)
        {
            int count = transform.childCount;
            if (count == 0)
            {
                return;
            }

            m_index = ((m_index + (down ? 1 : -1)) % count + count) % count;

            Toggle toggle = transform.GetChild(m_index).GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = true;
            }
        }
    }
}
