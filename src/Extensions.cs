using UnityEngine;

public static class Extensions
{
	// Move a game object to the same level as the reference object
	public static void MoveToSameScene(this GameObject obj, GameObject referenceObject)
	{
		// Parenting then unparenting moves the object into the reference object's scene and leaves
		// it at the root.
		obj.transform.parent = referenceObject.transform;
		obj.transform.parent = null;
	}

    // Destroy game object (deal with editor/runtime)
    // Taken from: http://answers.unity3d.com/questions/694725/unity-editing-scripts-destroy-doesnt-destroy-game.html
    public static void DestroySafe(this GameObject obj)
    {
        if (Application.isPlaying)
        {
            // Destroy only works in play mode; in the editor DestroyImmediate is needed to remove
            // the object.
            Object.Destroy(obj);
        }
        else
        {
            Object.DestroyImmediate(obj);
        }
    }

    // Destroy children of a game object
    public static void DestroyChildren(this GameObject obj)
    {
        Transform transform = obj.transform;

        // The loop walks backwards so the child indices stay valid while children are removed.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            transform.GetChild(i).gameObject.DestroySafe();
        }
    }

    // Get the length of an animation clip by name
    // http://forum.unity3d.com/threads/finding-the-length-of-an-animation-clip.142600/
    public static float GetClipLength(this Animator animator, string animation)
    {
        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i].name == animation)
            {
                return clips[i].length;
            }
        }

        // A name with no match returns 0, so callers get no length rather than an error.
        return 0f;
    }
}
