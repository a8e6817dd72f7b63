/*
 * Drives a tk2d camera rig by moving a holder transform and easing the tk2d zoom each LateUpdate.
 * In Action mode it centres on the selected girl or on the midpoint of the active action-camera
 * objects, lets a force-follow target override that, clamps the x offset per landscape
 * orientation, zooms out to fit the objects' spread along y, keeps the view inside
 * GameController's extents and then eases the holder toward the result. Other modes just ease zoom
 * toward the target and place the holder at the eased position plus offset. Camera shake is
 * layered on after positioning and stripped off again at the start of the next frame. Start needs
 * GameModeManager.instance and SpawnerManager.instance to be non-null, since it subscribes to
 * their events.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class GameCamera : MonoBehaviour
{
    /// <summary>
    /// Rate multiplier for both the _position lerp and the holder lerp; t is Time.deltaTime times
    /// this, so at 4 and 60 fps each frame closes about 6.7% of the remaining gap, and Lerp clamps
    /// t at 1 on long frames.
    /// </summary>
    public float positionFactor = 4;
    /// <summary>
    /// Rate multiplier for easing the tk2d ZoomFactor toward the target zoom, used the same way as
    /// positionFactor.
    /// </summary>
    public float zoomFactorFactor = 4;

    /// <summary>
    /// Upper bound for the separation-based zoom in Action mode, and the zoom used when the targets
    /// are close together.
    /// </summary>
    public float actionModeDefaultZoom = 1f;

    /// <summary>
    /// Transform that is actually moved; Awake falls back to the root of this object when none is
    /// assigned.
    /// </summary>
    public Transform holder;

    [Tooltip ("Other gameobjects besides the PPG's that the camera will try to fit in view")]
    public List<GameObject> actionCameraObjs = new List<GameObject>();
    /// <summary>
    /// Gets the same ZoomFactor as the main tk2d camera whenever that one is changed.
    /// </summary>
    public tk2dCamera alwaysBelowCamera;

    private GameObject[] PPGirlsObjs;
    private CameraShake cameraShake;

    /// <summary>
    /// Holder position with no shake applied, restored at the start of each LateUpdate while
    /// shaking so shake offsets never feed into the next frame's lerp.
    /// </summary>
    private Vector3 holderPositionBeforeShake = Vector3.zero;
    private Transform forceFollowTrans; // object for the camera to always follow
    private Vector3 forceFollowOffset = Vector3.zero; // position offset for object camera will follow
    private bool girlsArrived;
    /// <summary>
    /// Spread along y, in world units, that must be exceeded before separation zoom starts;
    /// distanceApartPadding is added to the spread as a margin when computing the needed view.
    /// </summary>
    private float minDistanceApartToZoom = 100;
    private float distanceApartPadding = 200;

    [HideInInspector]
    public bool allowAutoZooming = true;
    [HideInInspector]
    public bool ignoreSeparationZoom;
    [HideInInspector]
    public bool ignoreCameraBoundsChecking;
    [HideInInspector]
    public bool ignorePositionOffsetUpdate;
    [HideInInspector]
    public bool ignoreCameraPositionUpdate;
    /// <summary>
    /// Position factor restored by FinishForceFollow.
    /// </summary>
    private float previousPositionFactor = 6f;
    private Vector3 _position;
    private Vector3 _targetPosition;
    private Vector3 _positionOffset = Vector3.zero;
    private Vector3 _shakeOffset = Vector3.zero;
    /// <summary>
    /// Zoom that LateUpdate eases toward; in Action mode it is clamped to GameController's min and
    /// max zoom every frame.
    /// </summary>
    private float _targetZoomFactor = 1;
    private Transform _cachedTransform;
    [HideInInspector, SerializeField] private tk2dCamera _cameraTk2d;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points at this component, so the most
    /// recently awakened camera is the one returned.
    /// </summary>
    private static GameCamera _instance;

    public Camera cameraUnity { get; set; }


    private void Awake()
    {
        _instance = this;

        if (holder == null) {
            holder = transform.root;
        }

        if (_cameraTk2d == null) {
            _cameraTk2d = GetComponent<tk2dCamera>();
        }

        cameraShake = GetComponent<CameraShake>();
        // CameraShake is required because LateUpdate reads isShaking every frame.
        if (cameraShake == null)
            cameraShake = gameObject.AddComponent<CameraShake>();

        cameraUnity = _cameraTk2d.gameObject.GetComponent<Camera>();
        // Starting all three from the holder's position avoids an initial lerp or shake restore
        // toward the origin.
        _position = holderPositionBeforeShake = _targetPosition = holder.position;

        // Find all PPG objects in the scene and add them to our list of action camera objects
        PPGirlsObjs = GameObject.FindGameObjectsWithTag("Player");
        // Player-tagged objects are appended after any targets assigned in the Inspector;
        // duplicates are not filtered here, unlike in AddActionCameraTarget.
        actionCameraObjs.AddRange(PPGirlsObjs);
    }

    private void OnDestroy()
    {
        if (_instance != null && _instance == this)
            _instance = null;

        if (SpawnerManager.instance != null)
            SpawnerManager.instance.GirlArrived -= GirlArrived;
    }

    private void Start()
    {
        GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
        SpawnerManager.instance.GirlArrived += GirlArrived;
    }

    private void Reset()
    {
        // Unity calls Reset in the editor when the component is added or reset, filling the
        // serialized tk2d reference so Awake need not look it up.
        _cameraTk2d = GetComponent<tk2dCamera>();
    }

    private void GirlArrived()
    {
        // Gates both the auto-centring and the separation zoom in Action mode; nothing here sets
        // it back to false.
        girlsArrived = true;
    }

    // Update our camera position and zoom things if possible
    private void LateUpdate()
    {
        // Undo last frame's shake before any position maths.
        if (cameraShake.isShaking) {
            holder.position = holderPositionBeforeShake;
        }

        // Unity's Vector3 inequality is approximate, so the lerp stops once _position is within a
        // tiny distance of the target.
        if (_position != _targetPosition) {
            _position = Vector3.Lerp(_position, _targetPosition, Time.deltaTime*positionFactor);
        }

        if (GameModeManager.instance.gameMode == GameMode.Action)
        {
            // This is the position of our cameras focus point in world space, which we use to find our left and right extremes from
            Vector3 cameraWorldPos = _cameraTk2d.transform.position;
            // Only needed because camera currently doesn't face forward
            Vector3 forwardVector = holder.transform.forward;
            // The tk2d camera sits behind the holder on local z, so negating that gives the
            // distance to the plane the targets live on.
            float distanceToGridPlane = -_cameraTk2d.transform.localPosition.z;
            float cameraPositionX = 0f;

            bool nonSelectGameMode = GameSettings.instance.nonSelectionGameMode;

            // Auto-centring runs only once a girl has arrived, outside non-selection and
            // swipe-testing modes and while offset updates are allowed; otherwise cameraPositionX
            // stays 0.
            if (!nonSelectGameMode && !GameSettings.instance.swipeTestingMode && !ignorePositionOffsetUpdate && girlsArrived) {
                if (PPGirlSelector.CurrentlySelectedGirl != null && GameSettings.instance.onlyBlossomMode) {
                    _positionOffset.y = PPGirlSelector.CurrentlySelectedGirl.transform.position.y;
                    cameraPositionX = PPGirlSelector.CurrentlySelectedGirl.transform.position.x;
                }
                // Don't know which girl is selected, so calc new position based off of them
                else {
                    // Midpoints of the lowest and highest y and of the lowest and highest x among
                    // active targets; with targets at y -50 and 150 the offset y becomes 50.
                    _positionOffset.y = (FurthestRightPosition().y + FurthestLeftPosition().y) / 2;
                    cameraPositionX = (FurthestTopPosition().x + FurthestBottomPosition().x) / 2;
                }
            }

            // our force follow is separate to our actionCameraObjects that get tracked.
            // its use for forcing the camera to follow a specific target for animation purposes etc.
            if (forceFollowTrans != null) {
                // Force follow overrides the y just chosen; its x goes into _positionOffset.x, not
                // into cameraPositionX.
                _positionOffset.y = forceFollowTrans.position.y + forceFollowOffset.y;
                _positionOffset.x = forceFollowTrans.position.x + forceFollowOffset.x;
            }

            Vector3 finalCamPos = new Vector3(cameraPositionX, _positionOffset.y, 0);
            if (!ignorePositionOffsetUpdate) {
                // In either landscape orientation the x offset is replaced by the clamped
                // cameraPositionX; other orientations leave _positionOffset.x as it is.
                if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeLeft)
                {
                    _positionOffset.x = Mathf.Clamp(finalCamPos.x, GameController.instance.cameraExtentsVerticalMinMax.x, GameController.instance.cameraExtentsVerticalMinMax.y);
                } else if (ScreenOrientationManager.instance.curOrientation == DeviceOrientation.LandscapeRight)
                {
                    // Mirrored range: extents (-300, 500) give a clamp to [-500, 300].
                    _positionOffset.x = Mathf.Clamp(finalCamPos.x, -GameController.instance.cameraExtentsVerticalMinMax.y, -GameController.instance.cameraExtentsVerticalMinMax.x);
                }
            }

            if (!ignoreSeparationZoom) {
                // The spread along y is treated as a view width: dividing by aspect below turns it
                // into the height needed for a vertical fov.
                if (Mathf.Abs(FurthestLeftPosition().y - FurthestRightPosition().y) > minDistanceApartToZoom && girlsArrived) {
                    float screenHeight = Mathf.Abs(FurthestLeftPosition().y - FurthestRightPosition().y) + distanceApartPadding;

                    // round off screenHeight so that we get less stutters
                    screenHeight = Mathf.Round (screenHeight * 4) / 4;

                    float fov = 2.0f * Mathf.Atan (screenHeight * 0.5f / cameraUnity.aspect / distanceToGridPlane)
                        * Mathf.Rad2Deg;
                    // Base fov over needed fov gives the zoom, and Min with actionModeDefaultZoom
                    // means it only ever zooms out from the default. Example: spread 300 plus
                    // padding gives 500; with aspect 1.5 and distance 200, atan(500*0.5/1.5/200)
                    // is about 39.8 degrees, so fov is about 79.6 and a base fov of 60 gives zoom
                    // about 0.75.
                    _targetZoomFactor = Mathf.Min(actionModeDefaultZoom, _cameraTk2d.CameraSettings.fieldOfView / fov);
                } else {
                    _targetZoomFactor = actionModeDefaultZoom;
                }
            }

            // Clamp between min/max zoom
            _targetZoomFactor = Mathf.Max(GameController.instance.minZoom, Mathf.Min(GameController.instance.maxZoom, _targetZoomFactor));

            // The clamp above also applies to targets set from outside or kept while
            // ignoreSeparationZoom is set; with allowAutoZooming false the target still updates
            // but the zoom stays put.
            if (_cameraTk2d.ZoomFactor != _targetZoomFactor && allowAutoZooming) {
                _cameraTk2d.ZoomFactor = Mathf.Lerp (_cameraTk2d.ZoomFactor, _targetZoomFactor, Time.deltaTime*zoomFactorFactor);
                alwaysBelowCamera.ZoomFactor = _cameraTk2d.ZoomFactor;
            }

            // bounds checking, to keep camera within width of the game grid
            float cameraExtentY = 2.0f * distanceToGridPlane * Mathf.Tan (_cameraTk2d.CameraSettings.fieldOfView * (1/_cameraTk2d.ZoomFactor) * 0.5f * Mathf.Deg2Rad);
            // cameraExtentY is the visible height at the grid plane for the effective fov (base
            // fov divided by zoom); multiplying by aspect gives the visible width, which the
            // bounds below lay along world y.
            float cameraExtentX = cameraExtentY * cameraUnity.aspect;

            // check the forceFollowPosition to make sure near the edges we dont see extra green. but far away to allow parallax edges
            Vector3 zeroedOutForceFollowPos = _position + _positionOffset;
            // Only _position's y and z survive here; x comes purely from the offset clamped above.
            zeroedOutForceFollowPos.x = _positionOffset.x;

            cameraWorldPos.y = zeroedOutForceFollowPos.y;
            cameraWorldPos.x = zeroedOutForceFollowPos.x;

            if (!ignoreCameraBoundsChecking) {
                // Size is (0, width, height), so size.y is the view width used for the left and
                // right edge tests against cameraExtentsMinMax.
                Bounds cameraBounds = new Bounds(cameraWorldPos + forwardVector * distanceToGridPlane, new Vector3(0, cameraExtentX, cameraExtentY));

                bool tooFarLeft = false;
                bool tooFarRight = false;

                if ((cameraBounds.center.y - cameraBounds.size.y/2f) < GameController.instance.cameraExtentsMinMax.x) {
                    tooFarLeft = true;
                }

                if ((cameraBounds.center.y + cameraBounds.size.y/2f) > GameController.instance.cameraExtentsMinMax.y) {
                    tooFarRight = true;
                }

                // bring camera back into bounds if needed
                if (tooFarLeft && !tooFarRight) {
                    // Puts the left edge on the minimum extent: extents.x -400 and width 600 give
                    // y -100.
                    zeroedOutForceFollowPos.y = GameController.instance.cameraExtentsMinMax.x + cameraExtentX/2f;
                }

                // If both edges are out, meaning the view is wider than the allowed range, neither
                // branch moves the camera.
                if (tooFarRight && !tooFarLeft) {
                    zeroedOutForceFollowPos.y = GameController.instance.cameraExtentsMinMax.y - cameraExtentX/2f;
                }
            }

            if (!ignoreCameraPositionUpdate) {
                // Eases from the holder's current position, so bounds corrections still arrive
                // smoothly instead of jumping.
                zeroedOutForceFollowPos = Vector3.Lerp(holder.position, zeroedOutForceFollowPos, Time.deltaTime * positionFactor);
                holder.position = zeroedOutForceFollowPos;
            }
        }
        else //Non-Action Mode
        {
            // Outside Action mode the zoom eases toward the target even when allowAutoZooming is
            // false.
            if (_cameraTk2d.ZoomFactor != _targetZoomFactor) {
                _cameraTk2d.ZoomFactor = Mathf.Lerp (_cameraTk2d.ZoomFactor, _targetZoomFactor, Time.deltaTime*zoomFactorFactor);
                alwaysBelowCamera.ZoomFactor = _cameraTk2d.ZoomFactor;
            }

            // No second lerp here: the holder takes the already-eased _position plus the offset
            // directly.
            holder.position = _position + _positionOffset;
        }

        if (cameraShake.isShaking) {
            // Saved before adding the offset so the next frame starts from the unshaken position.
            holderPositionBeforeShake = holder.position;
            cameraShake.UpdateShake();
            holder.position += shakeOffset;
        }
    }

    public void ForceFollow(Transform followTrans, float speed = 6, Vector3 followOffset = new Vector3()) {
        // Saves the current rate for FinishForceFollow; a second call before that saves the first
        // call's speed instead of the earlier rate.
        previousPositionFactor = this.positionFactor;
        forceFollowTrans = followTrans;
        forceFollowOffset = followOffset;
        positionFactor = speed;
    }

    public void FinishForceFollow() {
        forceFollowTrans = null;
        // A saved rate of 0 would freeze both lerps, so 6 is used in its place.
        positionFactor = previousPositionFactor == 0? 6 : previousPositionFactor;
    }

    public void ForceMoveToPosition(Vector3 position, float speed = 6) {
        // Writes the field directly, so z is kept, unlike the positionOffset setter;
        // positionFactor is not restored afterwards, and in Action mode LateUpdate may overwrite
        // the offset unless ignorePositionOffsetUpdate is set.
        _positionOffset = position;
        positionFactor = speed;
    }

    public void InitCameraShake() {
        // Call when a shake starts so the first restore in LateUpdate uses the current holder
        // position.
        holderPositionBeforeShake = holder.position;
    }

    // +++++ ACTION CAMERA STUFF +++++ (what the camera will attempt to fit on the screen when in game)
    public void AddActionCameraTarget(GameObject target) {
        // Keeps the list free of duplicates.
        if (!actionCameraObjs.Contains(target))
            actionCameraObjs.Add(target);
    }

    public void AddActionCameraTarget(params GameObject[] targets) {
        foreach (var target in targets) {
            AddActionCameraTarget(target);
        }
    }

    public void RemoveActionCameraTarget(GameObject target) {
        if (actionCameraObjs.Contains(target))
            actionCameraObjs.Remove(target);
    }

    public void RemoveActionCameraTarget(params GameObject[] targets) {
        foreach (var target in targets) {
            RemoveActionCameraTarget(target);
        }
    }

    /// <summary>
    /// Active target with the smallest y. Vector3.zero doubles as nothing picked yet, so a target
    /// exactly at the origin is replaced by the next active one, and with no active targets the
    /// result is zero.
    /// </summary>
    private Vector3 FurthestLeftPosition() {
        Vector3 positions = Vector3.zero;
        foreach (var obj in actionCameraObjs) {
            if (obj.activeSelf)
                if (obj.transform.position.y < positions.y || positions.Equals(Vector3.zero))
                    positions = obj.transform.position;
        }
        return positions;
    }

    /// <summary>
    /// Same rule as FurthestLeftPosition, but for the largest y.
    /// </summary>
    private Vector3 FurthestRightPosition() {
        Vector3 positions = Vector3.zero;
        foreach (var obj in actionCameraObjs) {
            if (obj.activeSelf)
                if (obj.transform.position.y > positions.y || positions.Equals(Vector3.zero))
                    positions = obj.transform.position;
        }
        return positions;
    }

    /// <summary>
    /// Smallest x among active targets, with the same zero-as-unset rule.
    /// </summary>
    private Vector3 FurthestTopPosition() {
        Vector3 positions = Vector3.zero;
        foreach (var obj in actionCameraObjs) {
            if (obj.activeSelf)
                if (obj.transform.position.x < positions.x || positions.Equals(Vector3.zero))
                    positions = obj.transform.position;
        }
        return positions;
    }

    /// <summary>
    /// Largest x among active targets, with the same zero-as-unset rule.
    /// </summary>
    private Vector3 FurthestBottomPosition() {
        Vector3 positions = Vector3.zero;
        foreach (var obj in actionCameraObjs) {
            if (obj.activeSelf)
                if (obj.transform.position.x > positions.x || positions.Equals(Vector3.zero))
                    positions = obj.transform.position;
        }
        return positions;
    }

    private void HandleGameModeChanged(GameMode gameMode)
    {
        // Reset camera position and zoom for puzzle modes
        if (gameMode == GameMode.Puzzle)
        {
            // LateUpdate then eases _position toward the origin and the zoom toward 1, while the
            // offset takes effect at once.
            _targetZoomFactor = 1;
            _targetPosition = Vector3.zero;
            _positionOffset = Vector3.zero;
        }
    }

    public Vector3 position{
        get{return _position;}
        // Sets the eased position directly, skipping the lerp toward targetPosition; z is not
        // zeroed here.
        set{ _position = value;}
    }

    public Vector3 positionOffset {
        get{ return _positionOffset; }
        set{
            _positionOffset = value;
            // z is forced to 0 so the offset never moves the rig in depth.
            _positionOffset.z = 0;
        }
    }
    public Vector3 shakeOffset {
        get{ return _shakeOffset; }
        set{ _shakeOffset = value; }
    }
    public Vector3 targetPosition{
        get{return _targetPosition;}
        set{
            _targetPosition = value;
            // Same z rule as positionOffset.
            _targetPosition.z = 0;
        }
    }
    public float targetZoomFactor{
        get{return _targetZoomFactor;}
        set{_targetZoomFactor = value;}
    }
    private Transform cachedTransform
    {
        get { 
            // Fetches transform on first access and reuses it afterwards.
            if (_cachedTransform == null)
                _cachedTransform = transform;
            return _cachedTransform; 
        }
    }
    public tk2dCamera cameraTk2d
    {
        get { return _cameraTk2d; }
    }
    public static GameCamera instance
    {
        get { return _instance; }
    }
}
