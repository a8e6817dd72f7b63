/*
 * Places a ring of eight direction arrows in UI space over a world position. Init caches the game
 * and UI cameras and converts the world point through screen space into UI-camera space with z
 * pinned at 100. It also adds the tap callback to every arrow and re-skins them only when the
 * character changes. While initialized, LateUpdate repeats the projection each frame so the ring
 * follows its target. The radius and cornerOffset setters push the arrow holders outward through
 * RefreshPositions.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;

public class PuzzleMode_GUI_Arrows : MonoBehaviour 
{
    //members
    public PuzzleMode_GUI_Arrow up;
    public PuzzleMode_GUI_Arrow left;
    public PuzzleMode_GUI_Arrow down;
    public PuzzleMode_GUI_Arrow right;
    public PuzzleMode_GUI_Arrow upLeft;
    public PuzzleMode_GUI_Arrow downLeft;
    public PuzzleMode_GUI_Arrow downRight;
    public PuzzleMode_GUI_Arrow upRight;
    public TextMeshPro textMesh;
    PuzzleMode_GUI_Arrow[] _arrows;
	Camera mainCamera;
	Camera uiCamera;
	Vector3 targetWorldPosition;
	bool initialized = false;
    CharacterName _character;
    /// <summary>
    /// Serialized but hidden, so the value persists with the object and is edited only through the
    /// radius and cornerOffset properties.
    /// </summary>
    [HideInInspector][SerializeField]
    float _radius = 0;
    [HideInInspector][SerializeField]
    float _cornerOffset;
    
    //--------------------------------------------------------------------------------------------------
    
    //accessors
    public CharacterName character
    {
        get
        {
            return _character;
        }
    }
    public float radius
    {
        get
        {
            return _radius;
        }
        set
        {
            _radius = value;
            // Setting the property repositions the arrows at once, but only in play mode.
            RefreshPositions();
        }
    }
    public float cornerOffset
    {
        get
        {
            return _cornerOffset;
        }
        set
        {
            _cornerOffset = value;
            RefreshPositions();
        }
    }

    //--------------------------------------------------------------------------------------------------
    
    //unity hooks
    void Awake()
    {
        // Every slot must be assigned in the inspector, since the loops use each entry without a
        // null check; this order is the order of initialization and positioning.
        _arrows = new PuzzleMode_GUI_Arrow[]{up, left, down, right, upLeft, downLeft, downRight, upRight};
    }

    void Start()
    {
        // Applies the serialized radius and corner offset once at startup.
        RefreshPositions();
    }
    
    void OnDisable()
    {
        initialized = false;
    }
    
    //--------------------------------------------------------------------------------------------------

    //public methods
    public void Init(CharacterName character, Vector3 worldPosition, System.Action<SwipeResult> onTapCallback)
    {
        // Set before the cameras are cached, so LateUpdate starts tracking from the next frame
        // using the cameras cached below.
        initialized = true;
        if (mainCamera == null)
        {
			mainCamera = (GameCamera.instance.GetComponent<Camera>());
        }
        if (uiCamera == null)
        {
			uiCamera = (GameUI.instance.GetComponent<Camera>());
        }
        targetWorldPosition = worldPosition;
		Vector3 onScreenPosition = mainCamera.WorldToScreenPoint(targetWorldPosition);
        Vector3 ourPosition = uiCamera.ScreenToWorldPoint(onScreenPosition);
        // The depth from the UI camera is replaced by a fixed z of 100, the same value LateUpdate
        // uses.
        ourPosition.z = 100;
        transform.position = ourPosition; 
        //register callback to all arrows
        for (int i = 0; i < _arrows.Length; i++)
        {   
            // Callbacks are added, not assigned; each arrow clears its own after a tap or on
            // disable, so two Init calls with neither in between would invoke the callback twice.
            _arrows[i].OnArrowTap += onTapCallback;
        }
        // This return comes after callback registration, so callbacks are still registered when
        // the character is unchanged; only the re-skin is skipped.
        if (character.Equals(_character))
        {
            return;
        }
        _character = character;
        int count = _arrows.Length;
        for (int i = 0; i < count; i++)
        {
            _arrows[i].Init(_character);
        }
    }
	
	/// <summary>
	/// Runs after every Update, so the ring follows the target's screen position after objects have
	/// moved this frame.
	/// </summary>
	void LateUpdate()
	{
		if (initialized)
		{
	        Vector3 onScreenPosition = mainCamera.WorldToScreenPoint(targetWorldPosition);
	        Vector3 ourPosition = uiCamera.ScreenToWorldPoint(onScreenPosition);
	        ourPosition.z = 100;
	        transform.position = ourPosition;
		}
	}

    public void UpdateTextMesh(string text)
    {
        // Null or empty text hides the whole text object instead of showing a blank one.
        if (string.IsNullOrEmpty(text))
        {
            textMesh.gameObject.SetActive(false);
        }
        else
        {
            textMesh.gameObject.SetActive(true);
            textMesh.text = text;
        }
    }
    
    //--------------------------------------------------------------------------------------------------
    
    //private
    void RefreshPositions()
    {
        // The properties can be set outside play mode, when _arrows has not been filled by Awake,
        // so the method does nothing there.
        if (!Application.isPlaying)
            return;
        int count = _arrows.Length;
        for (int i = 0; i < count; i++)
        {
            Vector3 localPos = _arrows[i].holder.localPosition;
            // Only y changes, at 31 plus radius, e.g. radius 10 gives 41; the four diagonals add
            // cornerOffset, so offset 5 gives them 46. x and z are kept.
            localPos.y = 31 + _radius;
            if (_arrows[i] == upLeft || _arrows[i] == downLeft || _arrows[i] == downRight || _arrows[i] == upRight)
            {
                localPos.y += _cornerOffset;
            }
            _arrows[i].holder.localPosition = localPos;
        }
    }
}
