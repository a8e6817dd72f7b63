/*
 * Runs the sticker tutorial as a single coroutine on the partial Tutorial class. It waits for the
 * upgrade and sticker screen singletons, then shuts off every control except the one the current
 * step needs. It then leads the player through opening Blossom, reading the Laser Eyes sticker,
 * giving Blossom a sticker, switching to Buttercup, giving her the Thunderclap sticker, and
 * leaving through the back button to the next button. One ArrowPointer instance loaded from
 * Resources is reused for every step, reparented and reoriented each time, with per-orientation
 * transform data pushed into its TransformOrientationReactor. Steps advance by polling animator
 * state names, the sticker info text, the shared inputDirty flag, Player sticker data and the
 * sticker screen's current girl, while most wait loops re-pin the tutorial banner's local position
 * each frame for landscape versus portrait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public partial class Tutorial : MonoBehaviour {
  /// <summary>
  /// Every wait in this coroutine polls once per frame with WaitForEndOfFrame or sleeps with
  /// WaitForSeconds, so it never finishes in the frame it starts and relies on other components
  /// changing the state it polls.
  /// </summary>
  IEnumerator StartStickerTutorial( ) {
    // The string overload of StopCoroutine only stops coroutines on this MonoBehaviour that were
    // started by that same name string.
    StopCoroutine( "StartLevel3" );
    // hack to make sure everything is on
    yield return new WaitForEndOfFrame( );
    // Both screen singletons are dereferenced throughout without further null checks, so the
    // coroutine spins here frame by frame until both have been assigned.
    while( UpgradeScreenManager.instance == null ) {
      yield return new WaitForEndOfFrame( );
    }
    while( StickerScreenManager.instance == null ) {
      yield return new WaitForEndOfFrame( );
    }
    // The banner is moved under the sticker screen's lower-center anchor before it is shown, so
    // later localPosition values are measured from that anchor.
    GameUI.instance.tutorialBanner.transform.parent = StickerScreenManager.instance.anchorLowerCenter;
    yield return new WaitForEndOfFrame( );
    // All upgrade-screen tutorial buttons start hidden; only the third is brought back at the very
    // end.
    foreach( GameObject button in UpgradeScreenManager.instance.tutorialButtons ) {
      button.SetActive( false );
    }
    // All three girl button colliders are disabled and only the first girl's tap arrow is shown;
    // collider 0 is re-enabled after the half-second pause, so at that point it is the only one of
    // the three that can take a tap.
    UpgradeScreenManager.instance.ppGirlBtnColliders[0].enabled = false;
    UpgradeScreenManager.instance.ppGirlBtnColliders[1].enabled = false;
    UpgradeScreenManager.instance.ppGirlBtnColliders[2].enabled = false;
    UpgradeScreenManager.instance.ppGirlTapArrows[0].SetActive( true );
    UpgradeScreenManager.instance.ppGirlTapArrows[1].SetActive( false );
    UpgradeScreenManager.instance.ppGirlTapArrows[2].SetActive( false );
    // so cannot scroll back and forth through stickers
    StickerScreenManager.instance.stickerScroller.scrollableArea.enabled = false;
    GameUI.instance.tutorialBanner.SetActive( true );
    // This is to stop the banner flying in at the wrong distance beyond the back
    TransformOrientationReactor reactor = GameUI.instance.tutorialBanner.transform.GetChild( 0 ).GetComponent<TransformOrientationReactor>();
    // Banner child scale per orientation: 0.82 in both landscape orientations and 0.51 in both
    // portrait ones, pushed into the reactor while the banner is inactive.
    TransformData transformData = new TransformData();
    transformData.localScale = new Vector3( 0.82f, 0.82f, 1.0f );
    GameUI.instance.tutorialBanner.SetActive( false );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeLeft );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeRight );
    // A new TransformData is built rather than editing the one just passed, so whatever the
    // reactor holds for landscape cannot be changed through this variable.
    transformData = new TransformData();
    transformData.localScale = new Vector3( 0.51f, 0.51f, 1.0f );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.Portrait );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.PortraitUpsideDown );
    // hack end
    yield return new WaitForSeconds( .5f );
    UpgradeScreenManager.instance.ppGirlBtnColliders[0].enabled = true;
    GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_GIVE_BLOSSOM", false, new Vector3( 0.0f, 0.0f, -1000.0f ) );
    yield return new WaitForSeconds( .5f );
    // A single pointer instance is created here and reused for every later step; it is only shown,
    // hidden and moved from now on, never destroyed in this method.
    GameObject profPointer = Instantiate( Resources.Load( "Prefabs/GUI/ArrowPointer" ) ) as GameObject;
    // The pointer is set up with no target and no text, and its transLink is then disabled so the
    // position set below is not replaced by that link.
    profPointer.GetComponent<ArrowPointer>( ).PointToPositionWithText( Vector3.zero, string.Empty, false, true, true );
    profPointer.GetComponent<ArrowPointer>( ).transLink.enabled = false;
    // Clearing the parent and setting localScale to one gives a world scale of one; because
    // assigning Transform.parent keeps the world transform, the pointer keeps that size under the
    // new parent whatever that parent's scale is. The same three-step pattern recurs for each new
    // target.
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    profPointer.transform.parent = UpgradeScreenManager.instance.ppGirlBtnColliders[0].transform;
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    // Offsets are in the collider's local space: 38 units below it and 300 units toward the camera
    // along negative z.
    profPointer.transform.localPosition = new Vector3( 0.0f, -38.0f, -300.0f );
    profPointer.GetComponent<ArrowPointer>( ).sprite.gameObject.SetActive( false );
    // Layer is set on the whole hierarchy so every child renders with the UI layer.
    profPointer.gameObject.SetLayerRecursively( LayerMask.NameToLayer( "UI" ) );
    // Face left / towards the right
    reactor = profPointer.GetComponent<ArrowPointer>().transReactor;
    // Rotating 90 degrees around z in both landscape orientations turns the hand sideways;
    // portrait entries are left as they were.
    transformData = new TransformData();
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 90.0f );
    transformData.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeLeft );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeRight );
    // The animator's own rotation is zeroed so only the reactor and the pointer root decide which
    // way the hand faces before the intro clip plays.
    profPointer.GetComponent<ArrowPointer>().animator.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.parent.gameObject.SetActive( true );
    profPointer.GetComponent<ArrowPointer>().animator.Play( "gui_professorhand_point_intro" );
    // Advances only once the upgrade screen's animator reports the Blossom selection state, which
    // follows the tap on the one enabled girl collider.
    while( !UpgradeScreenManager.instance.animator.IsName( "tapToUpgrade_select_blossum" ) ) {
      yield return new WaitForEndOfFrame();
    }
    profPointer.SetActive( false );
    GameUI.instance.HideTutorialBanner( );
    // Back and next-girl buttons are hidden so the player cannot leave or switch girls until the
    // lesson re-enables them.
    StickerScreenManager.instance.backButton.SetActive( false );
    StickerScreenManager.instance.nextGirlButton.SetActive( false );
    yield return new WaitForSeconds( 1.0f );
    Sticker laserEyesSticker = null;
    Sticker thunderClapSticker = null;
    // Every sticker is made untouchable and locked, then the Laser Eyes and Thunderclap stickers
    // are picked out by ability type. If several share a type, the last one in the list is kept;
    // if either is absent, its variable stays null and the first later use of it throws.
    for( int i = 0; i < StickerScroller.instance.stickerObjects.Count; ++i ) {
      Sticker sticker = StickerScroller.instance.stickerObjects[i].GetComponent<Sticker>();
      sticker.collider.enabled = false;
      sticker.movingLocked = true;
      sticker.allowScrollerMove = false;
      if( sticker.data.abilityType == SpecialAbilityType.LaserEyes ) {
        laserEyesSticker = StickerScroller.instance.stickerObjects[i].GetComponent<Sticker>();
      }
      else if( sticker.data.abilityType == SpecialAbilityType.Thunderclap ) {
        thunderClapSticker = StickerScroller.instance.stickerObjects[i].GetComponent<Sticker>();
      }
    }
    // Shown at y 180 regardless of orientation; the orientation-specific loops further down
    // reposition the banner each frame.
    GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_APPEAR", false, new Vector3( 0.0f, 180.0f, -800.0f ) );
    yield return new WaitForSeconds( 1.0f );
    // Only the Laser Eyes sticker's collider is turned back on, making it the single tappable
    // sticker.
    laserEyesSticker.collider.enabled = true;
    profPointer.SetActive( true );
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    // Pointer now hangs off the sticker itself, 300 units toward the camera, so it follows the
    // sticker's position.
    profPointer.transform.parent = laserEyesSticker.gameObject.transform;
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    profPointer.transform.localPosition = new Vector3( 0.0f, 0.0f, -300.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    // Face away from you
    reactor = profPointer.GetComponent<ArrowPointer>().transReactor;
    // Landscape entries for the pointer become a 180 degree turn at 0.85 scale; portrait entries
    // keep whatever was set before.
    transformData = new TransformData();
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 180.0f );
    transformData.localScale = new Vector3( .85f, .85f, 1.0f );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeLeft );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeRight );
    profPointer.GetComponent<ArrowPointer>().animator.Play( "gui_professorhand_point_intro" );
    // Yields to WaitForBannerInputAfterDelay and resumes only when that coroutine finishes.
    yield return StartCoroutine( WaitForBannerInputAfterDelay() );
    // StickerInfo's name label is treated as the sign that a sticker was opened: the loop runs
    // while the text is empty and exits on the first frame it holds any text.
    while( StickerInfo.instance.stickerName.text.Equals( string.Empty ) ) {
      yield return new WaitForEndOfFrame();
    }
    PlayCompleteTaskSound();
    profPointer.SetActive( false );
    // Face towards you
    reactor = profPointer.GetComponent<ArrowPointer>().transReactor;
    // Landscape entries are overwritten again, now 180 degrees at full scale, replacing the 0.85
    // scale set for the sticker step.
    transformData = new TransformData();
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 180.0f );
    transformData.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeLeft );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeRight );
    // This head with banner up high and at an angle
    transformData = new TransformData();
    // Portrait entries: no rotation, 0.9 scale, and a fixed 45-unit upward offset with
    // positionIsRelative false.
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 0.0f );
    transformData.localScale = new Vector3( 0.9f, 0.9f, 1.0f );
    transformData.localPositionOffset = new Vector3( 0.0f, 45.0f, 0.0f );
    transformData.positionIsRelative = false;
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.Portrait );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.PortraitUpsideDown );
    // HACK fix for poss race condition
    yield return new WaitForSeconds( 0.1f );
    // The banner text is swapped in place through Language.Get from the TUTORIALS table instead of
    // calling ShowTutorialBannerWithText again.
    GameUI.instance.tutorialBannerText.text = Language.Get( "NEW_STICKER_UPGRADE_READ", "TUTORIALS" );
    profPointer.SetActive( true );
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    profPointer.transform.parent = StickerInfo.instance.gameObject.transform;
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    profPointer.transform.localPosition = new Vector3( 0.0f, 0.0f, -100.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    // Arm swings in hopefully at correct time
    profPointer.GetComponent<ArrowPointer>().animator.Play( "gui_professorhand_point_intro" );
    yield return new WaitForEndOfFrame();
    // timeStart uses unscaled time so the cap holds even if Time.timeScale is zero, and it is
    // taken only once here; every later loop with the same 3-second test measures from this
    // moment, not from its own start.
    float timeStart = Time.unscaledTime;
    // Waits until the banner reports its looping state or 3 seconds pass, re-pinning it each frame
    // at y 60 in landscape or y 180 in portrait. Orientations that are neither, such as face up,
    // match no branch and leave the position untouched.
    while( GameUI.instance.TutorialBannerPlayingLoop() == false && Time.unscaledTime - timeStart < 3.0f ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 60.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 180.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // Cleared right before waiting so a tap made earlier cannot satisfy the wait; the loop ends
    // once something else sets inputDirty to true.
    inputDirty = false;
    while( !inputDirty ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 60.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 180.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // Cleared again so this tap is not carried into the next wait on the flag.
    inputDirty = false;
    profPointer.SetActive( false );
    // change tutorial first message and position
    laserEyesSticker.collider.enabled = true;
    laserEyesSticker.movingLocked = false;
    thunderClapSticker.collider.enabled = false;
    thunderClapSticker.movingLocked = true;
    // Same text key for both orientation groups, only the height differs: 185 in landscape and 260
    // in portrait. If the orientation is in neither group, no banner is shown for this step.
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_DRAG_BLOSSOM_PHONE", false, new Vector3( 0.0f, 185.0f, -800.0f ) );
    }
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_DRAG_BLOSSOM_PHONE", false, new Vector3( 0.0f, 260.0f, -800.0f ) );
    }
    yield return new WaitForSeconds( 1.2f );
    // The pointer is detached and placed at the sticker's world position rather than parented to
    // it, so it does not follow the sticker when the sticker is dragged.
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    profPointer.transform.position = laserEyesSticker.gameObject.transform.position;
    // The animator is switched off while StartProfHandMovement drives the hand's transform with
    // the trail enabled; it is switched back on once that movement is stopped.
    profPointer.gameObject.GetComponent<ArrowPointer>().animator.enabled = false;
    profPointer.GetComponent<ArrowPointer>().animator.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    // add pinky trail on hand
    profPointer.GetComponent<ArrowPointer>().trail.enabled = true;
    profPointer.SetActive( true );
    // The handle is kept so this looping movement can be stopped later; the final argument 0 picks
    // the first movement path.
    Coroutine profHandLoopRoutine = StartCoroutine( StartProfHandMovement( profPointer.gameObject.GetComponent<ArrowPointer>().animator.transform, profPointer.GetComponent<ArrowPointer>().trail, 0 ) );// force move to 0
    // Same banner-settle wait as before but with the drag-step heights, 185 landscape and 260
    // portrait, still timed from the original timeStart.
    while( GameUI.instance.TutorialBannerPlayingLoop() == false && Time.unscaledTime - timeStart < 3.0f ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 185.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // The following wait ends when Blossom owns at least one sticker or her spice ability equals
    // LaserEyes: a count of 1 ends it, and so does LaserEyes with a count of 0.
    inputDirty = false;
    // wait for them to press on it
    while( Player.instance.GetStickersForPPGirl( CharacterName.Blossom ).Count == 0 
      && Player.instance.GetSpiceAbilityForPPGirl( CharacterName.Blossom ) != SpecialAbilityType.LaserEyes ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 185.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // DOKill(false) removes running DOTween tweens on the hand without snapping them to their end
    // values, and stopping the coroutine keeps it from starting new ones.
    PlayCompleteTaskSound();
    profPointer.GetComponent<ArrowPointer>().animator.transform.DOKill( false );
    if( profHandLoopRoutine != null ) {
      StopCoroutine( profHandLoopRoutine );
    }
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame(); // cant turn it on and off immediately
    // Both tracked stickers are locked again and made untouchable before the next instruction.
    laserEyesSticker.collider.enabled = false;
    thunderClapSticker.collider.enabled = false;
    laserEyesSticker.movingLocked = true;
    thunderClapSticker.movingLocked = true;
    profPointer.SetActive( true );
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    // Now anchored to the sticker screen's upper-center anchor, 130 units below it.
    profPointer.transform.parent = StickerScreenManager.instance.anchorUpperCenter;
    profPointer.transform.localPosition = new Vector3( 0.0f, -130.0f, 0.0f );
    // reset reactor data to original back to normal X coord
    reactor = profPointer.GetComponent<ArrowPointer>().transReactor;
    // Landscape pointer data returns to no rotation at full scale.
    transformData = new TransformData();
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 0.0f );
    transformData.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeLeft );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeRight );
    // Portrait pointer data returns to no rotation at 0.9 scale with a zero non-relative offset,
    // replacing the 45-unit lift used earlier.
    transformData = new TransformData();
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 0.0f );
    transformData.localScale = new Vector3( 0.9f, 0.9f, 1.0f );
    transformData.localPositionOffset = new Vector3( 0.0f, 0.0f, 0.0f );
    transformData.positionIsRelative = false;
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.Portrait );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.PortraitUpsideDown );
    // Animator back on and trail off, since the scripted drag motion has ended.
    profPointer.GetComponent<ArrowPointer>().animator.enabled = true;
    profPointer.GetComponent<ArrowPointer>().trail.enabled = false;
    // The hand's parent is turned 90 degrees around z and the hand itself pushed 600 units toward
    // the camera; later steps reset the hand's local position but not this parent rotation.
    profPointer.GetComponent<ArrowPointer>().animator.transform.parent.localEulerAngles = new Vector3( 0.0f, .0f, 90.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.parent.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.localPosition = new Vector3( 0.0f, 0.0f, -600.0f );
    // Hidden while the next banner appears and shown again after a one-second delay.
    profPointer.SetActive( false );
    // Heights for this step are 130 in landscape and 260 in portrait.
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_EQUIP_SUM_HERE", true, new Vector3( 0.0f, 130.0f, -800.0f ) );
    }
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_EQUIP_SUM_HERE", true, new Vector3( 0.0f, 260.0f, -800.0f ) );
    }
    yield return new WaitForSeconds( 1.0f );
    profPointer.SetActive( true );
    profPointer.GetComponent<ArrowPointer>().animator.Play( "gui_professorhand_point_intro" );
    // Settle wait then tap wait, both pinning the banner at this step's heights; inputDirty is
    // cleared between them so only a tap after the settle counts.
    while( GameUI.instance.TutorialBannerPlayingLoop() == false && Time.unscaledTime - timeStart < 3.0f ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 130.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    inputDirty = false;
    while( !inputDirty ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 130.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // No inputDirty reset here; it is cleared just before the next wait that relies on it.
    profPointer.SetActive( false );
    // OTHER TIP CHANGE GIRLS
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    // Setting a 180 degree y rotation while unparented sets the world rotation, and the reparent
    // keeps it, so the hand is mirrored before being placed near the upper-right anchor.
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 180.0f, 0.0f );
    profPointer.transform.parent = StickerScreenManager.instance.anchorUpperRight;
    // This starting offset lasts only until the loops below take over and move the pointer to y
    // -115 in landscape or y -160 in portrait.
    profPointer.transform.localPosition = new Vector3( -34.0f, -36.0f, 0.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_CUSTOMIZE_CHANGE_GIRL", false, new Vector3( 0.0f, 130.0f, -800.0f ) );
      // In landscape the banner is also placed directly at this step's position after being shown;
      // the portrait branch only passes the position to the show call.
      GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 130.0f, -800.0f );
    }
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_CUSTOMIZE_CHANGE_GIRL", false, new Vector3( 0.0f, 260.0f, -800.0f ) );
    }
    yield return new WaitForSeconds( 1.0f );
    profPointer.SetActive( true );
    profPointer.GetComponent<ArrowPointer>().animator.Play( "gui_professorhand_point_intro" );
    // The next-girl button becomes usable only now, after the pointer is shown.
    StickerScreenManager.instance.nextGirlButton.SetActive( true );
    // Each frame this pins both the banner and the pointer for the current orientation, since the
    // pointer's offset here is set per orientation rather than through the reactor.
    while( GameUI.instance.TutorialBannerPlayingLoop() == false && Time.unscaledTime - timeStart < 3.0f ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 130.0f, -800.0f );
        profPointer.transform.localPosition = new Vector3( -34.0f, -115.0f, 0.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
        profPointer.transform.localPosition = new Vector3( -34.0f, -160.0f, 0.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    inputDirty = false;
    // Advances only once the sticker screen's current girl is Buttercup; any other girl keeps the
    // loop running.
    while( StickerScreenManager.instance.currentPPGirl != StickerPPGirlRestriction.Buttercup ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 130.0f, -800.0f );
        profPointer.transform.localPosition = new Vector3( -34.0f, -115.0f, 0.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
        profPointer.transform.localPosition = new Vector3( -34.0f, -160.0f, 0.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // Girl switching is closed again as soon as Buttercup is reached.
    StickerScreenManager.instance.nextGirlButton.SetActive( false );
    profPointer.SetActive( false );
    // Every sticker on Buttercup's page is locked first, then only Thunderclap is reopened below.
    for( int i = 0; i < StickerScroller.instance.stickerObjects.Count; ++i ) {
      Sticker sticker = StickerScroller.instance.stickerObjects[i].GetComponent<Sticker>();
      sticker.collider.enabled = false;
      sticker.movingLocked = true;// pointless just coensistency b/ c turned off - will turn on after banner
    }
    // GetComponent on a Sticker returns the same Sticker component, so these lines act on the same
    // objects as the variables themselves.
    laserEyesSticker.GetComponent<Sticker>().collider.enabled = false;
    thunderClapSticker.GetComponent<Sticker>().collider.enabled = true;
    laserEyesSticker.GetComponent<Sticker>().movingLocked = true;
    thunderClapSticker.GetComponent<Sticker>().movingLocked = false;
    yield return new WaitForSeconds( 1.0f );
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_GIVE_BUTTERCUP1", false, new Vector3( 0.0f, 185.0f, -800.0f ) );
    }
    if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
      GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_GIVE_BUTTERCUP1", false, new Vector3( 0.0f, 260.0f, -800.0f ) );
    }
    yield return new WaitForSeconds( 1.0f );
    // This head with banner up high and at an angle
    transformData = new TransformData();
    // Only the portrait entries change here (180 degrees, 0.9 scale); the reactor still belongs to
    // the pointer and its landscape entries keep the plain values set after the Blossom step.
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 180.0f );
    transformData.localScale = new Vector3( .9f, .9f, 1.0f );
    transformData.localPositionOffset = new Vector3( 0.0f, 0.0f, 0.0f );
    transformData.positionIsRelative = false;
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.Portrait );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.PortraitUpsideDown );
    // hand point to buttercup sticker
    profPointer.SetActive( true );
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    // As with Laser Eyes, the hand is unparented and placed at the Thunderclap sticker's world
    // position.
    profPointer.transform.position = thunderClapSticker.gameObject.transform.position;
    profPointer.gameObject.GetComponent<ArrowPointer>().animator.enabled = false;
    profPointer.GetComponent<ArrowPointer>().animator.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 0.0f );
    // add pinky trail on hand
    profPointer.GetComponent<ArrowPointer>().trail.enabled = true;
    // Argument 1 selects the second movement path; the handle variable is reused for the new
    // routine.
    profHandLoopRoutine = StartCoroutine( StartProfHandMovement( profPointer.gameObject.GetComponent<ArrowPointer>().animator.transform, profPointer.GetComponent<ArrowPointer>().trail, 1 ) );
    while( GameUI.instance.TutorialBannerPlayingLoop() == false && Time.unscaledTime - timeStart < 3.0f ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 185.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // The next wait ends only when Buttercup owns at least one sticker; unlike the Blossom check,
    // no ability test is involved.
    inputDirty = false;
    // wait for them to press on it
    while( Player.instance.GetStickersForPPGirl( CharacterName.Buttercup ).Count == 0 ) {
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 185.0f, -800.0f );
      }
      if( ScreenOrientationManager.instance.curOrientation == DeviceOrientation.Portrait || ScreenOrientationManager.instance.curOrientation == DeviceOrientation.PortraitUpsideDown ) {
        GameUI.instance.tutorialBanner.transform.localPosition = new Vector3( 0.0f, 260.0f, -800.0f );
      }
      yield return new WaitForEndOfFrame();
    }
    // Same teardown as the Blossom step: kill the hand's tweens, stop the movement routine, and
    // lock both stickers.
    PlayCompleteTaskSound();
    profPointer.GetComponent<ArrowPointer>().animator.transform.DOKill( false );
    if( profHandLoopRoutine != null ) {
      StopCoroutine( profHandLoopRoutine );
    }
    laserEyesSticker.collider.enabled = false;
    thunderClapSticker.collider.enabled = false;
    laserEyesSticker.movingLocked = true;
    thunderClapSticker.movingLocked = true;
    profPointer.SetActive( false );
    // This reminder banner stays until WaitForBannerInputAfterDelay finishes; the next banner then
    // replaces it immediately.
    GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_REMEMBER_REMOVESWAP", true, new Vector3( 0.0f, 170.0f, -800.0f ) );
    yield return StartCoroutine( WaitForBannerInputAfterDelay() );
    GameUI.instance.ShowTutorialBannerWithText( "NEW_STICKER_BACKTOIT", false, new Vector3( 0.0f, 130.0f, -800.0f ) );
    profPointer.SetActive( false );
    // Pointer goes to the upper-left anchor, turned 90 degrees around z while unparented so that
    // world rotation carries over.
    profPointer.transform.parent = null;
    profPointer.transform.localScale = Vector3.one;
    profPointer.transform.localEulerAngles = new Vector3( 0.0f, 0.0f, 90.0f );
    profPointer.transform.parent = StickerScreenManager.instance.anchorUpperLeft;
    profPointer.transform.localPosition = new Vector3( 43.0f, -112.0f, -200.0f );
    profPointer.GetComponent<ArrowPointer>().animator.enabled = true;
    profPointer.GetComponent<ArrowPointer>().animator.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
    profPointer.GetComponent<ArrowPointer>().animator.transform.localEulerAngles = Vector3.zero;// want hand to point to back button which isnt at angle
    // The same 270 degree data is written for all four orientations, so the pointer faces one way
    // no matter how the device is held.
    transformData = new TransformData();
    transformData.localRotation = new Vector3( 0.0f, 0.0f, 270.0f );
    transformData.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
    transformData.localPositionOffset = new Vector3( 0.0f, 0.0f, 0.0f );
    transformData.positionIsRelative = false;
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeLeft );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.LandscapeRight );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.Portrait );
    reactor.UpdateTransformDataForOrientation( transformData, DeviceOrientation.PortraitUpsideDown );
    yield return new WaitForSeconds( 1.0f );
    profPointer.SetActive( true );
    // The back button is shown only after the pointer is in place.
    StickerScreenManager.instance.backButton.SetActive( true );
    profPointer.GetComponent<ArrowPointer>().animator.Play( "gui_professorhand_point_intro" );
    // Waits for the upgrade screen's animator to reach Buttercup's sticker-screen outro state.
    while( !UpgradeScreenManager.instance.animator.IsName( "stickerScreen_buttercup_outro" ) ) {
      yield return new WaitForEndOfFrame();
    }
    // All three girl colliders and tap arrows are turned off, so no girl can be opened from here
    // on.
    UpgradeScreenManager.instance.ppGirlBtnColliders[0].enabled = false;
    UpgradeScreenManager.instance.ppGirlBtnColliders[1].enabled = false;
    UpgradeScreenManager.instance.ppGirlBtnColliders[2].enabled = false;
    UpgradeScreenManager.instance.ppGirlTapArrows[0].SetActive( false );
    UpgradeScreenManager.instance.ppGirlTapArrows[1].SetActive( false );
    UpgradeScreenManager.instance.ppGirlTapArrows[2].SetActive( false );
    profPointer.SetActive( false );
    GameUI.instance.HideTutorialBanner( );
    // Waits for the upgrade screen's animator to reach the tap-to-upgrade intro state before the
    // final controls are set.
    while( !UpgradeScreenManager.instance.animator.IsName( "tapToUpgrade_intro" ) ) {
      yield return new WaitForEndOfFrame( );
    }
    // The tap-to-upgrade label and the first two tutorial buttons are hidden, leaving the third as
    // the only tutorial button shown.
    UpgradeScreenManager.instance.tapToUpgradeTMP.gameObject.SetActive( false );
    UpgradeScreenManager.instance.tutorialButtons[0].SetActive( false );
    UpgradeScreenManager.instance.tutorialButtons[1].SetActive( false );
    GameObject nextButton = UpgradeScreenManager.instance.tutorialButtons[2];
    nextButton.SetActive( true );
    // Parented without clearing the parent first, so the hand keeps its current world scale and
    // rotation; its local angles are then zeroed to match the button.
    profPointer.transform.parent = nextButton.transform;
    profPointer.transform.localPosition = new Vector3( -120.0f, 0.0f, -200.0f );
    profPointer.transform.localEulerAngles = Vector3.zero; // take from set parent (on/off rotations n scales)
    profPointer.SetActive( true );
    // The coroutine ends with the pointer still visible and animating over the next button;
    // nothing here hides it afterward.
    profPointer.GetComponent<ArrowPointer>().animator.Play( "gui_professorhand_point_intro" );
  }
}
