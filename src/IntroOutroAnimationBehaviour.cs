/*
 * Base for staggered intro/outro reveals over a list of grid animators. PlayAnims records the
 * reveal flag and runs a start pass through StartStopAnim. It then waits 0.1 s and hands off to
 * the derived coroutine chosen by AnimationType. Derived coroutines can use PlayIndices to enable
 * animators one at a time across a duration and report progress through callbacks. PlayIndices
 * then runs the stop pass. Animator list positions map to grid cells as x + y * LevelData.X_SIZE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class IntroOutroAnimationBehaviour : MonoBehaviour
{
    // Type of intro/outro animation
    public enum AnimationType : int
    {
        None = 0,
        Random,
        SweepLeftRight,
        SweepRightLeft,
        SweepBottomTop,
        SweepTopBottom,
        SweepBottomLeftTopRight,
        SweepTopRightBottomLeft,
        Radial,
        PinWipeFromPlayer,
    }

    // Callback called when we play a specific animation in the reveal
    public delegate void PlayCallback(int index, string anim);
    // Callback called when the start/stop an animation
    public delegate void StartStopCallback(bool start, string anim, int index);
    // Callback called every frame with timing information
    public delegate void TimerCallback(bool intro, float normalisedTime);

    // Automatic info detection for outro/intro
    protected bool CurrentAnimIsReveal { get; set; }

    // Main coroutine all animations are implemented via
    protected IEnumerator PlayAnims(AnimationType animType, string anim, StartStopCallback startStopCallback, IList animators, List<Vector2I> positions = null, bool reveal = false)
    {
        // Set before anything else, so the flag reflects this call for the whole chosen coroutine
        // and stays set afterwards.
        CurrentAnimIsReveal = reveal;

        // In the start pass, targeted animators get scale 0 for "Intro" and scale 1 for any other
        // clip.
        StartStopAnim(true, anim, startStopCallback, animators, positions);

        // A little time for animator's start state to update
        yield return new WaitForSeconds(0.1f);

        // AnimationType.None has no case, so only the start pass and the delay happen.
        switch (animType)
        {
            case AnimationType.Random:
                yield return StartCoroutine(PlayRandom(anim));
                break;
            case AnimationType.SweepLeftRight:
                yield return StartCoroutine(PlaySweepHorizontal(true, anim));
                break;
            case AnimationType.SweepRightLeft:
                yield return StartCoroutine(PlaySweepHorizontal(false, anim));
                break;
            case AnimationType.SweepTopBottom:
                yield return StartCoroutine(PlaySweepVertical(true, anim));
                break;
            case AnimationType.SweepBottomTop:
                yield return StartCoroutine(PlaySweepVertical(false, anim));
                break;
            case AnimationType.SweepBottomLeftTopRight:
                yield return StartCoroutine(PlaySweepDiagonal(true, anim));
                break;
            case AnimationType.SweepTopRightBottomLeft:
                yield return StartCoroutine(PlaySweepDiagonal(false, anim));
                break;
            case AnimationType.Radial:
                yield return StartCoroutine(PlayRadial(anim, positions));
                break;
            case AnimationType.PinWipeFromPlayer:
                yield return StartCoroutine(PlayPinWipe(anim, positions));
                break;
        }
    }

    // Coroutines in classes that derive from this one
    protected abstract IEnumerator PlayRandom(string anim);
    protected abstract IEnumerator PlaySweepHorizontal(bool leftToRight, string anim);
    protected abstract IEnumerator PlaySweepVertical(bool topToBottom, string anim);
    protected abstract IEnumerator PlaySweepDiagonal(bool leftRight, string anim);
    /// <summary>
    /// Receives the positions list passed to PlayAnims, which may be null.
    /// </summary>
    protected abstract IEnumerator PlayRadial(string anim, List<Vector2I> indices = null);
    protected abstract IEnumerator PlayPinWipe(string anim, List<Vector2I> indices = null);

    // Start or stop the animators
    protected void StartStopAnim(bool start, string anim, StartStopCallback callback, IList animators, List<Vector2I> positions)
    {
        // Any clip name other than exactly "Intro" is treated as an outro for the scale choices
        // below.
        bool intro = anim == "Intro";

        for (int i = 0; i < animators.Count; i++)
        {
            Animator animator = animators[i] as Animator;
            bool good = true;

            // With a positions filter, only indices equal to some cell's x + y * X_SIZE are
            // touched. For example, if X_SIZE were 10, cell (3,2) would select index 23.
            if (positions != null)
            {
                good = false;

                for (int j = 0; j < positions.Count; j++)
                {
                    Vector2I v = positions[j];
                    if (v.x + v.y * LevelData.X_SIZE == i)
                    {
                        good = true;
                        break;
                    }
                }
            }

            // Entries that are not Animators come out null from the cast. Those entries and
            // inactive objects are skipped and get no callback.
            if ((animator != null) && (animator.gameObject.activeSelf))
            {
                if (good)
                {
                    if (callback != null)
                    {
                        callback(start, anim, i);
                    }

                    // Start hides intro targets and shows outro targets. Stop disables the
                    // animator and leaves the opposite end scale.
                    if (start)
                    {
                        animator.transform.localScale = intro ? Vector3.zero : Vector3.one;
                    }
                    else
                    {
                        animator.enabled = false;
                        animator.transform.localScale = intro ? Vector3.one : Vector3.zero;
                    }
                }
            }
        }
    }

    // Reset each animators transform
    protected void PrimeAnims(Animator[] animators)
    {
        // Each element must be non-null, or setting enabled below throws.
        Debug.Assert(animators != null);

        for (int i = 0; i < animators.Length; i++)
        {
            Animator animator = animators[i];
            // Each animator ends up disabled with scale 0 until PlayIndices enables and plays it.
            animator.enabled = true;
            animator.enabled = false;
            animator.transform.localScale = Vector3.zero;
        }
    }

    protected IEnumerator PlayIndices(List<int> indices, string anim, float duration, PlayCallback playCallback, StartStopCallback startStopCallback, TimerCallback timerCallback, Animator[] animators, List<Vector2I> positions = null)
    {
        bool intro = anim == "Intro";

        // indices must not be empty, or this throws. The last entry's clip length decides how long
        // to wait after the final start.
        int lastIndex = indices[indices.Count - 1];

        // This is the stagger interval. For example, a 2 s duration over 4 indices starts one
        // animator every 0.5 s.
        float time = duration / indices.Count;

        float clipLength = animators[lastIndex].GetClipLength(anim);

        // GetClipLength returns 0 for an unknown clip, leaving just the duration. For example, 2 s
        // plus a 1 s clip makes progress run over 3 s.
        float totalTime = duration + clipLength;

        float timer = 0f;
        float totalTimer = 0;

        float remainder = 0f;

        for (int j = 0; j < indices.Count; j++)
        {
            int i = indices[j];

            if (playCallback != null)
            {
                playCallback(i, anim);
            }

            Animator animator = animators[i];
            animator.enabled = true;
            animator.Play(anim);

            // Overshoot carries into the next interval. For example, reaching 0.52 on a 0.5
            // interval starts the next wait at 0.02. If the carry already reaches the interval,
            // the next animator starts in the same frame.
            for (timer = remainder; timer < time;)
            {
                float dt = Time.deltaTime;
                totalTimer += dt;
                timer += dt;

                if (timerCallback != null)
                {
                    // This can slightly exceed 1 near the end, because timers overshoot by up to
                    // one frame.
                    float normalisedTime = totalTimer / totalTime;
                    timerCallback(intro, normalisedTime);
                }

                yield return null;
            }

            remainder = timer - time;
        }

        // The trailing wait lasts totalTime minus the time already spent. If staggering overran,
        // that is zero or negative and no frame is waited.
        timer = 0f;

        // Remaining time
        float remaining = totalTime - totalTimer;

        // Hang around for the rest of the anim to finish
        for (timer = 0f; timer < remaining; )
        {
            float dt = Time.deltaTime;
            totalTimer += dt;
            timer += dt;

            if (timerCallback != null)
            {
                float normalisedTime = totalTimer / totalTime;
                timerCallback(intro, normalisedTime);
            }

            yield return null;
        }

        // In the stop pass, animators are disabled and left at scale 1 after "Intro" or scale 0
        // after an outro.
        StartStopAnim(false, anim, startStopCallback, animators, positions);
    }
}
