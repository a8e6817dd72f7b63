// Stand-in for the 2D Toolkit plugin: tk2dUIItem, a touchable UI item raising its down, up and click events (the host presses it with SimulateClick), and tk2dUIScrollableArea, a draggable scroll area.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;

    /// <summary>Host-facing: a press on the item (OnDown). False if the item is off.</summary>
    public bool SimulateDown()
    {
        if (!isActiveAndEnabled) return false;
        OnDown?.Invoke();
        return true;
    }

    /// <summary>Host-facing: a release on the item (OnUp, then OnClick as a release over the item is a click).</summary>
    public bool SimulateUp()
    {
        if (!isActiveAndEnabled) return false;
        OnUp?.Invoke();
        OnClick?.Invoke();
        return true;
    }

    /// <summary>Host-facing: a tap on the item, OnDown, OnUp then OnClick. False if the item is off.</summary>
    public bool SimulateClick()
    {
        if (!SimulateDown()) return false;
        return SimulateUp();
    }
}

/// <summary>
/// A scrollable tk2dUI area: its content is dragged with the background button. BackgroundButtonRelease
/// and BackgroundButtonHoverOut end a drag the way letting go or leaving the area does.
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
    /// <summary>True while the background is held and dragging the content.</summary>
    public bool isBackgroundButtonDown;
    /// <summary>True while the pointer is over the background.</summary>
    public bool isBackgroundButtonOver;

    public void BackgroundButtonRelease() { isBackgroundButtonDown = false; }

    public void BackgroundButtonHoverOut() { isBackgroundButtonOver = false; }
}
