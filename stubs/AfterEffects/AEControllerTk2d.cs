// Stand-in for the After Effects animation plugin: AEControllerTk2d, the controller whose animator draws with 2D Toolkit sprites.
using UnityEngine;

public class AEControllerTk2d : AEController
{
    /// <summary>The same animator, as the 2D Toolkit build names it.</summary>
    public AEAnimator animatorTk2d { get { return animator; } }
}
