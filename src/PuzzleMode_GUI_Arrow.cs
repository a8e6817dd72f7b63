/*
 * A tappable arrow that, when clicked, sends a fixed swipe result as though the player had swiped
 * in its direction. Awake works out the direction vector once from arrowDirection, and
 * SimulateSwipe passes it to OnArrowTap. The subscriber list is cleared after each tap and on
 * disable, so listeners must register again for every prompt. Init re-skins the arrow by character
 * name.
 */
using UnityEngine;

public class PuzzleMode_GUI_Arrow : MonoBehaviour 
{
    //members
	public Transform holder;
    public tk2dSprite arrowSprite;
    public GUIArrowDirection arrowDirection;
    SwipeResult swipeResult;
    tk2dUIItem uiItem;
    public enum GUIArrowDirection
    {
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight
    }
    public System.Action<SwipeResult> OnArrowTap;
    
    //--------------------------------------------------------------------------------------------------
    
    //accessors
    CharacterName _character;
    public CharacterName character
    {
        get 
        {
            return _character;
        }
    }

    ////--------------------------------------------------------------------------------------------------
    
    //unity hooks
    void Awake()
    {
        if (uiItem == null)
        {
            uiItem = GetComponent<tk2dUIItem>();
        }
        uiItem.OnClick += SimulateSwipe;
        //set the swipe result for this arrow
        swipeResult = new SwipeResult();
        // The direction comes from the inspector value once, here; changing arrowDirection later
        // leaves swipeResult as it was. Diagonals are normalized, e.g. up+left (-1,1,0) becomes
        // about (-0.707,0.707,0).
        switch (arrowDirection)
        {
            case GUIArrowDirection.Up:
                swipeResult.direction = Vector3.up;
                break;
            case GUIArrowDirection.Down:
                swipeResult.direction = Vector3.down;
                break;
            case GUIArrowDirection.Left:
                swipeResult.direction = Vector3.left;
                break;
            case GUIArrowDirection.Right:
                swipeResult.direction = Vector3.right;
                break;
            case GUIArrowDirection.UpLeft:
                swipeResult.direction = (Vector3.up + Vector3.left).normalized;
                break;
            case GUIArrowDirection.UpRight:
                swipeResult.direction = (Vector3.up + Vector3.right).normalized;
                break;
            case GUIArrowDirection.DownLeft:
                swipeResult.direction = (Vector3.down + Vector3.left).normalized;
                break;
            case GUIArrowDirection.DownRight:
                swipeResult.direction = (Vector3.down + Vector3.right).normalized;
                break;
        }
    }

    void OnDisable()
    {
        // Dropping all subscribers here means a re-enabled arrow fires none of the callbacks
        // registered before it was disabled.
        OnArrowTap = null;
    }
    
    //--------------------------------------------------------------------------------------------------
    
    //public methods
    public void Init(CharacterName character)
    {
        // Skips the sprite swap when the character is unchanged, so a first call with the enum's
        // default value also returns early and leaves the inspector sprite in place.
        if (_character == character)
        {
            return;
        }
        _character = character;
        // The sprite name is built from the lowercased enum name, e.g. an enum value named Abc
        // gives puzzlemode_arrow_abc.
        arrowSprite.SetSprite("puzzlemode_arrow_" + character.ToString().ToLower());
    }
    
    
    //--------------------------------------------------------------------------------------------------
    
    //private
    void SimulateSwipe()
    {
        if (OnArrowTap != null)
        {
            OnArrowTap(swipeResult);
        }
        // The tap is one-shot: the callback list is cleared after it is invoked, so the owner must
        // add the callback again before the next tap counts.
        OnArrowTap = null;
    }
}
