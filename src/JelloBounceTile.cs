/*
 * Jello pad that bounces player girls who run over it in action mode, sending them along its
 * arrow, while AffectActor counts hits down until a red jello splats. SetUp picks the colour and
 * direction. Each frame, Update redraws the arrow when MoveDirection has changed and scans for
 * overlapping players. It sends each new one through AffectActor and, if she is charging or
 * moving, launches her via DelayedJelloBounceAction. Die removes the jello from the puzzle grid
 * and returns it to the object pool after the splat, and OnEnable resets the per-use state when a
 * pooled jello comes back. The arrow also follows screen orientation changes.
 */
using UnityEngine;

using System.Collections.Generic;

public class JelloBounceTile : TileEffector
{
    public enum JelloType
    {
        Green,
        Red
    }
    
    /// <summary>
    /// Hits a jello takes before dying; SetUp forces -1 for green, which never dies, and 1 for red.
    /// </summary>
    public int bouncesBeforeDeath = 1;
    /// <summary>
    /// World-space distance a bounced girl is sent from the jello centre along the arrow.
    /// </summary>
    public float actionBounceDistance = 700.0f;

	public JelloType jelloType = JelloType.Red;

    public tk2dBaseSprite jelloSprite;
    public tk2dBaseSprite arrowSprite;

    public CircleCollider2D collider2d;
    public Animator animator;

    /// <summary>
    /// Remaining hits before a red jello dies; reset from bouncesBeforeDeath in SetUp and OnEnable,
    /// and decremented in AffectActor.
    /// </summary>
    int curBounceCountdown = 0;

    /// <summary>
    /// Reused buffer for the overlap query, so at most three player colliders are seen per frame.
    /// </summary>
    private Collider2D[] playerHits = new Collider2D[3];

    /// <summary>
    /// Girls already handled during the current contact; the list is emptied only on a frame where
    /// no player collider overlaps at all, so a girl standing on the jello is affected once, not
    /// every frame.
    /// </summary>
    private List<PPGirl> previouslyHitPPGs = new List<PPGirl>();

    private bool allowedToBounce = true;

    [SerializeField]
    private Point moveDirection;

    public Point MoveDirection
    {
        get { return moveDirection; }
        set
        {
            moveDirection = value;
        }
    }

    /// <summary>
    /// Direction the arrow sprite was last drawn for; Update compares it with moveDirection to
    /// redraw after MoveDirection is assigned.
    /// </summary>
    private Point previousMoveDirection;

    /// <summary>
    /// Lazily filled cache of all child renderers, inactive ones included, shared by the two
    /// sorting setters.
    /// </summary>
    private List<Renderer> renderers = null;

