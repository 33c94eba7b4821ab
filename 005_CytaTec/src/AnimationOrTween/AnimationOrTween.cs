using UnityEngine;

namespace AnimationOrTween
{
    /// <summary>
    /// Animation or Tween state -- reversed or forward?
    /// </summary>

    public enum Direction
    {
        /// <summary>
        /// Cast to int this gives -1, 0 or +1, a sign that can scale a step.
        /// </summary>
        Reverse = -1,
        Toggle = 0,
        Forward = 1,
    }


    /// <summary>
    /// What to do with the collider on Animation or Tween's End.
    /// </summary>

    public enum DisableCondition
    {
        /// <summary>
        /// Values mirror Direction, so DisableAfterReverse matches Reverse by number (-1).
        /// </summary>
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }

	
	/// <summary>
    /// What to do when OnClick or OnHover Events take place, Enable?
    /// </summary>
	
	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}
}
