/*
 * Each time it is enabled, writes BuildInfo.Version into the Text component on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class VersionText : MonoBehaviour
{
    private void OnEnable()
    {
        Text t = GetComponent<Text>();
        t.text = BuildInfo.Version;
    }
}
