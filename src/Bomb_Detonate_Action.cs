/*
 * Runs a bomb's explosion. Entering the behavior records the girl who threw it (when one is
 * passed), plays the Explode animation and waits 0.1 s before detonating. Detonation spawns the
 * effect, sound and camera shake, then handles everything in the collider's circle. Afterwards the
 * bomb leaves the puzzle grid, its state machine goes back to Spawn, and the object returns to the
 * pool.
 */
using UnityEngine;
using System.Collections;

public class Bomb_Detonate_Action : AIBehavior {
    public CircleCollider2D collider2d;
    private GameGridObject gridObj;
    private Bomb bomb;
    private PPGirl PPGThrownBy;

	protected override void Start () {
        base.Start();

        gridObj = actor.GetComponent<GameGridObject>();
        bomb = actor.GetComponent<Bomb>();
	}

    protected override void EnterBehavior(params object[] parameters) {
        // Only a PPGirl in the first parameter replaces the stored thrower; other or missing
        // parameters leave the field as it was.
        if (parameters.Length > 0 && (parameters[0] as PPGirl) != null) {
            PPGThrownBy = (PPGirl) parameters[0];
        }

        actor.animationController.Play("Explode");
        StartCoroutine(ExplodeDelay());
    }

    private IEnumerator ExplodeDelay() {
        yield return new WaitForSeconds(0.1f);
        Detonate();
    }

    void Detonate() {
        ObjectPool.GetObjectFromResource("Prefabs/FX/RainbowExplosion", actor.transform.position, currentScene: true);
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_bombexplode", GFAudioManager.SFX_GROUP, randomDelta: 2);
        CameraShake.instance.SetPositionIntensity(20, 20, 0);
        // The circle uses the detector's world-space center but its radius value as set on the
        // collider; only Enemy, Attackable and Player layers are gathered.
        Collider2D[] hits = Physics2D.OverlapCircleAll(collider2d.bounds.center, collider2d.radius, LayerMask.GetMask("Enemy", "Attackable", "Player"));
        foreach (Collider2D hit in hits) {
            if (hit != null) {
                // Enemy and Attackable hits take the bomb's damage, while Player-tagged hits take
                // no damage and only have a Frozen effect removed.
                if (hit.gameObject.layer == LayerMask.NameToLayer("Enemy") || hit.gameObject.layer == LayerMask.NameToLayer("Attackable")) {
                    Crate crate = hit.GetComponent<Crate>();
                    // The thrower is written onto a crate before React runs, so it is already in
                    // place when the crate handles the damage.
                    if (crate != null && PPGThrownBy != null) {
                        crate.PPGThrownBy = PPGThrownBy;
                    }

                    ReactToDamage reaction = hit.GetComponent<ReactToDamage>();
                    if (reaction != null) {
                        // The damage carries no attacker object.
                        reaction.React(new DamageInfo(bomb.damage, null, DamageType.None));
                    }
                } else if (hit.gameObject.tag.Equals("Player")) {
                    Actor actor = hit.GetComponent<Actor>();
                    if (actor != null && actor.HasStatusEffect(StatusEffectType.Frozen)) {
                        actor.GetStatusEffect<FrozenEffect>().StartRemovingEffect();
                    }
                }
            }
        }
        // The bomb leaves the grid and its state machine is reset to Spawn before pooling, so a
        // reused bomb starts again from Spawn.
        PuzzleModeController.instance.RemoveGameGridObject(gridObj);
        parentStateMachine.SwitchToBehavior(AIBehaviorType.Spawn, true);
        ObjectPool.PoolObject(actor.gameObject);

    }

    protected override void ExitBehavior() {
        
    }

    protected override void UpdateBehavior() {
        
    }

    protected override void LateUpdateBehavior() {
        
    }
}
