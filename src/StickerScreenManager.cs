/*
 * Runs the sticker screen, where collected stickers are placed on a phone for one of three girls
 * and her stat bar preview is rebuilt from them. SetupScreenForPPGirl clears the phone and stat
 * bar, then replays the saved placements for the chosen girl through StickerAddedToPhone in setup
 * mode. Later drops and removals go through StickerAddedToPhone and StickerRemovedFromPhone, which
 * check limits and update the stat bar widgets. The shared ppgirlStickers list is the running
 * tally that all space, count and total calculations read, so it must be cleared and rebuilt
 * whenever the shown girl changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

public class StickerScreenManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake with no guard, so if two managers wake, the later one is the one other code
    /// reaches.
    /// </summary>
    public static StickerScreenManager instance;
    public GameObject camera;
    public GameObject phoneGroup;
    public GameObject phoneBlossom;
    public GameObject phoneBubbles;
    public GameObject phoneButtercup;
    public GameObject statBarBlossom;
    public GameObject statBarBubbles;
    public GameObject statBarButtercup;
    public StickerScroller stickerScroller;
    public StatBar statBar;
    public GameObject statBarBGItemsPortrait;
    public GameObject statBarBGItemsLandscape;
    public GameObject messageTextGroup;
    public TextMeshPro messageText;

    public Transform phoneGroupParentPortrait;
    public Transform phoneGroupParentLandscape;

    public Transform anchorLowerCenter;
    public Transform anchorUpperCenter;
    public Transform anchorUpperRight;
    public Transform anchorUpperLeft;

    /// <summary>
    /// Becomes true after the sticker scroller is built from the collected stickers, so later girl
    /// switches reuse the same scroller objects instead of building them again.
    /// </summary>
    public bool setupStickers;

    public TextMeshPro spaceOpenTMP;
    /// <summary>
    /// Indexed by girl in SetupScreenForPPGirl: 0 for Blossom, 1 for Bubbles, 2 for Buttercup, so
    /// it needs at least three entries.
    /// </summary>
    public Color[] spaceOpenColors = new Color[3];

    /// <summary>
    /// The sticker data on the currently shown phone. Space left, the per-type limits and the heart
    /// and pow totals are all summed from this list, so it must match what is on the phone.
    /// </summary>
    private List<StickerData> ppgirlStickers = new List<StickerData>();

    public StickerPPGirlRestriction currentPPGirl;

    /// <summary>
    /// Base heart count shown before any health stickers are added; health totals are added on top
    /// of it.
    /// </summary>
    private int girlStartingHearts = 3;
    
    public GameObject backButton;
    public GameObject nextGirlButton;

	void Awake () {

        instance = this;
    }
	
    void OnEnable() {

        ScreenOrientationManager.instance.OrientationChanged += OnOrientationChanged;
        // Applies the current orientation straight away, so the layout is right even if the
        // orientation changed while the screen was disabled.
        if (ScreenOrientationManager.instance != null) { OnOrientationChanged(ScreenOrientationManager.instance.curOrientation); }
    }
    void OnDisable() {

        if (ScreenOrientationManager.instance != null) { ScreenOrientationManager.instance.OrientationChanged -= OnOrientationChanged; }
    }

    void Start() {

        OnOrientationChanged(ScreenOrientationManager.instance.curOrientation);
    }

    /// <summary>
    /// Only the portrait and landscape values move the phone and switch the stat bar backgrounds;
    /// other orientations such as face up leave the layout as it was but are still passed on to the
    /// scroller.
    /// </summary>
    void OnOrientationChanged(DeviceOrientation orientation) {

        if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown) {

            statBarBGItemsPortrait.SetActive(true);
            statBarBGItemsLandscape.SetActive(false);
            phoneGroup.transform.parent = phoneGroupParentPortrait;
            // In portrait the phone sits under its portrait parent at a fixed local offset; in
            // landscape it sits at its parent's origin.
            phoneGroup.transform.localPosition = new Vector3(0f, 13f, 10f);
            messageText.textContainer.width = 300f;
        }
        if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {

            statBarBGItemsPortrait.SetActive(false);
            statBarBGItemsLandscape.SetActive(true);
            phoneGroup.transform.parent = phoneGroupParentLandscape;
            phoneGroup.transform.localPosition = new Vector3(0f, 0f, 0f);
            messageText.textContainer.width = 350f;
        }
        stickerScroller.OnOrientationChanged(orientation);
    }

    /// <summary>
    /// Runs after the frame's other updates. For each counter that is active, its scale is set back
    /// to one and its text is set to itself before ForceMeshUpdate, so the mesh is rebuilt at unit
    /// scale with the current text.
    /// </summary>
    void LateUpdate() {

        // update pow count
        if (statBar != null && statBar.powCount != null && statBar.powCount.gameObject.activeInHierarchy) {

            statBar.powCount.transform.localScale = Vector3.one;
            statBar.powCount.text = statBar.powCount.text;
            statBar.powCount.ForceMeshUpdate();
        }
        if (statBar != null && statBar.heartCount != null && statBar.heartCount.gameObject.activeInHierarchy) {

            statBar.heartCount.transform.localScale = Vector3.one;
            statBar.heartCount.text = statBar.heartCount.text;
            statBar.heartCount.ForceMeshUpdate();
        }
    }

    /// <summary>
    /// Builds the scroller from the player's collected stickers once per manager; the flag stops a
    /// second build when girls are switched.
    /// </summary>
    void SetupStickers() {

        if (!setupStickers) {

            setupStickers = true;
            // build stickers
            StickerScroller.instance.BuildScrollerWithStickerDataObjs(Player.instance.data.collectedStickers);
        }
    }

    /// <summary>
    /// The key is looked up in the MENUS,GUI language sections, and the message group stays visible
    /// until ClickedOnMessage hides it.
    /// </summary>
    void ShowMessageWithText(string key) {

        messageTextGroup.SetActive(true);
        messageText.text = Language.Get(key, "MENUS,GUI");
    }

    void ClickedOnMessage() {

        messageTextGroup.SetActive(false);
    }

    /// <summary>
    /// Stopping by name before starting means a second call restarts the switch instead of running
    /// two switches at once.
    /// </summary>
    void ClickedOnNextGirl() {

        StopCoroutine("ClickedOnNextGirlRoutine");
        StartCoroutine("ClickedOnNextGirlRoutine");
    }

    /// <summary>
    /// Moves through the girls in a fixed cycle: Blossom, then Bubbles, then Buttercup, then back
    /// to Blossom. Each branch first rebuilds the current girl without a voice line, plays the
    /// switch animation, waits until it is halfway through, and only then builds the next girl with
    /// her intro voice.
    /// </summary>
    IEnumerator ClickedOnNextGirlRoutine() {

        // Random.Range with ints leaves out the upper bound, so this picks a zip sound numbered 1
        // to 7.
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_char_zip" + Random.Range(1, 8), GFAudioManager.SFX_GROUP);

        if (currentPPGirl == StickerPPGirlRestriction.Blossom) {

            SetupScreenForPPGirl(CharacterName.Blossom, false);
            currentPPGirl = StickerPPGirlRestriction.Bubbles;
            UpgradeScreenManager.instance.animator.Play("stickerScreen_switch_blossumToBubbles");

            // Waits one frame so the animator state reflects the Play call before its normalized
            // time is read.
            yield return new WaitForEndOfFrame();

            AnimatorStateInfo animStateInfo = UpgradeScreenManager.instance.animator.GetCurrentAnimatorStateInfo(0);
            float currentNormalizedTime = animStateInfo.normalizedTime;
            // Polls every frame until the animation reaches its halfway point, so the next girl's
            // phone appears mid-transition.
            while (currentNormalizedTime < .5f) {

                yield return new WaitForEndOfFrame();
                // update state info
                animStateInfo = UpgradeScreenManager.instance.animator.GetCurrentAnimatorStateInfo(0);
                currentNormalizedTime = animStateInfo.normalizedTime;
            }

            SetupScreenForPPGirl(CharacterName.Bubbles);
        }
        else if (currentPPGirl == StickerPPGirlRestriction.Bubbles) {

            SetupScreenForPPGirl(CharacterName.Bubbles, false);
            currentPPGirl = StickerPPGirlRestriction.Buttercup;
            UpgradeScreenManager.instance.animator.Play("stickerScreen_switch_bubblesToButtercup");

            yield return new WaitForEndOfFrame();

            AnimatorStateInfo animStateInfo = UpgradeScreenManager.instance.animator.GetCurrentAnimatorStateInfo(0);
            float currentNormalizedTime = animStateInfo.normalizedTime;
            while (currentNormalizedTime < .5f) {

                yield return new WaitForEndOfFrame();
                // update state info
                animStateInfo = UpgradeScreenManager.instance.animator.GetCurrentAnimatorStateInfo(0);
                currentNormalizedTime = animStateInfo.normalizedTime;
            }

            SetupScreenForPPGirl(CharacterName.Buttercup);
        }
        else if (currentPPGirl == StickerPPGirlRestriction.Buttercup) {

            SetupScreenForPPGirl(CharacterName.Buttercup, false);
            currentPPGirl = StickerPPGirlRestriction.Blossom;
            UpgradeScreenManager.instance.animator.Play("stickerScreen_switch_buttercupToBlossum");

            yield return new WaitForEndOfFrame();

            AnimatorStateInfo animStateInfo = UpgradeScreenManager.instance.animator.GetCurrentAnimatorStateInfo(0);
            float currentNormalizedTime = animStateInfo.normalizedTime;
            while (currentNormalizedTime < .5f) {

                yield return new WaitForEndOfFrame();
                // update state info
                animStateInfo = UpgradeScreenManager.instance.animator.GetCurrentAnimatorStateInfo(0);
                currentNormalizedTime = animStateInfo.normalizedTime;
            }
            SetupScreenForPPGirl(CharacterName.Blossom);
        }
    }

    /// <summary>
    /// Rebuilds the whole screen for one girl. Any intro voice still playing is stopped first so
    /// two never overlap, then the phones and stat bar widgets are reset and the girl's saved
    /// stickers are placed again. Passing playAudio false skips only the new intro voice line; the
    /// range 1 to 4 picks clip 1, 2 or 3.
    /// </summary>
    public void SetupScreenForPPGirl(CharacterName ppgirlName, bool playAudio = true) {

        if (GFAudioManager.instance.GetAudioSourceById("ppgirl_sticker_intro") != null) { GFAudioManager.instance.StopById("ppgirl_sticker_intro"); }
        if (playAudio) { GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_stickerstart_" + ppgirlName.ToString().ToLower() + Random.Range(1, 4), GFAudioManager.SFX_GROUP, "ppgirl_sticker_intro"); }

        // The scroller must exist before saved stickers are looked up by collection ID below.
        SetupStickers();
        // always reset description card values when arriving at this screen - just in case
        StickerInfo.instance.ResetDescription();

        // All three phones are hidden first, so only the chosen girl's phone is active afterwards.
        phoneBlossom.SetActive(false);
        phoneBubbles.SetActive(false);
        phoneButtercup.SetActive(false);

        // Ability buttons, recharge fills and perk icons are hidden and the counters reset. The
        // replay below switches them on again from the saved stickers, and the recharge and perk
        // slot logic relies on starting from an all-off state.
        statBar.spiceAbilityButton.SetActive(false);
        statBar.sugarAbilityButton.SetActive(false);
        statBar.spiceRechargeFill1.SetActive(false);
        statBar.spiceRechargeFill2.SetActive(false);
        statBar.sugarRechargeFill1.SetActive(false);
        statBar.sugarRechargeFill2.SetActive(false);
        statBar.skillzIcon1.gameObject.SetActive(false);
        statBar.skillzIcon2.gameObject.SetActive(false);
        statBar.powCount.text = "0";
        statBar.heartCount.text = girlStartingHearts.ToString();

        // Cleared before the replay, so space and totals are counted only from this girl's
        // stickers.
        ppgirlStickers.Clear();

        StickerScroller.instance.ResetAllStickerPositions();

        // show correct phone and populate it with collected stickers
        if (ppgirlName == CharacterName.Blossom) {

            currentPPGirl = StickerPPGirlRestriction.Blossom;
            statBarBlossom.SetActive(true);
            phoneBlossom.SetActive(true);
            SetupPhoneStickersForPPGirl(CharacterName.Blossom);
            spaceOpenTMP.faceColor = spaceOpenColors[0];
        }
        if (ppgirlName == CharacterName.Bubbles) {

            currentPPGirl = StickerPPGirlRestriction.Bubbles;
            statBarBubbles.SetActive(true);
            phoneBubbles.SetActive(true);
            SetupPhoneStickersForPPGirl(CharacterName.Bubbles);
            spaceOpenTMP.faceColor = spaceOpenColors[1];
        }
        if (ppgirlName == CharacterName.Buttercup) {

            currentPPGirl = StickerPPGirlRestriction.Buttercup;
            statBarButtercup.SetActive(true);
            phoneButtercup.SetActive(true);
            SetupPhoneStickersForPPGirl(CharacterName.Buttercup);
            spaceOpenTMP.faceColor = spaceOpenColors[2];
        }

        statBar.powCount.transform.localScale = Vector3.one;
        statBar.heartCount.transform.localScale = Vector3.one;

        // Refreshes the space text once more after setup, covering a girl who has no stickers
        // placed.
        UpdatePPGirlSpaceOpen();

        // Tells the scroller the current orientation and shades the stickers that cannot be used
        // by the current girl.
        StickerScroller.instance.OnOrientationChanged(ScreenOrientationManager.instance.curOrientation);
        StickerScroller.instance.DarkenAllStickersNotForPPGirl(currentPPGirl);
    }

    /// <summary>
    /// Walks every collected sticker. Those owned by this girl are moved onto the phone at their
    /// saved local position and replayed. Those owned by another girl are hidden. Those with no
    /// owner stay in the scroller.
    /// </summary>
    void SetupPhoneStickersForPPGirl(CharacterName ppgirlName) {

        // iterate over collected stickers and activate them when they match this girl
        for (int i = 0; i < Player.instance.data.collectedStickers.Count; i++) {

            StickerDataObj dataObj = Player.instance.data.collectedStickers[i];

            // The owner is stored as text and compared with the enum name, so it must match
            // exactly, case included.
            if (dataObj.ppGirlOwner.Equals(ppgirlName.ToString())) {

                GameObject stickerObj = StickerScroller.instance.GetStickerObjWithCollectionUID(dataObj.collectedUID);

                // A sticker whose scroller object cannot be found is skipped and not counted
                // toward space or totals.
                if (stickerObj != null) {

                    // Added to the list here, before StickerAddedToPhone, because the setup path
                    // of AddStickerToCurrentGirl does not add it again.
                    ppgirlStickers.Add(stickerObj.GetComponent<Sticker>().data);

                    stickerObj.GetComponent<Sticker>().onPhone = true;
                    stickerObj.transform.parent = phoneGroup.transform;
                    stickerObj.transform.localEulerAngles = Vector3.zero;
                    stickerObj.transform.localPosition = dataObj.position;
                    stickerObj.transform.localScale = Vector3.one;
                    stickerObj.GetComponent<Sticker>().SetupOnPhoneCollider();
                    // Setup passes true so the space and count limits and the "already has an
                    // ability" checks are skipped and saved placements are never rejected.
                    StickerAddedToPhone(stickerObj.GetComponent<Sticker>().data, true);
                    tk2dSprite sprite = stickerObj.GetComponent<tk2dSprite>();
                    // Wider stickers get lower sorting orders and draw behind narrower ones. For
                    // example, a width of 250 gives -25 and a width of 80 gives -8, so the
                    // narrower sticker draws on top.
                    sprite.SortingOrder = -(int)(sprite.GetBounds().size.x / 10f);
                }
            }
            else if (!dataObj.ppGirlOwner.Equals(ppgirlName.ToString()) && !string.IsNullOrEmpty(dataObj.ppGirlOwner)) {

                GameObject stickerObj = StickerScroller.instance.GetStickerObjWithCollectionUID(dataObj.collectedUID);
                // Unlike the branch above, this one has no null check on the found object.
                stickerObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Outside setup, records the sticker in the tally, unlocks the achievement, and plays the
    /// placement sound with a 50% chance of a voice line. The space text is refreshed in both
    /// cases.
    /// </summary>
    void AddStickerToCurrentGirl(StickerData data, bool isSetup = false) {

        if (!isSetup) {

            ppgirlStickers.Add(data);
            AchievementsDatabase.UnlockAchievementId("PPG_STICKTOIT");
            GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_menus_stickerscreen_placestickeronphone", GFAudioManager.SFX_GROUP);

            // Random.Range(0, 2) returns 0 or 1, so the voice line is tried half the time. It is
            // also skipped while an earlier activate line is still playing.
            if (Random.Range(0, 2) == 1) {

                if (GFAudioManager.instance.GetAudioSourceById("ppgirl_sticker_activate") == null) {

                    if (currentPPGirl == StickerPPGirlRestriction.Bubbles) {

                        // Bubbles picks from clips 1 to 5; the other girls pick from clips 1 to 3.
                        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_stickeractivate_" + currentPPGirl.ToString().ToLower() + Random.Range(1, 6), GFAudioManager.SFX_GROUP, "ppgirl_sticker_activate");
                    }
                    else {
                        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_vo_stickeractivate_" + currentPPGirl.ToString().ToLower() + Random.Range(1, 4), GFAudioManager.SFX_GROUP, "ppgirl_sticker_activate");
                    }
                }
            }
        }
        UpdatePPGirlSpaceOpen();
    }

    /// <summary>
    /// Writes a placement to the player's saved data under the current girl and saves straight
    /// away. Only the player data is updated here; the tally list is not touched.
    /// </summary>
    public void AddStickerToCurrentGirl(StickerDataObj dataObj, Vector3 position) {

        if (currentPPGirl == StickerPPGirlRestriction.Blossom) {
            Player.instance.AddStickerForPPGirl(CharacterName.Blossom, dataObj, position);
        }
        if (currentPPGirl == StickerPPGirlRestriction.Bubbles) {
            Player.instance.AddStickerForPPGirl(CharacterName.Bubbles, dataObj, position);
        }
        if (currentPPGirl == StickerPPGirlRestriction.Buttercup) {
            Player.instance.AddStickerForPPGirl(CharacterName.Buttercup, dataObj, position);
        }
        Player.Save();
    }

    /// <summary>
    /// Removes the sticker from the saved data, then from the tally, saves, plays the removal sound
    /// and refreshes the space text. Callers read the list afterwards, so their totals leave out
    /// the removed sticker.
    /// </summary>
    void RemoveStickerFromCurrentGirl(StickerDataObj dataObj, bool isSetup = false) {

        if (currentPPGirl == StickerPPGirlRestriction.Blossom) {
            Player.instance.RemoveStickerForPPGirl(CharacterName.Blossom, dataObj);
        }
        if (currentPPGirl == StickerPPGirlRestriction.Bubbles) {
            Player.instance.RemoveStickerForPPGirl(CharacterName.Bubbles, dataObj);
        }
        if (currentPPGirl == StickerPPGirlRestriction.Buttercup) {
            Player.instance.RemoveStickerForPPGirl(CharacterName.Buttercup, dataObj);
        }

        // The data is looked up by its database uid, and List.Remove drops only the first equal
        // entry. With two placed copies of the same sticker, one remains in the tally.
        ppgirlStickers.Remove(DataManager.instance.stickerDatabase.GetSticker(dataObj.uid));
        Player.Save();
        GFAudioManager.instance.PlayClipFromResources("Audio/Sound/sfx_menus_stickerscreen_removestickerfromphone", GFAudioManager.SFX_GROUP);
        UpdatePPGirlSpaceOpen();
    }

    /// <summary>
    /// Sums the sizes in the tally and allows the sticker only if the new total stays at or under
    /// 100. For example, with stickers of size 40 and 35 placed (75), a size 25 sticker fits
    /// (exactly 100), but a size 30 sticker does not (105).
    /// </summary>
    public bool PPGirlHasSpaceOpenForSticker(StickerData data) {

        int currentSize = 0;

        for (int i = 0; i < ppgirlStickers.Count; i++) {

            currentSize += ppgirlStickers[i].size;
        }

        if (currentSize + data.size > 100) {
            return false;
        }
        else {

            currentSize += data.size;
            return true;
        }
    }

    /// <summary>
    /// Shows the remaining capacity as 100 minus the summed sizes. For example, sizes of 40 and 35
    /// display the localized label followed by 25%.
    /// </summary>
    public void UpdatePPGirlSpaceOpen() {

        int currentSize = 0;

        for (int i = 0; i < ppgirlStickers.Count; i++) {

            currentSize += ppgirlStickers[i].size;
        }

        spaceOpenTMP.text = Language.Get("SPACE_OPEN", "TUTORIALS") + (100 - currentSize).ToString() + "%";
    }

    // returns false if sticker cannot be added to phone
    public bool StickerAddedToPhone(StickerData data, bool isSetup = false) {

        // check if ppgirl has space open for this sticker
        // During setup the sticker is already counted in the list, and saved placements fit.
        if (!isSetup && !PPGirlHasSpaceOpenForSticker(data)) {

            ShowMessageWithText("STICKER_MSG1");
            return false;
        }

        // set skills stickers first
        switch (data.type) {

            // Ability stickers restricted to one girl are refused on the others. Any other
            // restriction value passes these checks. Each girl may then hold one spice ability and
            // one sugar ability.
            case StickerType.Ability:
            {
                if (data.ppgirlRestriction == StickerPPGirlRestriction.Blossom) {

                    if (currentPPGirl != StickerPPGirlRestriction.Blossom) {

                        ShowMessageWithText("STICKER_MSG6");
                        return false;
                    }
                }
                if (data.ppgirlRestriction == StickerPPGirlRestriction.Bubbles) {

                    if (currentPPGirl != StickerPPGirlRestriction.Bubbles) {

                        ShowMessageWithText("STICKER_MSG7");
                        return false;
                    }
                }
                if (data.ppgirlRestriction == StickerPPGirlRestriction.Buttercup) {

                    if (currentPPGirl != StickerPPGirlRestriction.Buttercup) {

                        ShowMessageWithText("STICKER_MSG8");
                        return false;
                    }
                }

                // During setup the duplicate scan is skipped, because the sticker being replayed
                // is already in the tally and would match itself.
                if (data.mode == StickerGameMode.Spice) {

                    // check if already has spice ability
                    if (!isSetup) {
                        for (int i = 0; i < ppgirlStickers.Count; i++) {

                            if (ppgirlStickers[i].type == StickerType.Ability && ppgirlStickers[i].mode == StickerGameMode.Spice) {

                                ShowMessageWithText("STICKER_MSG3");
                                return false;
                            }
                        }
                    }

                    // set icon
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SP_chemx")) {
                        statBar.spiceAbilitySprite.SetSprite("gui_button-icon-chemicalx");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SP_grouphug")) {
                        statBar.spiceAbilitySprite.SetSprite("gui_button-icon-grouphug");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SP_kazoo")) {
                        statBar.spiceAbilitySprite.SetSprite("gui_button-icon-unicorn");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SP_lasereye")) {
                        statBar.spiceAbilitySprite.SetSprite("gui_button-icon-lasereyes");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SP_rage")) {
                        statBar.spiceAbilitySprite.SetSprite("gui_button-icon-attitude");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SP_shield")) {
                        statBar.spiceAbilitySprite.SetSprite("gui_button-icon-shield");
                    }

                    statBar.spiceAbilityButton.SetActive(true);
                }
                else if (data.mode == StickerGameMode.Sugar) {

                    // check if already has sugar ability
                    if (!isSetup) {
                        for (int i = 0; i < ppgirlStickers.Count; i++) {

                            if (ppgirlStickers[i].type == StickerType.Ability && ppgirlStickers[i].mode == StickerGameMode.Sugar) {

                                ShowMessageWithText("STICKER_MSG4");
                                return false;
                            }
                        }
                    }

                    // set icon
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SU_deathball")) {
                        statBar.sugarAbilitySprite.SetSprite("gui_button-icon-deathball");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SU_grouphug")) {
                        statBar.sugarAbilitySprite.SetSprite("gui_button-icon-grouphug");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SU_organizer")) {
                        statBar.sugarAbilitySprite.SetSprite("gui_button-icon-organizer");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SU_shield")) {
                        statBar.sugarAbilitySprite.SetSprite("gui_button-icon-shield");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SU_sing")) {
                        statBar.sugarAbilitySprite.SetSprite("gui_button-icon-sing");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SU_superspeed")) {
                        statBar.sugarAbilitySprite.SetSprite("gui_button-icon-superspeed");
                    }
                    if (data.iconSprite.Equals("menu_up_sticker_abil_SU_thunderclap")) {
                        statBar.sugarAbilitySprite.SetSprite("gui_button-icon-thunderclap");
                    }

                    statBar.sugarAbilityButton.SetActive(true);
                }

                // An ability whose mode is neither spice nor sugar still passes the restriction
                // checks and is added, without showing any button.
                AddStickerToCurrentGirl(data, isSetup);
                return true;
            }
            case StickerType.AbilityRecharge:
            {
                if (data.mode == StickerGameMode.Spice) {

                    // only allow for 2 recharges to be placed
                    int count = 0;
                    for (int i = 0; i < ppgirlStickers.Count; i++) {

                        if (ppgirlStickers[i].type == StickerType.AbilityRecharge && ppgirlStickers[i].mode == StickerGameMode.Spice) { count += 1; }
                    }
                    if (count >= 2 && !isSetup) {

                        ShowMessageWithText("STICKER_MSG5");
                        return false;
                    }

                    AddStickerToCurrentGirl(data, isSetup);
                    // Turns on the first free recharge fill slot; with both on, the sticker is
                    // still added but no further fill is shown.
                    if (!statBar.spiceRechargeFill1.activeSelf) {
                        statBar.spiceRechargeFill1.SetActive(true);
                    }
                    else if (!statBar.spiceRechargeFill2.activeSelf) {
                        statBar.spiceRechargeFill2.SetActive(true);
                    }
                    return true;
                }
                else if (data.mode == StickerGameMode.Sugar) {

                    // only allow for 2 recharges to be placed
                    int count = 0;
                    for (int i = 0; i < ppgirlStickers.Count; i++) {

                        if (ppgirlStickers[i].type == StickerType.AbilityRecharge && ppgirlStickers[i].mode == StickerGameMode.Sugar) { count += 1; }
                    }
                    if (count >= 2 && !isSetup) {

                        ShowMessageWithText("STICKER_MSG5");
                        return false;
                    }

                    AddStickerToCurrentGirl(data, isSetup);
                    if (!statBar.sugarRechargeFill1.activeSelf) {
                        statBar.sugarRechargeFill1.SetActive(true);
                    }
                    else if (!statBar.sugarRechargeFill2.activeSelf) {
                        statBar.sugarRechargeFill2.SetActive(true);
                    }
                    return true;
                }
            }
            // Reached only for a recharge whose mode is neither spice nor sugar, which then
            // returns false without adding it.
            break;
            case StickerType.Health:
            {
                // Health has no count limit. The total is recomputed from the whole tally after
                // adding. For example, the base of 3 plus health stickers worth 1 and 2 shows 6.
                AddStickerToCurrentGirl(data, isSetup);

                int totalHealth = 0;
                for (int i = 0; i < ppgirlStickers.Count; i++) {
                    if (ppgirlStickers[i].type == StickerType.Health) {

                        totalHealth += ppgirlStickers[i].value;
                    }
                }

                statBar.heartCount.text = (girlStartingHearts + totalHealth).ToString();

                return true;
            }
            // At most two perks per girl outside setup, one for each of the two perk icon slots.
            case StickerType.Perk:
            {
                // only allow for 2 perks to be placed
                int count = 0;
                for (int i = 0; i < ppgirlStickers.Count; i++) {

                    if (ppgirlStickers[i].type == StickerType.Perk) { count += 1; }
                }
                if (count >= 2 && !isSetup) {

                    ShowMessageWithText("STICKER_MSG2");
                    return false;
                }

                AddStickerToCurrentGirl(data, isSetup);

                if (!statBar.skillzIcon1.gameObject.activeSelf) {

                    statBar.skillzIcon1.gameObject.SetActive(true);
                    // The icon name is derived by replacing every "perk" in the sticker's icon
                    // name with "perk_icon". StickerRemovedFromPhone derives the same name to find
                    // which slot to clear.
                    statBar.skillzIcon1.SetSprite(data.iconSprite.Replace("perk", "perk_icon"));
                }
                else if (!statBar.skillzIcon2.gameObject.activeSelf) {

                    statBar.skillzIcon2.gameObject.SetActive(true);
                    statBar.skillzIcon2.SetSprite(data.iconSprite.Replace("perk", "perk_icon"));
                }

                return true;
            }
            case StickerType.Pow:
            {
                // Pow stickers have no count limit. The pow fill is shown and the total is
                // recomputed from every pow sticker in the tally.
                AddStickerToCurrentGirl(data, isSetup);
                statBar.powFill.SetActive(true);
                int pow = 0;
                for (int i = 0; i < ppgirlStickers.Count; i++) {
                    if (ppgirlStickers[i].type == StickerType.Pow) {

                        pow += ppgirlStickers[i].value;
                    }
                }

                statBar.powCount.text = pow.ToString();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes first and then updates the stat bar, so every recomputed total leaves out the
    /// removed sticker.
    /// </summary>
    public void StickerRemovedFromPhone(StickerDataObj dataObj, StickerData data) {

        switch (data.type) {

            // Only one ability per mode can be placed outside setup, so removing it simply hides
            // that mode's button.
            case StickerType.Ability:
            {
                RemoveStickerFromCurrentGirl(dataObj);

                if (data.mode == StickerGameMode.Spice) {
                    statBar.spiceAbilityButton.SetActive(false);
                }
                if (data.mode == StickerGameMode.Sugar) {
                    statBar.sugarAbilityButton.SetActive(false);
                }
            }
            break;
            case StickerType.AbilityRecharge:
            {
                RemoveStickerFromCurrentGirl(dataObj);

                if (data.mode == StickerGameMode.Spice) {

                    // Recharge fills are turned off from the second slot back to the first, the
                    // reverse of the order they were filled.
                    if (statBar.spiceRechargeFill2.activeSelf) {
                        statBar.spiceRechargeFill2.SetActive(false);
                    }
                    else if (statBar.spiceRechargeFill1.activeSelf) {
                        statBar.spiceRechargeFill1.SetActive(false);
                    }
                }
                if (data.mode == StickerGameMode.Sugar) {

                    if (statBar.sugarRechargeFill2.activeSelf) {
                        statBar.sugarRechargeFill2.SetActive(false);
                    }
                    else if (statBar.sugarRechargeFill1.activeSelf) {
                        statBar.sugarRechargeFill1.SetActive(false);
                    }
                }
            }
            break;
            case StickerType.Health:
            {
                RemoveStickerFromCurrentGirl(dataObj);

                int totalHealth = 0;
                for (int i = 0; i < ppgirlStickers.Count; i++) {
                    if (ppgirlStickers[i].type == StickerType.Health) {

                        totalHealth += ppgirlStickers[i].value;
                    }
                }

                statBar.heartCount.text = (girlStartingHearts + totalHealth).ToString();
            }
            break;
            case StickerType.Perk:
            {
                RemoveStickerFromCurrentGirl(dataObj);

                // Both perk slots are checked against the derived icon name, so if both slots show
                // that icon, both are hidden.
                string iconName = data.iconSprite.Replace("perk", "perk_icon");

                if (statBar.skillzIcon1.CurrentSprite.name.Equals(iconName)) {

                    statBar.skillzIcon1.gameObject.SetActive(false);
                }
                if (statBar.skillzIcon2.CurrentSprite.name.Equals(iconName)) {

                    statBar.skillzIcon2.gameObject.SetActive(false);
                }
            }
            break;
            case StickerType.Pow:
            {
                RemoveStickerFromCurrentGirl(dataObj);

                int pow = 0;
                for (int i = 0; i < ppgirlStickers.Count; i++) {
                    if (ppgirlStickers[i].type == StickerType.Pow) {

                        pow += ppgirlStickers[i].value;
                    }
                }

                statBar.powCount.text = pow.ToString();

                // The pow fill is hidden once the remaining pow total is zero or less.
                if (pow <= 0) {
                    statBar.powFill.SetActive(false);
                }
            }
            break;
        }

        PPGirlHasSpaceOpenForSticker(data);
    }
}
