using UnityEngine;
using DG.Tweening;

/// <summary>
/// Puts the behavior into a Dizzy animation state
/// </summary>
public class DizzyGiantBehavior : AIBehavior 
{    
    #region Inspector Fields
    public bool showDizzyEffect = false;
    
    public float defaultDizzyDuration = 5.0f;
    public string dizzyIntroAnimation = "DizzyIntro";
    public string dizzyLoopAnimation = "DizzyLoop";
    public Vector3 dizzyEffectPositionOffset = Vector3.zero;
    #endregion

    #region Private Properties
    private float dizzyDuration;
    private GameObject dizzyEffect;
    private bool allowToFinishAnim;
    private bool checkingTimer;
    private float dizzyTimer;

	private GiantEnemyActor enemyActor;
    #endregion

    protected override void Start()
    {
        base.Start();

		this.enemyActor = (GiantEnemyActor)this.actor;
    }

    /// <summary>
    /// Parameters: [0] a bool to stop tweens and movement (default true), [1] a float duration
    /// (default defaultDizzyDuration).
    /// </summary>
    protected override void EnterBehavior(params object[] parameters)
    {
        // Tells an EnemyActor to stop attacking, if it's an EnemyActor.
        if (this.actor is EnemyActor)
        {
            ((EnemyActor)this.actor).FinishedAllActions();  // We are dizzy, so we are finished actions.
        }

        actor.animationController.Play(dizzyIntroAnimation, true);
        // With an empty loop name the intro clip plays alone.
        if(dizzyLoopAnimation != string.Empty)
          actor.animationController.AddToQueue(dizzyLoopAnimation);

        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_npc_purplegiant_dizzy", GFAudioManager.SFX_GROUP);

        bool stopTweens = true;
        if (parameters.Length > 0)
        {
            stopTweens = (bool)parameters[0];
        }

        if (stopTweens)
        {
            this.actor.transform.DOKill(false);
            this.actor.StopPhysicsMove();
        }

        // Set the duration
        if (parameters.Length > 1)
        {
            dizzyDuration = (float)parameters[1];
        }
        else
        {
            dizzyDuration = defaultDizzyDuration;
        }

        if (showDizzyEffect)
        {
            dizzyEffect = ObjectPool.GetObjectFromResource("Prefabs/FX/DizzySprite", this.actor.transform.position, true);
            dizzyEffect.transform.parent = actor.transform;

            // Set offset
            dizzyEffect.transform.localPosition = dizzyEffectPositionOffset;
            dizzyEffect.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }

        // Set the countdown
        dizzyTimer = 0;
        checkingTimer = true;
    }

    protected override void UpdateBehavior()
    {
        // turn off if enemy is vanquished
        if (this.actor.isDead)
        {
            this.DisableBehavior();
        }
        
        // Wait for the timer to finish before coming out of dizzy
        if (checkingTimer == true)
        {
            dizzyTimer += Time.deltaTime;

            if (dizzyTimer >= dizzyDuration)
                FinishDizzy();
        }
    }

    public void FinishDizzy()
    {
        checkingTimer = false;

        allowToFinishAnim = true;
        ObjectPool.PoolObject(dizzyEffect);
        // Leaving dizzy is handed to the giant's retargeting with a null target, not a switch to
        // Idle.
        this.enemyActor.PursueNewTarget(null);
    }

    protected override void ExitBehavior()
    {
        // safety just in case the DizzyBehavior is exited before the timer has finished
        checkingTimer = false;
        allowToFinishAnim = false;

        // Remove any lingering dizzy effects
        ObjectPool.PoolObject(dizzyEffect);
    }

    protected override void LateUpdateBehavior()
    {
    }
}
