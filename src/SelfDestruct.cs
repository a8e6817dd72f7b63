using UnityEngine;

/// <summary>
/// Ends its object a set time after the object is enabled: destroys it, disables it or returns it
/// to the ObjectPool, as selfDestructType says. Null does nothing.
/// </summary>
public class SelfDestruct : MonoBehaviour
{
    public float time;
    public SelfDestructType selfDestructType;

    private float timeLeft;

    void OnEnable()
    {
        timeLeft = time;
    }

    void Update()
    {
        timeLeft -= Time.deltaTime;
        if (timeLeft > 0f)
        {
            return;
        }

        switch (selfDestructType)
        {
            case SelfDestructType.Destroy:
                Destroy(gameObject);
                break;
            case SelfDestructType.Disable:
                gameObject.SetActive(false);
                break;
            case SelfDestructType.Pool:
                ObjectPool.PoolObject(gameObject);
                break;
        }
    }

    /// <summary>
    /// Restarts the countdown with the given seconds left; 0 ends the object on the next frame.
    /// </summary>
    public void SetTime(float newTime)
    {
        timeLeft = newTime;
    }
}
