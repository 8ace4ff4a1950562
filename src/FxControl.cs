using UnityEngine;

/// <summary>
/// Scene hook for the gameplay visual effects.
/// </summary>
public class FxControl : MonoBehaviour
{
    /// <summary>
    /// Turns the gameplay effects off at once, with no fade: the particle effects and the loop
    /// effect. Used before the colours change back from a splash or onboarding level.
    /// </summary>
    public void DisableFxImmediate()
    {
        FxManager fxManager = Singleton<FxManager>.Instance;
        fxManager.Stop();
        fxManager.Clear();

        LoopFx loopFx = LevelController.Instance.GetComponentInChildren<LoopFx>();
        if (loopFx != null)
        {
            loopFx.Stop();
            loopFx.IsEnabled = false;
        }
    }
}
