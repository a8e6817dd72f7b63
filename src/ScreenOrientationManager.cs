using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles setting the orientation in both the project and the screen, notifying
/// subscribers when it has changed and a timeout has passed.
/// </summary>
public class ScreenOrientationManager : MonoBehaviour
{
	/// <summary>
	/// Orientations that are ignored when checking for orientation changes
	/// </summary>
	public static System.Collections.Generic.List<DeviceOrientation> ignoreOrientations = new System.Collections.Generic.List<DeviceOrientation>() { DeviceOrientation.Unknown, DeviceOrientation.FaceUp, DeviceOrientation.FaceDown };
	
	#region EVENTS
	
	/// <summary>
	/// Fires on orientation change.
	/// </summary>
	public event Action<DeviceOrientation> OrientationChanged;

	/// <summary>
	/// Fires when orientation has changed when in a locked orientation.
	/// </summary>
	public event Action<DeviceOrientation, DeviceOrientation> LockedOrientationCheck;
	
	#endregion
	
	#region INSPECTOR
	
	public bool showOrientationLabel = false;
	public bool showAccelerometerLabel = false;

	public Color labelColor = Color.white;
	
	/// <summary>
	/// An accelerometer device threshold, lower it to be more sensitive
	/// </summary>
	public float distanceThreshold = 0.2f;
	/// <summary>
	/// Time in seconds before switching to another orientation is allowed
	/// </summary>
	[Tooltip("Time in seconds before switching to another orientation is allowed")]
	public float delay = 0.5f;
	
	/// <summary>
	/// Starting orientation
	/// </summary>
	public DeviceOrientation startingOrientation = DeviceOrientation.Portrait;
	#endregion
	
	#region PROPERTIES
	/// <summary>
	/// Holds the first(default) orientation when the screen was loaded.
	/// </summary>
	private DeviceOrientation _defaultOrientation;
	
	/// <summary>
	/// Holds the current orientation
	/// </summary>
	private DeviceOrientation _curOrientation;
	
	/// <summary>
	/// Holds the previous orientation
	/// </summary>
	private DeviceOrientation _prevOrientation;
	
	private float delayCounter = 0f;
	
	private bool paused = false;
	
	private bool previouslyEnabled = true;
	
	private bool _isEnabled = true;
	
	private bool _lockOrientation;
	
	/// <summary>
	/// Returns the current orientation
	/// </summary>
	/// <value>The current orientation.</value>
	public DeviceOrientation curOrientation
	{
		get { return this._curOrientation; }
	}

	/// <summary>
	/// Returns the previous orientation
	/// </summary>
	/// <value>The previous orientation.</value>
	public DeviceOrientation prevOrientation
	{
		get { return this._prevOrientation; }
	}
	
	/// <summary>
	/// Lock orientation so that the orientation does not change when orientation changes occur
	/// </summary>
	/// <value><c>true</c> if lock orientation; otherwise, <c>false</c>.</value>
	public bool lockOrientation {
		get { return this._lockOrientation; }
		set {
			// Turning the lock off reports the current orientation one last time to lock
			// listeners, before the flag clears. Setting it to true, or setting false twice, sends
			// nothing.
			if (value == false && this._lockOrientation == true)
				this.OnLockedOrientationCheck(this._curOrientation);
			this._lockOrientation = value;
		}
	}
	
	public bool isEnabled {
		get {
			return this._isEnabled;
		}
		set {
			if (value == this._isEnabled)
				return;
			this._isEnabled = value;
						
		}
	}
	
	static ScreenOrientationManager _instance;
	public static ScreenOrientationManager instance {
		get {
			return _instance;
		}
	}
	#endregion
	
	#region MONOBEHAVIOR
	
	void Awake()
    {
		// Only one, but leave open for more than one.
		if(_instance != null)
		{
			// A second copy destroys its whole GameObject, so nothing else should sit on that
			// object. The first instance lives across scene loads.
			Destroy(this.gameObject);
            return;
		}
        DontDestroyOnLoad(this.gameObject);
        _instance = this;
		
		// so when apps start, they start in the default orientation
		this._curOrientation = this._defaultOrientation = this._prevOrientation = this.GetDeviceOrientation(Screen.orientation);
        Debug.Log("SCREEN ORIENTATION MANGER AWAKE " + _curOrientation);
	}
    
