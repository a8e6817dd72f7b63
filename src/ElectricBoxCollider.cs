/*
 * Passes 2D trigger entries on to the ElectricBoxGroup in boxParent, from any Enemy-layer object
 * and from Player-layer objects in Action mode.
 */
using UnityEngine;
public class ElectricBoxCollider : MonoBehaviour {

	public ElectricBoxGroup boxParent;
	private void OnTriggerEnter2D(Collider2D other){

		if(other.gameObject.layer == LayerMask.NameToLayer("Enemy")){

			EnemyActor mob = other.gameObject.GetComponent<EnemyActor>();
			// An entering enemy is flagged as touching electricity only while the group is off
			// cooldown.
			if(mob != null && boxParent != null && !boxParent.IsOnCooldown){
				mob.touchingElectricity = true;
			}
			// The group is told of the contact whether or not it is on cooldown.
			if(boxParent != null){
				boxParent.OnCollisionWithObj(other.gameObject);
			}

		}
		// Players reach the group only in Action mode.
		if(other.gameObject.layer == LayerMask.NameToLayer("Player") 
			&& GameModeManager.instance.gameMode == GameMode.Action){
			// A Player-layer object that has an EnemyActor gets its flag cleared instead.
			EnemyActor mob = other.gameObject.GetComponent<EnemyActor>();
			if(mob != null){
				mob.touchingElectricity = false;
			}
			
			if(boxParent != null){
				boxParent.OnCollisionWithObj(other.gameObject);
			}
		}

	}
	private void OnTriggerExit2D(Collider2D other){

	}
	
}
