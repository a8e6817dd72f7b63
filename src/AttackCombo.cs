/*
 * Holds the tuning data for one attack: its frame markers, sound timing, damage and crit values,
 * hit-pause and shake settings, and a list of AttackCollider entries. Clone builds an independent
 * copy by assigning each value field and cloning every collider into the copy's own list.
 */
using UnityEngine;
using System.Collections.Generic;
/**
 * Stores the information about an attack combo
 */
[System.Serializable]
public class AttackCombo
{
	public string name ;
	
	public int startFrame ;
	public int attackFrame ;
	public int interuptFrame ;
	public int finishFrame ;
	
	public string soundPath;
	public int soundStartFrame;
	
	public int damageAmount ;
	public bool areaAttack ;
	public float pushbackAmount ;
	
	public float critChance = 0.05f; 
	public float critDamageMultiplier = 2.0f;
	
	public float actionPauseTime = 0.15f; 
	public float shakePositionDuration = 0.3f; 
	public float shakePositionStrength = 20f;
	public int shakePositionVibrato = 600;
	public Vector3 cameraShakeIntensity = new Vector3(0, 5f, 0);
	public float cameraShakeDecay = 0.5f;
	public Vector3 cameraShakeOffset;
	public bool flipYCamOffsetWithFacing = true;
	
	public float animationTimeScale = 1;
	
	public bool foldOutOpen = true ;
	public List<AttackCollider> attackColliders = new List<AttackCollider>(); 
	
	
	/// <summary>
	/// Clone starts from this empty instance and fills in its fields, so the copy's collider list
	/// begins empty.
	/// </summary>
	public AttackCombo(){}
	
	/// <summary>
	/// Sets only the name, the four frame markers, damage, area flag and pushback; crit, shake,
	/// sound and time-scale fields keep their declared defaults, and the collider list starts
	/// empty.
	/// </summary>
	public AttackCombo(string animationName, int sframe, int aframe, int iframe, int fframe, int damageAmt, bool areaAtk, float pushbackAmt)
	{
		name = animationName;

		startFrame = sframe;
		attackFrame = aframe;
		interuptFrame = iframe;
		finishFrame = fframe;
		
		damageAmount = damageAmt;
		areaAttack = areaAtk;
		pushbackAmount = pushbackAmt;	
	}
	
	public AttackCombo Clone()
	{
		AttackCombo clone = new AttackCombo();
		
		clone.name = name;
		
		clone.startFrame = startFrame;
		clone.attackFrame = attackFrame;
		clone.interuptFrame = interuptFrame;
		clone.finishFrame = finishFrame;
		
		clone.damageAmount = damageAmount;
		clone.areaAttack = areaAttack;
		clone.pushbackAmount = pushbackAmount;		

		clone.soundPath = soundPath;
		clone.soundStartFrame = soundStartFrame;
		
		clone.critChance = critChance; 
		clone.critDamageMultiplier = critDamageMultiplier;
		
		clone.actionPauseTime = actionPauseTime; 
		clone.shakePositionDuration = shakePositionDuration; 
		clone.shakePositionStrength = shakePositionStrength;
		clone.shakePositionVibrato = shakePositionVibrato;
		clone.cameraShakeIntensity = cameraShakeIntensity;
		clone.cameraShakeDecay = cameraShakeDecay;
		clone.cameraShakeOffset = cameraShakeOffset;
		clone.flipYCamOffsetWithFacing = flipYCamOffsetWithFacing;
		
		clone.animationTimeScale = animationTimeScale;
		
		// Each collider is cloned instead of added by reference, so changing a collider on the
		// copy leaves this combo's colliders unchanged.
		foreach (AttackCollider item in attackColliders)
		{
			clone.attackColliders.Add(item.Clone());	
		}
		
		return clone;
	}
}
