// Stand-in for the 2D Toolkit plugin: tk2dUIItem, a touchable UI item raising its down, up and click events
// and sending them by name to its target, as tk2d's UI manager does for the pointer each frame; and
// tk2dUIScrollableArea, a scroll area that scrolls nothing.
using System;
using System.Linq;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;

    /// <summary>The object that gets the messages below, by name, with this item as argument.</summary>
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = "";
    public string SendMessageOnUpMethodName = "";
    public string SendMessageOnClickMethodName = "";

    internal static tk2dUIItem pressed;

    static tk2dUIItem() { Engine.Updated += UpdatePointer; }

    /// <summary>
    /// A press raises the down events of the item under the pointer; its release raises the up events,
    /// and the click events when the pointer is still over the item.
    /// </summary>
    static void UpdatePointer()
    {
        try
        {
            if (Input.GetMouseButtonDown(0) && (pressed = ItemUnderPointer()) != null) pressed.SimulateDown();
            if (Input.GetMouseButtonUp(0) && pressed != null) pressed.Release(ItemUnderPointer() == pressed);
        }
        catch (Exception e) { Engine.ReportException(e); }
    }

    /// <summary>The nearest UI-layer collider under the pointer, through the cameras from the highest depth; its item, if it has one.</summary>
    internal static tk2dUIItem ItemUnderPointer()
    {
        foreach (Camera camera in FindObjectsOfType<Camera>().OrderByDescending(c => c.depth))
            if (Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, camera.farClipPlane - camera.nearClipPlane, camera.cullingMask & LayerMask.GetMask("UI")))
                return hit.collider.GetComponent<tk2dUIItem>();
        return null;
    }

    void Send(string methodName)
    {
        if (sendMessageTarget != null && !string.IsNullOrEmpty(methodName)) sendMessageTarget.SendMessage(methodName, this);
    }

    /// <summary>A press on the item (OnDown). False if the item is off.</summary>
    public bool SimulateDown()
    {
        if (!isActiveAndEnabled) return false;
        OnDown?.Invoke();
        Send(SendMessageOnDownMethodName);
        return true;
    }

    /// <summary>A release on the item (OnUp, then OnClick when the release is over the item).</summary>
    bool Release(bool click)
    {
        if (!isActiveAndEnabled) return false;
        OnUp?.Invoke();
        Send(SendMessageOnUpMethodName);
        if (!click) return true;
        OnClick?.Invoke();
        Send(SendMessageOnClickMethodName);
        return true;
    }

}

/// <summary>
/// A scrollable tk2dUI area. The stand-in scrolls nothing: the game only tells it to let go of its
/// background button when a sticker is picked up, which here has nothing to end.
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
    public void BackgroundButtonRelease() { }

    public void BackgroundButtonHoverOut() { }
}
