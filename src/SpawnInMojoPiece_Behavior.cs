/*
 * A state holding the actor given to its constructor, whose enter, exit, update and late-update
 * overrides do nothing.
 */
using UnityEngine;
using DG.Tweening;

public class SpawnInMojoPiece_Behavior : State
{
	public Actor actor;

	public SpawnInMojoPiece_Behavior(Actor actor)
	{
		this.actor = actor;
	}

	public override void Enter (params object[] args)
	{
	}

	public override void Exit ()
	{
	}

	public override void Update ()
	{
	}

	public override void LateUpdate()
	{
	}

}
