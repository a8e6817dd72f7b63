// Stand-in for the 2D Toolkit plugin: tk2dUIManager, which knows the UI item the pointer's press began on.
using UnityEngine;

public class tk2dUIManager
{
    public static tk2dUIManager Instance { get; } = new tk2dUIManager();

    /// <summary>
    /// The item the pointer's last press began on, or null. Scripts that read it in the frame of the
    /// press, before the items hear of it, already get the item under the pointer.
    /// </summary>
    public tk2dUIItem PressedUIItem
    {
        get { return Input.GetMouseButtonDown(0) ? tk2dUIItem.ItemUnderPointer() : tk2dUIItem.pressed; }
    }
}
