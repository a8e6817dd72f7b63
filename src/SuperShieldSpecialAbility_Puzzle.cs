/*
 * Puzzle-mode shield ability: Enter takes a supersonic shield from the pool, attaches it to the
 * girl, activates it and plays three sounds. It then points her damage deflection at the shield's
 * Health, starts the cooldown and returns straight to idle, so the state does no per-frame work.
 */
using UnityEngine;

public class SuperShieldSpecialAbility_Puzzle : StateSpecialAbility 
{
    public GameObject shieldObj = null;

    private PPGirl ppGirl;
    
    public SuperShieldSpecialAbility_Puzzle(PPGirl ppGirl)
    {
        this.ppGirl = ppGirl;
        // Constructor defaults; Enter replaces cooldownTurns with the player's adjusted value
        // before starting the cooldown.
        cooldownDuration = 45.0f;
        cooldownTurns = 20;
    }

    public override void Enter(params object[] args)
    {
        base.Enter(args);

        button = (SpecialAbilityButton)args[0];

        //setup the supersonic shield
        shieldObj = ObjectPool.GetObjectFromResource("Prefabs/GameObjects/SupersonicShield", Vector3.zero);
        // Parented to the girl so it follows her, offset 2 on local z with no rotation.
        shieldObj.transform.parent = ppGirl.transform;
        shieldObj.transform.localPosition = new Vector3(0, 0, 2);
        shieldObj.transform.localRotation = Quaternion.Euler(Vector3.zero);

        shieldObj.GetComponent<SupersonicShield>().Activate();

        // Three clips start together; in the voice clip the integer Random.Range(1, 3) excludes 3,
        // so its suffix is 1 or 2.
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_ability_shield", 
                                                        GFAudioManager.SFX_GROUP,
                                                        string.Empty,
                                                        1.0f);

        //play a shield activated sound.
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_blossom_supersonicshield_enable",
                                                        GFAudioManager.SFX_GROUP,
                                                        string.Empty,
                                                        1.0f);

        //and a shield sung voice line
         GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_blossom_shield"+ Random.Range(1,3),
                                                        GFAudioManager.SFX_GROUP,
                                                        string.Empty,
                                                        1.0f);

        //Setting up deflect to look for my supersonic shield.
        ppGirl.GetComponent<ReactToDamage>().SetDeflectTarget(shieldObj.GetComponent<Health>());

        cooldownTurns = Player.instance.GetAdjustedCooldownTurnsForPPGirlAbility(ppGirl.characterName, SpecialAbilityType.SuperShieldSugar);
        StartCooldown();

        // The shield works on its own after this, so the ability leaves its state in the same
        // call.
        ChangeState(PPGirlAIStateNames.IDLE);
    }

    public override void Exit()
    {
    }

    public override void Update() { }
    public override void LateUpdate() { }
}
