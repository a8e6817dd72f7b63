using UnityEngine;

/// <summary>
/// Base for components that change with the screen orientation. While enabled they hear every
/// orientation change, animated; on enable they take the current orientation at once, unanimated.
/// </summary>
public abstract class OrientationReactor : MonoBehaviour
{
    protected virtual void OnEnable()
    {
        ScreenOrientationManager.instance.OrientationChanged += OnOrientationChanged;
        HandleOrientationChanged(ScreenOrientationManager.instance.curOrientation, false);
    }

    protected virtual void OnDisable()
    {
        if (ScreenOrientationManager.instance != null)
        {
            ScreenOrientationManager.instance.OrientationChanged -= OnOrientationChanged;
        }
    }

    private void OnOrientationChanged(DeviceOrientation orientation)
    {
        HandleOrientationChanged(orientation, true);
    }

    protected abstract void HandleOrientationChanged(DeviceOrientation orientation, bool animate);
}
