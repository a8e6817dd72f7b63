using UnityEngine;

public static class AnimatorExtensions
{
    /// <summary>
    /// True when the animator's base layer is in the named state.
    /// </summary>
    public static bool IsName(this Animator animator, string stateName)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
    }
}