    public void SetUp(JelloType type, Point direction)
    {
        jelloType = type;
        MoveDirection = direction;

        if (jelloType == JelloType.Green)
        {
            jelloSprite.SetSprite("jello_green");

            //always set to -1
            bouncesBeforeDeath = -1;
        }
        else if (jelloType == JelloType.Red)
        {
            jelloSprite.SetSprite("jello_red");

            bouncesBeforeDeath = 1;
        }

        // The countdown must be set after bouncesBeforeDeath changes above, or a reused jello
        // would keep the old colour's count.
        curBounceCountdown = bouncesBeforeDeath;
        UpdateDirection();

        //add sound for jello spawn
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_jellospawn",
            GFAudioManager.SFX_GROUP,
            string.Empty,
            1.0f);
    }

    private void OnEnable()
    {
        // A pooled jello that died had bouncing switched off in WaitToDie; re-enable it and
        // restore the countdown before reuse.
        allowedToBounce = true;

        curBounceCountdown = bouncesBeforeDeath;

        StartCoroutine(DelayedOnEnable());
    }

    private System.Collections.IEnumerator DelayedOnEnable()
    {
        yield return new WaitForEndOfFrame();

        UpdateDirection();

        // Subscribed here, after the one-frame wait, and removed again in OnDisable.
        ScreenOrientationManager.instance.OrientationChanged += HandleOrientationChanged;
    }

    private void OnDisable()
    {
        ScreenOrientationManager.instance.OrientationChanged -= HandleOrientationChanged;
    }

    private void HandleOrientationChanged(DeviceOrientation obj)
    {
        UpdateDirection();
    }

    private void Update()
    {
        if (previousMoveDirection != moveDirection)
        {
            UpdateDirection();
        }

        if (GameModeManager.instance.gameMode == GameMode.Action && allowedToBounce)
        {
            // Clear the buffer first: the non-alloc query leaves slots beyond its hit count
            // untouched, so stale colliders from an earlier frame would be processed again.
            for (int i = 0; i < playerHits.Length; i++)
            {
                playerHits[i] = null;
            }

            Physics2D.OverlapCircleNonAlloc(collider2d.bounds.center, collider2d.radius, playerHits, LayerMask.GetMask("Player"));

            bool cleanPPGUpdate = true;

            for (int i = 0; i < playerHits.Length; i++)
            {
                if (playerHits[i] != null)
                {
                    cleanPPGUpdate = false;

                    PPGirl ppGirl = playerHits[i].GetComponent<PPGirl>();

                    if (ppGirl != null)
                    {
						// Skip a girl still inside another bounce's short delay, so she is not
						// snapped and relaunched twice.
						if(ppGirl.BeingJelloBounced)
						{
							continue;
						}

                        if (previouslyHitPPGs.Contains(ppGirl))
                        {
                            continue;
                        }
                        else
                        {
                            previouslyHitPPGs.Add(ppGirl);
                        }

                        // Every newly touching girl counts as a hit here, even if she is not
                        // charging or moving and so gets no bounce.
                        AffectActor(ppGirl);

                        

                        if ((ppGirl.stateMachine.CurrentBehaviorType == AIBehaviorType.Charge || ppGirl.stateMachine.CurrentBehaviorType == AIBehaviorType.Move)
                            && !ppGirl.HasStatusEffect(StatusEffectType.SuperComboAttack)
                            )
                        {

                            // The direction's y is flipped for world space: MoveDirection (0, 1)
                            // gives direction (0, -1), so with the default distance movePos lies
                            // 700 units below the jello centre.
                            Vector2 direction = MoveDirection.normalized;
                            direction.y *= -1;

							Vector3 movePos = transform.position + (Vector3)direction * actionBounceDistance;
							
							// Halt her current behaviour, animation and physics movement before
							// the coroutine takes over.
							ppGirl.stateMachine.DisableAllBehavior();
							ppGirl.animationController.Stop();
							ppGirl.StopPhysicsMove();

							this.StartCoroutine(DelayedJelloBounceAction(ppGirl, movePos));
                        }
                    }
                }
            }

            if (cleanPPGUpdate)
            {
                previouslyHitPPGs.Clear();
            }
        }
    }

	private System.Collections.IEnumerator DelayedJelloBounceAction(PPGirl ppGirl, Vector3 movePosition)
	{
		// She is snapped to the jello centre and flagged for 0.05 seconds, then sent into the Move
		// behaviour toward movePosition.
		ppGirl.BeingJelloBounced = true;

		ppGirl.transform.position = transform.position;

		yield return new WaitForSeconds(.05f);

		ppGirl.BeingJelloBounced = false;
		ppGirl.stateMachine.SwitchToBehavior(AIBehaviorType.Move, true, new object[] { movePosition, string.Empty, true });

	}

    private void UpdateDirection()
    {
        // A zero vector has no angle; it is replaced by (1, 0), so the arrow points right.
        if (moveDirection.x == 0 && moveDirection.y == 0)
        {
            moveDirection.x = 1;
        }

        Vector2 dir = ((Vector2)MoveDirection).normalized;

        // Angle in whole degrees from -180 to 180 with y negated, e.g. (1, -1) gives 45 and the
        // right_up arrow; each landscape or upside-down orientation rotates it and wraps back into
        // that range, so LandscapeLeft turns 45 into 135 (left_up).
        int degrees = Mathf.RoundToInt(Mathf.Atan2(-dir.y, dir.x) * Mathf.Rad2Deg);

        if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft)
        {
            degrees += 90;

            if (degrees > 180)
            {
                degrees -= 360;
            }
        }
        else if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight)
        {
            degrees -= 90;

            if (degrees < -180)
            {
                degrees += 360;
            }
        }
        else if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown)
        {
            degrees += 180;

            if (degrees > 180)
            {
                degrees -= 360;
            }
        }

        string jelloTypeString = jelloType.ToString().ToLower();

        // Starting from the current sprite name means an angle that is not a multiple of 45, such
        // as (2, 1) at -27, leaves the arrow unchanged.
        string lastArrow = arrowSprite.CurrentSprite.name;

        switch (degrees)
        {
            case 0:
            case 360:
                lastArrow = "jello_" + jelloTypeString + "_arrow_right";
                break;
            case 45:
                lastArrow = "jello_" + jelloTypeString + "_arrow_right_up";
                break;
            case 90:
                lastArrow = "jello_" + jelloTypeString + "_arrow_up";
                break;
            case 135:
                lastArrow = "jello_" + jelloTypeString + "_arrow_left_up";
                break;
            case 180:
            case -180:
                lastArrow = "jello_" + jelloTypeString + "_arrow_left";
                break;
            case -135:
                lastArrow = "jello_" + jelloTypeString + "_arrow_left_down";
                break;
            case -90:
                lastArrow = "jello_" + jelloTypeString + "_arrow_down";
                break;
            case -45:
                lastArrow = "jello_" + jelloTypeString + "_arrow_right_down";
                break;
        }

        if (arrowSprite.CurrentSprite.name != lastArrow)
        {
            arrowSprite.SetSprite(lastArrow);
        }

        // Recording the drawn direction stops Update from redrawing every frame.
        previousMoveDirection = moveDirection;
    }

    public override void AffectActor(Actor actor)
    {
        //only kill the ones that are not green!
        curBounceCountdown--;

		if(jelloType == JelloType.Green)
		{
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_jellobounce-green",
	            GFAudioManager.SFX_GROUP,
	            string.Empty,
	            1.0f);
		}

		if(jelloType == JelloType.Red)
		{
			GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_jellobounce-red",
	            GFAudioManager.SFX_GROUP,
	            string.Empty,
	            1.0f);
		}


        // Red starts at 1, so its first hit takes it to 0 and it dies; green starts at -1 and only
        // counts further down, so it always just plays the bounce animation.
        if (curBounceCountdown <= 0 &&
            jelloType != JelloType.Green)
        {
            Die();
        }
        else
        {
            animator.Play("Jello_Bounce", -1, 0.0f);
        }
    }

    public void Die()
    {
        // The splat plays, the jello leaves the puzzle grid at once, and WaitToDie pools the
        // object after the animation.
        animator.Play("Jello_splat", -1, 0.0f);

        //remove me in the null state
        PuzzleModeController.instance.RemoveGameGridObject(GetComponent<GameGridObject>());

        StartCoroutine(WaitToDie());
    }

    private System.Collections.IEnumerator WaitToDie()
    {
        // Stops Update from bouncing anyone during the splat delay; OnEnable turns it back on when
        // the pooled object is reused.
        allowedToBounce = false;

        ///Waiting for explode anim to finish
        yield return new WaitForSeconds(2.5f);

        ObjectPool.PoolObject(gameObject);
    }

    public override void SetSortingLayer(string sortingLayerName)
    {
        if (renderers == null)
        {
            // Passing true includes inactive children, so renderers hidden now still get the
            // layer.
            renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
        }

        foreach (Renderer renderer in renderers)
        {
            renderer.sortingLayerName = sortingLayerName;
        }
    }

    public override void SetSortingOrder(int sortingOrder)
    {
        if (renderers == null)
        {
            renderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
        }

        foreach (Renderer renderer in renderers)
        {
            renderer.sortingOrder = sortingOrder;
        }
    }
}
