/*
 * A state whose constructor and hooks all do nothing, leaving the actor untouched until another
 * state is chosen.
 */
using UnityEngine;

public class Idle_Generic_State : State {
   
	public Idle_Generic_State() {
        
    }

    public override void Enter(params object[] args) {
        
	}

    public override void Exit() {
        
    }

    public override void LateUpdate() {
        
    }

    public override void Update() {
        
    }
}
