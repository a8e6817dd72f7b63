/*
 * Breaks a crate. Enter removes its grid object from PuzzleModeController, spawns collectibles,
 * hides the crate model and creates a broken-crate object, then runs DeathSequence on
 * GameController.instance. The sequence leaves this state for IDLE at once. After three seconds it
 * fades and destroys the broken pieces, then shows the model again and returns the grid object to
 * ObjectPool.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class Crate_State_Break : State 
{
    private Crate actor;
    private GameGridObject gridObject;
    private GameObject spawnObject;

    bool autoTriggerSpawnedItem;

    private float triggerTimer;

    public Crate_State_Break(Crate actor) 
    {
        this.actor = actor;
        this.gridObject = actor.GetComponent<GameGridObject>();
    }
	
	public override void Enter(params object[] args) 
    {
        PuzzleModeController.AddNonIdleState(this);
	    PuzzleModeController.instance.RemoveGameGridObject(gridObject);

	    //whether the spawned item triggers automatically, false by default
	    if(args.Length > 0 && args[0] != null)
	    {
            this.autoTriggerSpawnedItem = (bool) args[0];
	    }
	    else
	    {
            this.autoTriggerSpawnedItem = false;
	    }

        this.actor.CreateCollectibles();

        this.actor.crateModel.SetActive(false);

        GameObject brokenCrate = UnityEngine.Object.Instantiate(this.actor.brokenCrateObj, 
                                                                this.actor.transform.position, 
                                                                this.actor.transform.rotation);
	    // The x rotation is fixed at 270, while y and z follow the crate.
	    brokenCrate.transform.rotation = Quaternion.Euler(new Vector3(270, this.actor.transform.eulerAngles.y, this.actor.transform.eulerAngles.z));

        // The coroutine runs on GameController.instance, so its lifetime is tied to that object
        // rather than to this state.
        GameController.instance.StartCoroutine(DeathSequence(brokenCrate));
    }

    public override void Exit() 
    {
	    this.spawnObject = null;
        this.autoTriggerSpawnedItem = false;

	    PuzzleModeController.RemoveNonIdleState(this);

    }

    public override void Update() 
    {
    }

    IEnumerator DeathSequence(GameObject brokenCrate)
    {
        MeshRenderer brokenCrateRenderer = brokenCrate.GetComponentInChildren<MeshRenderer>();
        brokenCrateRenderer.sortingLayerName = "Below";
        brokenCrateRenderer.sortingOrder = 0;
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_cratebreak", GFAudioManager.SFX_GROUP);
        ParticleSystemRenderer[] particles = brokenCrate.GetComponentsInChildren<ParticleSystemRenderer>();
        foreach(ParticleSystemRenderer particle in particles)
        {
            particle.sortingLayerName = "Effects";
        }

	    // Leaves this state before the wait, so the pieces keep fading after the state has
	    // switched.
	    ChangeState(PPGirlAIStateNames.IDLE);

        yield return new WaitForSeconds(3);

        // Alpha drops by 0.005 per frame, so from 1 it takes 200 frames, about 3.3 s at 60 fps.
        // The loop stops once alpha is 0 or below.
        while(brokenCrateRenderer.material.color.a > 0)
        {
            Color newColor = brokenCrateRenderer.material.color;
            newColor.a -= 0.005f;
            brokenCrateRenderer.material.color = newColor;
            yield return null;
        }

        foreach(ParticleSystemRenderer particle in particles)
        {
            particle.sortingLayerName = "Default";
        }
        UnityEngine.Object.Destroy(brokenCrate);

        // The model is re-enabled before pooling, so a reused crate shows its model.
        this.actor.crateModel.SetActive(true);

        ObjectPool.PoolObject(gridObject.gameObject, false);
    }

    public override void LateUpdate()
    {
    }
}
