/*
 * Handles a collectible: on a player pickup it shows the bar, flies the item to the bar's end, and
 * adds fill once the flight ends. A pickup by an enemy only plays the sound and returns the item
 * to the pool. pickupBonus is set when the collecting character matches the item type, and it is
 * kept on the instance so MoveComplete can double the fill later. While any character's super
 * combo attack is active, the bar is neither shown nor filled.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class EverythingNice : Collectible, ISortable
{
	public CollectibleType type;
	private GameGridObject gridObj;
	private CircleCollider2D collider;
	private tk2dSprite sprite;
	public AEControllerTk2d animationController;

	/// <summary>
	/// Reset on each player pickup so a pooled instance never carries an old bonus into
	/// MoveComplete.
	/// </summary>
	private bool pickupBonus = false;
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		
		animationController = this.GetComponentInChildren<AEControllerTk2d>();
		gridObj = this.GetComponent<GameGridObject>();
		collider = this.GetComponent<CircleCollider2D>();
		
		sprite = GetComponentInChildren<tk2dSprite>();
		
		StartCoroutine(StartDelay());
	}
	
	/// <summary>
	/// Defers to the end of the first frame, then plays Spawn with Idle queued to follow it.
	/// </summary>
	private IEnumerator StartDelay()
	{
		yield return new WaitForEndOfFrame();
		animationController.Play ("Spawn");
		animationController.AddToQueue ("Idle");
	}
	
	public void SetSortingOrder(int sortingOrder)
	{
		if(sprite != null)
		{
			sprite.SortingOrder = sortingOrder;
		}
	}
	
	protected override void OnPlayerCollect (Actor actor)
	{
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_ENitemsappear", GFAudioManager.SFX_GROUP, string.Empty, 1);
		
		// Check if character bonus is active
		bool showBarAndUpdateFill = true;
		pickupBonus = false;
		PPGirl pickupPPGirl = null;
		// One pass checks every character for an active super combo and also finds the collector.
		// For example, Blossom taking EN_Stapler sets pickupBonus, while Blossom taking EN_Bear
		// does not.
		foreach(PPGirl ppGirl in GameController.instance.ppGirls)
		{
			if(ppGirl.IsSuperComboAttackActive ())
			{
				showBarAndUpdateFill = false;
			}
			
			// If the actor is not null, and the actor is the ppGirl...
			if(actor != null && actor == ppGirl)
			{
				pickupPPGirl = ppGirl;
				
				// Blossom and stapler
				if(ppGirl.characterName == CharacterName.Blossom)
				{
					if(type == CollectibleType.EN_Stapler)
					{
						pickupBonus = true;
					}
				}
				
				// Bubbles and bear
				if(ppGirl.characterName == CharacterName.Bubbles)
				{
					if(type == CollectibleType.EN_Bear)
					{
						pickupBonus = true;
					}
				}
				
				// Buttercup and rollerblade
				if(ppGirl.characterName == CharacterName.Buttercup)
				{
					if(type == CollectibleType.EN_RollerBlade)
					{
						pickupBonus = true;
					}
				}
			}
		}
		
		if(showBarAndUpdateFill == true)
		{
			// Passing true keeps the bar from starting its own fill; the fill is added in
			// MoveComplete.
			GameUI.instance.enBar.ShowBar(true);
		}
		
		var punchScale = transform.DOPunchScale(Vector3.one * 1.33f, 0.4f);
		// The punch-scale tween is passed along so it plays with the flight toward the current
		// fill edge.
		MoveToGUIPosition(GameUI.instance.enBar.GetEndOfBarPosition(), 0, true, new Tweener[] { punchScale });
		
		// Create '2X Bonus' text
		if(showBarAndUpdateFill == true && pickupBonus == true)
		{
			if(pickupPPGirl != null)
			{
				// Add new EN 2X bonus text effect
				GameObject newBonusText = Instantiate(Resources.Load("Prefabs/GUI/EverythingNice2XBonus_text")) as GameObject;
				newBonusText.SetLayerRecursively(LayerMask.NameToLayer("UI"));
				// Parenting then unparenting copies this item's position onto the text, and the
				// text stays put when the item moves on or is pooled.
				newBonusText.transform.parent = this.transform;
				newBonusText.transform.localPosition = Vector3.zero;
				newBonusText.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
				newBonusText.transform.parent = null;
				Destroy(newBonusText, 3);
				
				// Populate the text object with correct text
				foreach(TMPro.TextMeshPro tmPro in newBonusText.GetComponentsInChildren<TMPro.TextMeshPro>())
				{
					// Texts with "white" in their name keep their prefab colours and the rest get
					// the collector's tint; every one gets the 2x label.
					if(tmPro.gameObject.name.Contains ("white") == false)
					{
						if(pickupPPGirl.characterName == CharacterName.Blossom)
						{
							tmPro.faceColor = new Color(255.0f/255.0f, 163.0f/255.0f, 172.0f/255.0f);
							tmPro.outlineColor = new Color(236.0f/255.0f, 30.0f/255.0f, 50.0f/255.0f);
						}
						else if(pickupPPGirl.characterName == CharacterName.Bubbles)
						{
							tmPro.faceColor = new Color(159.0f/255.0f, 202.0f/255.0f, 255.0f/255.0f);
							tmPro.outlineColor = new Color(30.0f/255.0f, 69.0f/255.0f, 236.0f/255.0f);
						}
						else if(pickupPPGirl.characterName == CharacterName.Buttercup)
						{
							tmPro.faceColor = new Color(166.0f/255.0f, 225.0f/255.0f, 153.0f/255.0f);
							tmPro.outlineColor = new Color(74.0f/255.0f, 140.0f/255.0f, 59.0f/255.0f);
						}
					}
					
					tmPro.text = "2x";
				}
			}
		}
	}
	
	protected override void OnEnemyCollect (Actor actor)
	{
		GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_items_ENitemsappear", GFAudioManager.SFX_GROUP, string.Empty, 1);
		
		ObjectPool.PoolObject(this.gameObject);
	}
	
	/// <summary>
	/// Super combo state is checked again because it may have started during the flight.
	/// </summary>
	protected override void MoveComplete ()
	{
		// Check if character bonus is active
		bool updateFill = true;
		foreach(PPGirl ppGirl in GameController.instance.ppGirls)
		{
			if(ppGirl.IsSuperComboAttackActive ())
			{
				updateFill = false;
			}
		}
		
		// Update EN bar fill if character bonus isn't activated
		if(updateFill == true)
		{
			// A matching pickup adds twice the base amount.
			GameUI.instance.enBar.UpdateBarFill (pickupBonus);
		}
		
		ObjectPool.PoolObject(this.gameObject);
	}
}
