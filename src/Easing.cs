/*
 * Static easing curves. InOutQuad maps a normalised 0–1 time, while the others take elapsed time
 * t, start value b, change c and duration d, and return b at t=0 and b+c at t=d.
 */
using UnityEngine;

public class Easing
{
 
    public static float InOutQuad(float t)
    {
        // The two halves meet at t=0.5, since 2*0.25 = 0.5 and -0.5+2-1 = 0.5.
        return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
    }
   
    public static float BackEaseInOut(float t, float b, float c, float d)
    {
        float s = 1.70158f;
        if ((t /= d / 2f) < 1f)
        {
            return c / 2f * (t * t * (((s *= 1.525f) + 1f) * t - s)) + b;
        }

        return c / 2f * ((t -= 2f) * t * (((s *= 1.525f) + 1f) * t + s) + 2f) + b;
    }
    public static float BackEaseIn(float t, float b, float c, float d)
    {
        float s = 1.70158f;
        return c * (t /= d) * t * ((s + 1f) * t - s) + b;
    }

    public static float ElasticEaseInOut(float t, float b, float c, float d)
    {
        if (t == 0f)
        {
            return b;
        }

        // t is measured in half-durations, so 2 marks the end of the duration and below 1 is the
        // first half.
        if ((t /= d / 2f) == 2f)
        {
            return b + c;
        }

        var p = d * (0.3f * 1.5f);
        var a = c;
        var s = p / 4f;

        if (t < 1f)
        {
            return -0.5f * (a * Mathf.Pow(2f, 10f * (t -= 1f)) * Mathf.Sin((t * d - s) * 2f * Mathf.PI / p)) + b;
        }

        return a * Mathf.Pow(2f, -10f * (t -= 1f)) * Mathf.Sin((t * d - s) * 2f * Mathf.PI / p) * 0.5f + c + b;
    }
}
