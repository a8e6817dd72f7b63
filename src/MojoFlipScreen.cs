/*
 * Runs the full-screen "hack" overlay. While enabled, it turns on analog TV, vignette and glitch
 * effects on GameUI's components, and OnDisable zeroes and disables them again. Each unpaused
 * Update picks the local transforms of the face, background and circuit objects. It does this by
 * comparing the device orientation with ScreenOrientationManager's current orientation under the
 * active FlipScreenType. SetActive is the entry point: it shows or hides the screen, freezes
 * Time.timeScale for ResistFlip, and handles music, sound effects and the conversation. A
 * conversation plays as chained coroutines: each item sets the face animation and text, waits its
 * delay in unpaused unscaled time, and then advances nextItem until it is null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TMPro;
using Colorful;
using DG.Tweening;

public class MojoFlipScreen : MonoBehaviour
{
    public enum FlipScreenType
    {
        ForceFlip,
        ResistFlip
    }

    public AEControllerTk2d faceAnimator;
    public AEControllerTk2d bgAnimator;
    public GameObject circuitObj;
    public OrientationFlipScreenTransform facePortraitFlipInfo;
    public OrientationFlipScreenTransform faceLandscapeFlipInfo;
    public OrientationFlipScreenTransform bgPortraitFlipInfo;
    public OrientationFlipScreenTransform bgLandscapeFlipInfo;
    public OrientationFlipScreenTransform circuitPortraitFlipInfo;
    public OrientationFlipScreenTransform circuitLandscapeFlipInfo;

    private TVVignette tvVigEffect;
    private AnalogTV analogTVEffect;
    private Glitch glitchEffect;

    private FlipScreenType flipType;
    private ScreenOrientationManager screenManager;

    void Awake()
    {
        // Awake needs these singletons to exist already, and needs GameUI to carry all three
        // effect components. OnEnable and OnDisable use them without null checks.
        screenManager = ScreenOrientationManager.instance;
        tvVigEffect = GameUI.instance.GetComponent<TVVignette>();
        analogTVEffect = GameUI.instance.GetComponent<AnalogTV>();
        glitchEffect = GameUI.instance.GetComponent<Glitch>();
    }

    void OnEnable()
    {
        // Glitch turns on only on OpenGLES3 devices. The other two effects are enabled on every
        // device.
        EnableGlitchEffect();
        analogTVEffect.enabled = true;
        tvVigEffect.enabled = true;

        // These values are set on every enable because OnDisable resets them all to zero.
        analogTVEffect.NoiseIntensity = 0.33f;
        analogTVEffect.ScanlinesIntensity = 2.5f;
        analogTVEffect.ScanlinesCount = 724;
        analogTVEffect.Distortion = 0.1f;
        analogTVEffect.CubicDistortion = 0.3f;

        tvVigEffect.Offset = 0.2f;
        
        glitchEffect.SettingsInterferences.Speed = 10;
        glitchEffect.SettingsInterferences.Density = 8;
        glitchEffect.SettingsTearing.Intensity = 0.25f;
        glitchEffect.RandomActivation = true;
        glitchEffect.RandomDuration = new Vector2(0.5f, 1.5f);
        glitchEffect.RandomEvery = new Vector2(0.5f, 2);

        // Paired with the unsubscribe in OnDisable, so the handler runs only while the screen is
        // enabled.
        Pause.instance.OnPause += HandleOnPause;
    }

    private void EnableGlitchEffect()
    {
        // This is also called on unpause, so other graphics APIs never get the glitch effect.
        if(SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3)
        {
            glitchEffect.enabled = true;
        }
    }

    void OnDisable()
    {
        analogTVEffect.enabled = false;
        tvVigEffect.enabled = false;
        glitchEffect.enabled = false;

        analogTVEffect.NoiseIntensity = 0;
        analogTVEffect.ScanlinesIntensity = 0;
        analogTVEffect.ScanlinesCount = 0;
        analogTVEffect.Distortion = 0;
        analogTVEffect.CubicDistortion = 0;
        analogTVEffect.VerticalScanlines = false;

        // An offset of 1 is the value the vignette is left at whenever the screen is off.
        tvVigEffect.Offset = 1;

        glitchEffect.SettingsInterferences.Speed = 0;
        glitchEffect.SettingsInterferences.Density = 0;
        glitchEffect.SettingsTearing.Intensity = 0;
        glitchEffect.RandomActivation = false;
        glitchEffect.enabled = false;

        Pause.instance.OnPause -= HandleOnPause;
    }

    void Update()
    {
        // While paused, the transforms stay as they were last set.
        if(Pause.instance.isPaused)
        {
            return;
        }

        CheckOrientation();
    }

    private void CheckOrientation()
    {
        var orientation = DeviceOrientationManager.deviceOrientation;

        // Flat and unknown device readings carry no portrait or landscape information, so the
        // current screen orientation is used instead.
        if(orientation == DeviceOrientation.FaceDown || orientation == DeviceOrientation.FaceUp || orientation == DeviceOrientation.Unknown)
        {
            orientation = ScreenOrientationManager.instance.curOrientation;
        }

        if(orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
        {
            // Example: the device is PortraitUpsideDown while the screen is LandscapeLeft, which
            // picks resistFlipTransform. The device is Portrait while the screen is LandscapeLeft,
            // which picks resistFlipTransformOpposite.
            if(flipType == FlipScreenType.ResistFlip)
            {
                if((orientation == DeviceOrientation.PortraitUpsideDown && screenManager.curOrientation == DeviceOrientation.LandscapeLeft) ||
                   (orientation == DeviceOrientation.Portrait && screenManager.curOrientation == DeviceOrientation.LandscapeRight))
                {
                    SetAnimatorTransforms(facePortraitFlipInfo.resistFlipTransform, bgPortraitFlipInfo.resistFlipTransform, circuitPortraitFlipInfo.resistFlipTransform);
                }
                else
                {
                    SetAnimatorTransforms(facePortraitFlipInfo.resistFlipTransformOpposite, bgPortraitFlipInfo.resistFlipTransformOpposite, circuitPortraitFlipInfo.resistFlipTransformOpposite);
                }
            }
            else if(flipType == FlipScreenType.ForceFlip)
            {
                SetAnimatorTransforms(facePortraitFlipInfo.forceFlipTransform, bgPortraitFlipInfo.forceFlipTransform, circuitPortraitFlipInfo.forceFlipTransform);
            }
        }
        else if(orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight)
        {
            // Cleared on every landscape check, then set again below only for ResistFlip. The
            // portrait branch leaves it unchanged.
            analogTVEffect.VerticalScanlines = false;

            if(flipType == FlipScreenType.ResistFlip)
            {
                // The landscape pairing runs the other way round from portrait. A matching pair
                // here picks the Opposite transforms. Example: the device is LandscapeLeft while
                // the screen is Portrait.
                if((orientation == DeviceOrientation.LandscapeRight && screenManager.curOrientation == DeviceOrientation.PortraitUpsideDown) ||
                   (orientation == DeviceOrientation.LandscapeLeft && screenManager.curOrientation == DeviceOrientation.Portrait))
                {
                    SetAnimatorTransforms(faceLandscapeFlipInfo.resistFlipTransformOpposite, bgLandscapeFlipInfo.resistFlipTransformOpposite, circuitLandscapeFlipInfo.resistFlipTransformOpposite);
                }
                else
                {
                    SetAnimatorTransforms(faceLandscapeFlipInfo.resistFlipTransform, bgLandscapeFlipInfo.resistFlipTransform, circuitLandscapeFlipInfo.resistFlipTransform);
                }
            }
            else if(flipType == FlipScreenType.ForceFlip)
            {
                SetAnimatorTransforms(faceLandscapeFlipInfo.forceFlipTransform, bgLandscapeFlipInfo.forceFlipTransform, circuitLandscapeFlipInfo.forceFlipTransform);
            }

            if(flipType == FlipScreenType.ResistFlip)
            {
                analogTVEffect.VerticalScanlines = true;
            }
        }
    }

    private void HandleOnPause(bool paused)
    {
        // The dialogue clip is paused and resumed with the game whether or not the screen is
        // visible.
        if(dialogueAudio != null)
        {
            if(paused)
            {
                dialogueAudio.Pause();
            }
            else
            {
                dialogueAudio.UnPause();
            }
        }

        if(gameObject.activeInHierarchy)
        {
            // While paused, the glitch effect is switched off and both animators move to scaled
            // time. Resuming restores unscaled time and re-enables glitch, subject to the
            // OpenGLES3 check.
            if(paused)
            {
                glitchEffect.enabled = false;
                faceAnimator.useUnscaledTime = false;
                bgAnimator.useUnscaledTime = false;
            }
            else
            {
                faceAnimator.useUnscaledTime = true;
                bgAnimator.useUnscaledTime = true;
                EnableGlitchEffect();
            }
        }
    }

    /// <summary>
    /// SetActive compares against this to avoid restarting the player-flips conversation. It is
    /// cleared on every deactivation.
    /// </summary>
    [HideInInspector]
    public string currentConversationName = string.Empty;

    public TextMeshPro textMesh;
    private int curIndex;
    private Conversation currentConversation;
    private ConversationItem nextItem;

    /// <summary>
    /// Holds the source from the most recent dialogue clip, so pause, resume and deactivation can
    /// control it.
    /// </summary>
    private AudioSource dialogueAudio;

    public void PlayConversationName(string conversationName)
    {
        currentConversationName = conversationName;

        // The name must match an asset at Resources/Conversations/<name>.
        currentConversation = Resources.Load<Conversation>("Conversations/" + conversationName);

        StartCoroutine(PlayConversation(currentConversation));
    }

    private IEnumerator PlayConversation(Conversation conversation)
    {
        curIndex = 0;
        // Reads index 0 directly, so a conversation needs at least one item. The loop below only
        // advances because ProcessDialogue rewrites nextItem.
        nextItem = conversation.items[curIndex];

        while(nextItem != null)
        {
            if(nextItem == null)
            {
                yield return null;
            }
            else
            {
                // Each pass blocks until one whole item, including its delay, has finished.
                yield return StartCoroutine(ProcessConversationItem(nextItem));
            }
        }
    }

    private IEnumerator ProcessConversationItem(ConversationItem item)
    {
        yield return StartCoroutine(ProcessDialogue(item));
    }

    private IEnumerator ProcessDialogue(ConversationItem dialogue)
    {
        if(dialogue.clip != null)
        {
            // The previous line is stopped by its shared id, so two dialogue clips never overlap.
            GFAudioManager.instance.StopById("mojohack_dialogue");

            dialogueAudio = GFAudioManager.instance.PlayClip(dialogue.clip, "mojohack_dialogue", 1, false, 0, 128, GFAudioManager.SFX_GROUP);
        }

        // Only these four body sprite names change the face animation. Any other name leaves the
        // current animation playing.
        if(dialogue.bodySpriteName.Equals("menu_dia-char-mojohack-idle"))
        {
            faceAnimator.Play("Idle");
        }

        if(dialogue.bodySpriteName.Equals("menu_dia-char-mojohack-laugh"))
        {
            faceAnimator.Play("Laugh");
        }

        if(dialogue.bodySpriteName.Equals("menu_dia-char-mojohack-talk"))
        {
            faceAnimator.Play("Talk");
        }

        if(dialogue.bodySpriteName.Equals("menu_dia-char-mojohack-talkangry"))
        {
            faceAnimator.Play("TalkAngry");
        }

        // A localisation key takes priority. The raw message is shown only when there is no key.
        if(!string.IsNullOrEmpty(dialogue.key))
        {
            textMesh.text = Language.Get(dialogue.key, "DIALOGUE TEXT");
        }
        else
        {
            textMesh.text = dialogue.message;
        }

        // Unscaled time lets the wait run while ResistFlip holds timeScale at 0, and paused frames
        // are not counted. Example: nextItemDelay is 3 and the game is paused for 2 seconds
        // midway, so the line stays up for about 5 seconds of real time.
        float totalTime = 0;
        while(totalTime < dialogue.nextItemDelay)
        {
            if(!Pause.instance.isPaused)
            {
                totalTime += Time.unscaledDeltaTime;
            }
            yield return new WaitForEndOfFrame();
        }

        // Covers a pause that starts on the frame the delay runs out, so the conversation never
        // advances while paused.
        while(Pause.instance.isPaused)
        {
            yield return new WaitForEndOfFrame();
        }

        // Clearing nextItem ends the PlayConversation loop. Only the first-hack conversation
        // chains on to its second part.
        if(dialogue.isEnd)
        {
            nextItem = null;

            if(currentConversation.name.Equals("CONVO_MOJO_FIRST_HACK"))
            {
                // Started by name, so the string must match the coroutine method's name exactly.
                StartCoroutine("StartFirstMojoHackPartTwo");
            }
        }
        else
        {
            curIndex++;
            // Running past the last item ends the conversation even if that item is not marked
            // isEnd.
            nextItem = curIndex < currentConversation.items.Count ? currentConversation.items[curIndex] : null;
        }

        yield return new WaitForEndOfFrame();
    }

    private IEnumerator StartFirstMojoHackPartTwo()
    {
        // Screen rotation is unlocked before the second conversation, which starts a frame later.
        MojoMechActor.Instance.LockAllScreenRotation(false);

        yield return new WaitForEndOfFrame();

        PlayConversationName("CONVO_MOJO_FIRST_HACK_PARTTWO");
    }

    private void SetAnimatorTransforms(FlipScreenTransform faceFlipTransform, FlipScreenTransform bgFlipTransform)
    {
        faceAnimator.transform.localPosition = faceFlipTransform.localPosition;
        faceAnimator.transform.localRotation = Quaternion.Euler(faceFlipTransform.localRotation);
        faceAnimator.transform.localScale = faceFlipTransform.localScale;

        bgAnimator.transform.localPosition = bgFlipTransform.localPosition;
        bgAnimator.transform.localRotation = Quaternion.Euler(bgFlipTransform.localRotation);
        bgAnimator.transform.localScale = bgFlipTransform.localScale;
    }

    /// <summary>
    /// Applies each FlipScreenTransform's position, its rotation as Euler angles, and its scale to
    /// the face, background and circuit objects.
    /// </summary>
    private void SetAnimatorTransforms(FlipScreenTransform faceFlipTransform, FlipScreenTransform bgFlipTransform, FlipScreenTransform circuitFlipTransform)
    {
        faceAnimator.transform.localPosition = faceFlipTransform.localPosition;
        faceAnimator.transform.localRotation = Quaternion.Euler(faceFlipTransform.localRotation);
        faceAnimator.transform.localScale = faceFlipTransform.localScale;

        bgAnimator.transform.localPosition = bgFlipTransform.localPosition;
        bgAnimator.transform.localRotation = Quaternion.Euler(bgFlipTransform.localRotation);
        bgAnimator.transform.localScale = bgFlipTransform.localScale;

        circuitObj.transform.localPosition = circuitFlipTransform.localPosition;
        circuitObj.transform.localRotation = Quaternion.Euler(circuitFlipTransform.localRotation);
        circuitObj.transform.localScale = circuitFlipTransform.localScale;
    }

    public void SetActive(bool active, FlipScreenType newFlipType = FlipScreenType.ResistFlip, string convoName = null)
    {
        // All show and hide requests are ignored while the game is paused.
        if(Pause.instance.isPaused)
        {
            return;
        }

        if(active)
        {
            Debug.Log("SET ACTIVE is Defeated" + MojoMechActor.Instance.defeated);

            // A repeated request while the player-flips conversation is already showing under
            // ResistFlip is ignored, so that conversation does not restart.
            if(gameObject.activeSelf && 
               flipType == FlipScreenType.ResistFlip && 
               currentConversationName.Equals("CONVO_MOJO_HACK_PLAYERFLIPS"))
            {
                return;
            }
                
            // Activation runs OnEnable, which sets up the effects, before flipType is assigned.
            // The CheckOrientation call at the end then uses the new type.
            gameObject.SetActive(true);
            
            flipType = newFlipType;

            if(flipType == FlipScreenType.ResistFlip)
            {
                // Freezes scaled time while resisting. The hide branch restores it only if it is
                // still exactly 0.
                Time.timeScale = 0;
            }

            if(!string.IsNullOrEmpty(convoName))
            {
                // The conversation, its intro sound and the hack music start only when a
                // conversation name is given. The music starts on every activation.
                PlayConversationName(convoName);
                GFAudioManager.instance.StopById("mojohack");
                GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_mojohack_introstart", GFAudioManager.SFX_GROUP, "mojohack", 1f);
            }
            MusicOrientationReactor.instance.PlayHackMusic();

            // Places the transforms right away instead of waiting for the next Update.
            CheckOrientation();
        }
        else
        {
            Debug.Log("SET ACTIVE false is Defeated" + MojoMechActor.Instance.defeated);

            if(Time.timeScale == 0)
            {
                Time.timeScale = 1;
            }

            if(!string.IsNullOrEmpty(convoName))
            {
                // The outro sound needs both a conversation name and a screen that is currently
                // showing.
                if(gameObject.activeSelf)
                {
                    GFAudioManager.instance.StopById("mojohack");
                    GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_mojohack_outroend", GFAudioManager.SFX_GROUP, "mojohack", 1f);
                }
            }

            currentConversationName = string.Empty;

            // The hack music is stopped only if the screen was actually showing.
            if(gameObject.activeSelf)
            {
                MusicOrientationReactor.instance.StopHackMusic();
            }

            if(dialogueAudio != null)
            {
                dialogueAudio.Stop();
            }

            // Deactivating runs OnDisable, which resets the effects and drops the pause
            // subscription.
            gameObject.SetActive(false);
        }
    }
}