	void Update()
	{
        if (delayCounter > 0f)
        {
            delayCounter -= Time.unscaledDeltaTime;
            if (delayCounter > 0f)
                return;
        }
		// Polling pauses until delayCounter runs out, so after an accepted change no new
		// orientation is read for 'delay' seconds. It counts unscaled time, so a zero timeScale
		// cannot stall it.
		DeviceOrientation o = DeviceOrientationManager.deviceOrientation;
        // Runs before the enable, ignore and timeScale checks, so lock listeners still hear every
        // raw reading, including FaceUp, FaceDown and Unknown.
        CheckOrientation(o);
        if (!isEnabled || ignoreOrientations.Contains(o) || Time.timeScale == 0 || !OrientationChangeAllowed(o))
            return;
		// The change is applied by the coroutine at end of frame, not here. The delay is armed at
		// once so the next frames cannot start a second coroutine before this one lands.
		if (!o.Equals(this._curOrientation)) {
			// accept the orientation change only after 'delay' time has passed
            delayCounter = delay;
			StartCoroutine(this.EndOfFrame(o));
		}
	}
    //Waits until the end of the frame before it changes the orientation to handle stretched screens with < or > aspects
    public void OnLevelWasLoaded(int level)
    {
        // Only scene index 1 re-applies the current orientation. Other scenes keep whatever
        // Screen.orientation already holds.
        if (level == 1)
        {
            StartCoroutine(EndOfFrame(_curOrientation));
        }
    }

	void OnGUI()
	{
		if (!Application.isPlaying) {
			return;
		}
        
		GUI.color = labelColor;

		if(this.showOrientationLabel)
			GUI.Label (new Rect(10, 6, 200, 200), this._curOrientation.ToString());
		
		if(this.showAccelerometerLabel)
			GUI.Label (new Rect(10, 26, 200, 200), "Acceleration: "+Input.acceleration.ToString());
		
		GUI.color = Color.white;

	}

	/// <summary>
	/// Unity runs this as a coroutine. The paused flag drops repeated pause or resume calls, so the
	/// saved enabled state is not overwritten by a second pause.
	/// </summary>
	IEnumerator OnApplicationPause(bool pauseStatus) {
		if (pauseStatus == true && this.paused == false) {
			this.paused = true;
			this.previouslyEnabled = this.isEnabled;
			this.isEnabled = false;
		}
		else if (pauseStatus == false && this.paused == true) {
			this.paused = false;
			//reset in orientation.
			yield return new WaitForEndOfFrame();
			this.isEnabled = this.previouslyEnabled;
		}
	}
	#endregion
	
	#region ORIENTATIONCHECK
	
	public void CheckOrientation(DeviceOrientation orientation)
	{
		if (!lockOrientation)
			return;
		
		this.OnLockedOrientationCheck(orientation);
	}
	
