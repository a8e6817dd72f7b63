/*
 * Puzzle-mode thunderclap ability: Enter locks the girl's state changes, plays the thunderclap
 * animation with sound and a dimmed screen, and starts the cooldown. A frame hook fires the match
 * beams partway through the animation, and the completion hook unlocks her and returns to idle;
 * Exit detaches both hooks. CreateMatchBeams spawns a horizontal and a vertical beam effect at her
 * tile, then walks outward in four directions to the grid edge. It affects the enemies, bombs,
 * crates, frozen players and big buddy parts it passes, and on two stages can also damage the mojo
 * mech past the edge.
 */
using UnityEngine;

using System.Collections.Generic;
using System;

public class ThunderclapSpecialAttack : StateSpecialAbility
{
    private PPGirl ppGirl;

    public ThunderclapSpecialAttack(PPGirl ppGirl)
    {
        this.ppGirl = ppGirl;

        // Default turns; Enter replaces it with the player's adjusted value.
        cooldownTurns = 10;
    }

    public override void Enter(params object[] args)
    {
        base.Enter(args);

        if (!onCooldown)
        {
            // Stays locked until HandleAnimationComplete.
            ppGirl.puzzleStateMachine.AbleToChangeState = false;

            //set the button we share activation with
            button = (SpecialAbilityButton)args[0];

            ppGirl.animationController.Play("thunderclap", true);
            //hook into the animation actions
            ppGirl.animationController.animator.EnterFrame += HandleEnterFrame;
            ppGirl.animationController.animator.AnimationComplete += HandleAnimationComplete;

            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_ability_thunderclap",
                GFAudioManager.SFX_GROUP,
                string.Empty,
                1.0f);

            BlackOverlay.instance.Fade(0.4f, 1.05f, DG.Tweening.Ease.InOutCubic);

            cooldownTurns = Player.instance.GetAdjustedCooldownTurnsForPPGirlAbility(ppGirl.characterName, SpecialAbilityType.Thunderclap);
            StartCooldown();
        }
        else
        {
            ppGirl.puzzleStateMachine.ChangeState(PPGirlAIStateNames.IDLE);
        }
    }

    private void HandleEnterFrame(int currentFrame)
    {
        // Acts only when the animation reaches frame 63, then unsubscribes so the beams are
        // created once.
        if (currentFrame == 63)
        {
            //we need to fade out the black over as soon as the player is shot to decrease time wasted.
            BlackOverlay.instance.Fade(0.0f, 0.933f, DG.Tweening.Ease.InOutCubic);

            CreateMatchBeams();

            ppGirl.animationController.animator.EnterFrame -= HandleEnterFrame;
        }
    }

    private void HandleAnimationComplete(AEAnimator obj)
    {
        // Releases the lock taken in Enter and returns to idle.
        ppGirl.animationController.animator.AnimationComplete -= HandleAnimationComplete;

        ppGirl.puzzleStateMachine.AbleToChangeState = true;
        ppGirl.animationController.Play("idle_puzzle");

        ChangeState(PPGirlAIStateNames.IDLE);
    }

    public override void Exit()
    {
        // Removing both hooks here covers leaving the state before either has fired.
        ppGirl.animationController.animator.EnterFrame -= HandleEnterFrame;
        ppGirl.animationController.animator.AnimationComplete -= HandleAnimationComplete;
    }

    public void CreateMatchBeams()
    {
        List<Point> directions = new List<Point>()
        {
            GridDirection.left,
            GridDirection.right,
            GridDirection.up,
            GridDirection.down,
        };

        // Beams start from the girl's grid cell; the visual beams use its world position.
        Point startPoint = ppGirl.GetComponent<GameGridObject>().gridPosition;
        Vector3 startPointWorld = GameGrid.instance.grid.GridToWorldPosition(startPoint);

        //make the matchbeam.
        ObjectPool.GetObjectFromResource<MatchBeam>("Prefabs/FX/MatchBeam", startPointWorld).SetDirection(MatchBeamDirection.Horizontal);
        ObjectPool.GetObjectFromResource<MatchBeam>("Prefabs/FX/MatchBeam", startPointWorld).SetDirection(MatchBeamDirection.Vertical);

        Point gridDirection;

        int i = 0;
        int count = directions.Count;
        // Each direction is walked from the next cell onward until GetDataAtGridPosition returns
        // null, i.e. past the grid edge; the girl's own cell is never checked.
        for (; i < count; i++)
        {
            gridDirection = directions[i];

            Point nextPoint = startPoint + gridDirection;
            GameGridTileData nextGridData = GameController.instance.gameGrid.GetDataAtGridPosition(nextPoint);

            while (nextGridData != null)
            {
                //check if theres anything to do with the match beam
                if (nextGridData.topObject != null)
                {
                    if (nextGridData.topObject.tag.Equals("Enemy"))
                    {
                        EnemyActor nextEnemy = nextGridData.topObject.GetComponent<EnemyActor>();
                        // Enemies already matching or hit by a beam, and big buddies, are skipped.
                        string nextState = nextEnemy.puzzleStateMachine.activeStateName;
                        if (nextState != PPGirlAIStateNames.MATCH && nextState != PPGirlAIStateNames.MATCH_BEAM 
                            && !(nextEnemy is BigBuddyActor))
                        {
                            nextEnemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.CHECK_MATCH, gridDirection);

                            // Only an enemy that is still IDLE after the CHECK_MATCH request, and
                            // is not a MojoFist, White or Black, is made dizzy; a MojoFist instead
                            // takes its own beam damage.
                            if (nextEnemy.puzzleStateMachine.activeStateName == PPGirlAIStateNames.IDLE && !(nextEnemy is MojoFist)
                                && nextEnemy.enemyType != EnemyType.White && nextEnemy.enemyType != EnemyType.Black)
                            {
                                nextEnemy.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DIZZY);
                            }
                            else if (nextEnemy is MojoFist)
                            {
                                nextEnemy.GetComponent<ReactToDamage>().React(new DamageInfo(((MojoFist)nextEnemy).damageTakenByMatchBeams));
                            }
                        }
                    }
                    else if (GameSettings.instance.beamCanDetonate && nextGridData.topObject.tag.Equals("Interactable"))
                    {
                        // Interactables react only when the beamCanDetonate setting is on: a bomb
                        // detonates unless already detonating, and a crate breaks open.
                        Actor actor = nextGridData.topObject.GetComponent<Actor>();

                        if (actor as Bomb != null)
                        {
                            if (actor.puzzleStateMachine.activeStateName != "detonate")
                            {
                                actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.DETONATE);
                            }
                        }
                        else if (actor as Crate != null)
                        {
                            actor.puzzleStateMachine.ChangeState(PPGirlAIStateNames.BREAKOPEN, true);
                        }
                    }
                    else if (nextGridData.topObject.tag.Equals("Player"))
                    {
                        // Players are only affected when frozen.
                        Actor actor = nextGridData.topObject.GetComponent<Actor>();

                        if (actor != null)
                        {
                            if (actor.HasStatusEffect(StatusEffectType.Frozen))
                            {
                                //instantly break it
                                actor.GetStatusEffect<FrozenEffect>().StartRemovingEffect();
                            }
                        }
                    }
                    else if (nextGridData.topObject.transform.parent != null && nextGridData.topObject.transform.parent.tag.Equals("Enemy"))
                    {
                        // if this is a child part of our big buddy actor, apply the damage!
                        EnemyActor parentActor = nextGridData.topObject.GetComponentInParent<EnemyActor>();
                        // A tile holding a child of an Enemy-tagged object damages the parent only
                        // if it is a big buddy, with the girl as source and the match damage type.
                        if (parentActor != null && parentActor is BigBuddyActor)
                        {						
							parentActor.GetComponent<ReactToDamage>().React(new DamageInfo(((BigBuddyActor)parentActor).damageTakenByMatchBeams, ppGirl.gameObject, DamageType.MatchDamage));
                        }
                    }
                }

                // Steps from the tile's own position, so the walk continues in the same direction.
                nextPoint = nextGridData.gridPosition + gridDirection;
                nextGridData = GameController.instance.gameGrid.GetDataAtGridPosition(nextPoint);
            }

            // by default nextGridData is null by the time we get here, because of the while loop checking for null above. so we need to check if we're at the end of the grid.
            // if we're at the end of the grid (ie row -1 / -2) then damage mojo if we're on one of level 1-10 or 3-10
            if (nextGridData == null)
            {
                // nextPoint now holds the first cell off the grid. On those two stages it damages
                // the mojo mech when its y is below 1 and its x lies within the columns, so a
                // point such as (2, -1) qualifies while one past the left or right edge does not.
                if (SpawnerManager.stageID == Stage.ID_01_10 || SpawnerManager.stageID == Stage.ID_03_10)
                {
                    if (nextPoint.y < 1 && nextPoint.x >= 0 && nextPoint.x <= GameGrid.instance.columns - 1 && MojoMechActor.Instance != null)
                    {
                        MojoMechActor.Instance.GetComponent<ReactToDamage>().React(new DamageInfo(MojoMechActor.Instance.damageTakenByMatchBeams));
                    }
                }
            }
        }
    }

    public override void LateUpdate()
    {
    }

    public override void Update()
    {
    }
}