	/// <summary>
	/// Checks that the orientation change is allowed given the current lock conditions
	/// </summary>
	/// <returns><c>true</c>, if change allowed was oriented, <c>false</c> otherwise.</returns>
	/// <param name="orientation">Orientation.</param>
	private bool OrientationChangeAllowed(DeviceOrientation orientation)
	{
		// With the lock on, only a flip within the same aspect passes, such as Portrait to
		// PortraitUpsideDown. A switch between portrait and landscape is refused.
		if (!lockOrientation)
			return true;
		
		//compensating for the flip test
		if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown)
		{
			if (this._curOrientation == DeviceOrientation.Portrait || this._curOrientation == DeviceOrientation.PortraitUpsideDown)
				return true;
		}
		if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight)
		{
			if (this._curOrientation == DeviceOrientation.LandscapeLeft || this._curOrientation == DeviceOrientation.LandscapeRight)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Z angles in degrees, with LandscapeLeft as 0: Portrait is -90, LandscapeRight is 180,
	/// PortraitUpsideDown is 90. Unknown, FaceUp and FaceDown give zero.
	/// </summary>
	public Vector3 GetRotation(DeviceOrientation orientation)
	{
		Vector3 ori = Vector3.zero;
		
		switch (orientation) {
		case DeviceOrientation.LandscapeLeft:
			ori.z = 0;
			break;
		case DeviceOrientation.Portrait:
			ori.z = -90;
			break;
		case DeviceOrientation.LandscapeRight:
			ori.z = 180;
			break;
		case DeviceOrientation.PortraitUpsideDown:
			ori.z = 90;
			break;
		}
		
		return ori;
	}
	
	/// <summary>
	/// Rotation of currentOrientation relative to orientation. Equal inputs give 0, opposite ones
	/// give 180. For example, orientation LandscapeLeft with current Portrait gives -90. Any
	/// non-planar input leaves zero.
	/// </summary>
	public Vector3 GetRotationBasedOnOrientation(DeviceOrientation orientation, DeviceOrientation currentOrientation)
	{
		Vector3 ori = Vector3.zero;
		switch (orientation) {
		case DeviceOrientation.LandscapeLeft:
			
			if (currentOrientation == DeviceOrientation.LandscapeLeft)
				ori.z = 0;
			if (currentOrientation == DeviceOrientation.LandscapeRight)
				ori.z = 180;
			if (currentOrientation == DeviceOrientation.Portrait)
				ori.z = -90;
			if (currentOrientation == DeviceOrientation.PortraitUpsideDown)
				ori.z = 90;
				
			break;
		case DeviceOrientation.LandscapeRight:
			
			if (currentOrientation == DeviceOrientation.LandscapeLeft)
				ori.z = 180;
			if (currentOrientation == DeviceOrientation.LandscapeRight)
				ori.z = 0;
			if (currentOrientation == DeviceOrientation.Portrait)
				ori.z = 90;
			if (currentOrientation == DeviceOrientation.PortraitUpsideDown)
				ori.z = -90;
				
			break;
				
		case DeviceOrientation.Portrait:
			
			if (currentOrientation == DeviceOrientation.LandscapeLeft)
				ori.z = 90;
			if (currentOrientation == DeviceOrientation.LandscapeRight)
				ori.z = -90;
			if (currentOrientation == DeviceOrientation.Portrait)
				ori.z = 0;
			if (currentOrientation == DeviceOrientation.PortraitUpsideDown)
				ori.z = 180;
				
			break;
				
		case DeviceOrientation.PortraitUpsideDown:
			
			if (currentOrientation == DeviceOrientation.LandscapeLeft)
				ori.z = -90;
			if (currentOrientation == DeviceOrientation.LandscapeRight)
				ori.z = 90;
			if (currentOrientation == DeviceOrientation.Portrait)
				ori.z = 180;
			if (currentOrientation == DeviceOrientation.PortraitUpsideDown)
				ori.z = 0;
				
			break;
		}
		return ori;
	}

    /// <summary>
    /// True when the given orientation and the current one share an aspect, portrait or landscape.
    /// FaceUp, FaceDown and Unknown always give false.
    /// </summary>
    public bool IsAspectEqual(DeviceOrientation orientation)
    {
        switch (orientation)
        {
            case DeviceOrientation.Portrait:
            case DeviceOrientation.PortraitUpsideDown:
                if (_curOrientation.Equals(DeviceOrientation.Portrait) || _curOrientation.Equals(DeviceOrientation.PortraitUpsideDown))
                    return true;
                break;
            case DeviceOrientation.LandscapeLeft:
            case DeviceOrientation.LandscapeRight:
                if (_curOrientation.Equals(DeviceOrientation.LandscapeLeft) || _curOrientation.Equals(DeviceOrientation.LandscapeRight))
                    return true;
                break;
        }

        return false;
    }

    /// <summary>
    /// Unlike Update there is no delay and no end-of-frame wait. The change and the event happen at
    /// once, and only if the same enable, timeScale and lock rules pass.
    /// </summary>
    public void SetOrientation(DeviceOrientation newOrientation)
    {
        if (!isEnabled ||_curOrientation == newOrientation ||Time.timeScale == 0 ||!OrientationChangeAllowed(newOrientation))
            return;

        _prevOrientation = _curOrientation;
        _curOrientation = newOrientation;
        //clear tweens only on orientation change now ********AUTOORIENTATION MUST BE SET TO NEVER SHOULD USE THIS ANYWHERE ELSE********
        DG.Tweening.DOTween.Clear(false);

        if (AchievementBanner.InstanceAvailable())
        {
            AchievementBanner.instance.CheckAfterTweensCleared();
        }
        Screen.orientation = GetScreenOrientation(_curOrientation);

        OnOrientationChanged();
    }
    public void PrintOnOrientationChangedInvocation()
    {
        Debug.Log("*******DEBUG OnOrientationChanged INVOCATION LIST*******");
        int count = 0;
        // GetInvocationList throws when no one is subscribed, because the event is then null.
        foreach (Delegate d in OrientationChanged.GetInvocationList())
        {
            Debug.Log("           " + count + "--Method: " + d.Method.ToString());
            Debug.Log("           " + count + "--Target Obj: " + d.Target.ToString());
            count++;
        }

    }

    protected void OnOrientationChanged()
    {
        if (OrientationChanged != null)
        {
            OrientationChanged(_curOrientation);
        }

    }

	protected void OnLockedOrientationCheck(DeviceOrientation checkOrientation)
	{
		if (LockedOrientationCheck != null)
			LockedOrientationCheck(checkOrientation, this._curOrientation);
	}


	/// <summary>
	/// In the editor both converters return Unknown, so Screen.orientation is set to Unknown there.
	/// </summary>
	protected DeviceOrientation GetDeviceOrientation(ScreenOrientation orientation)
	{
		if (Application.isEditor)
		{
			return DeviceOrientation.Unknown;
		}
		switch (orientation)
		{
			case ScreenOrientation.Portrait: return DeviceOrientation.Portrait;
			case ScreenOrientation.PortraitUpsideDown: return DeviceOrientation.PortraitUpsideDown;
			case ScreenOrientation.LandscapeLeft: return DeviceOrientation.LandscapeLeft;
			case ScreenOrientation.LandscapeRight: return DeviceOrientation.LandscapeRight;
            default: return startingOrientation;
		}
	}
	
	protected ScreenOrientation GetScreenOrientation(DeviceOrientation orientation)
	{
		if (Application.isEditor)
		{
			return ScreenOrientation.Unknown;
		}
		switch (orientation)
		{
			case DeviceOrientation.Portrait: return ScreenOrientation.Portrait;
			case DeviceOrientation.PortraitUpsideDown: return ScreenOrientation.PortraitUpsideDown;
			case DeviceOrientation.LandscapeLeft: return ScreenOrientation.LandscapeLeft;
			case DeviceOrientation.LandscapeRight: return ScreenOrientation.LandscapeRight;
			default: return ScreenOrientation.Unknown;
		}
	}

	/// <summary>
	/// Returns the default orientation, after checks.
	/// </summary>
	/// <returns>The device orientation.</returns>
	/// <param name="orientation">Orientation.</param>
	protected DeviceOrientation GetDeviceOrientation(DeviceOrientation orientation)
	{
        if (ignoreOrientations.Contains(orientation))
            return startingOrientation;
		return orientation;
	}

	#endregion

	/// <summary>
	/// Drops all subscribers, including ones from other objects, and not only the caller's own.
	/// </summary>
	public void ClearInvocationList()
	{
		LockedOrientationCheck = null;
		OrientationChanged = null;
	}

	/// <summary>
	/// prevOrientation is overwritten here too, so after two quick changes it holds only the last
	/// one.
	/// </summary>
	protected IEnumerator EndOfFrame(DeviceOrientation orientation)
	{
		// wait until the end of the current frame before changing orientation
		yield return new WaitForEndOfFrame();
		
		// ok, change orientation
		this._prevOrientation = this._curOrientation;
		this._curOrientation = orientation;
		Screen.orientation = GetScreenOrientation(this._curOrientation);
		
		// fire event
		this.OnOrientationChanged();
	}
}
