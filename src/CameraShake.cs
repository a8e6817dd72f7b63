using UnityEngine;

/// <summary>
/// Shakes the game camera. Each shake sets a per-axis intensity that shrinks by its decay every
/// frame; GameCamera calls UpdateShake while isShaking and adds shakeOffset to its holder.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public static CameraShake instance;

    [Tooltip("Share of the intensity kept each frame when a shake gives no decay of its own")]
    public float defaultDecay = 0.9f;
    [Tooltip("Below this size of intensity the shake ends")]
    public float stopThreshold = 0.1f;

    /// <summary>
    /// While true the decay follows unscaled time, so slow motion does not stretch the shake.
    /// </summary>
    public bool UseUnscaledTime { get; set; }

    private Vector3 positionIntensity;
    private Vector3 positionOffset;
    private float positionDecay;
    private bool _isShaking;

    public bool isShaking
    {
        get { return _isShaking; }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    #region Starting a shake

    public void SetPositionIntensity(Vector3 intensity)
    {
        SetPositionIntensity(intensity, defaultDecay, Vector3.zero);
    }

    /// <summary>
    /// A grid direction as intensity, for bumps along the grid.
    /// </summary>
    public void SetPositionIntensity(Vector2 intensity)
    {
        SetPositionIntensity((Vector3)intensity, defaultDecay, Vector3.zero);
    }

    public void SetPositionIntensity(float x, float y, float z = 0f)
    {
        SetPositionIntensity(new Vector3(x, y, z), defaultDecay, Vector3.zero);
    }

    public void SetPositionIntensity(float x, float y, float z, float decay)
    {
        SetPositionIntensity(new Vector3(x, y, z), decay, Vector3.zero);
    }

    public void SetPositionIntensity(float x, float y, float z, float decay, Vector3 offset)
    {
        SetPositionIntensity(new Vector3(x, y, z), decay, offset);
    }

    /// <summary>
    /// Replaces any shake in progress. offset pushes the camera one way on top of the shaking and
    /// shrinks with the same decay. The camera's rest position is taken when a shake starts from
    /// still, so the shake never moves the camera away from where it was.
    /// </summary>
    public void SetPositionIntensity(Vector3 intensity, float decay, Vector3 offset)
    {
        if (!_isShaking)
        {
            GameCamera.instance.InitCameraShake();
        }

        positionIntensity = new Vector3(Mathf.Abs(intensity.x), Mathf.Abs(intensity.y), Mathf.Abs(intensity.z));
        positionOffset = offset;
        positionDecay = decay;
        _isShaking = true;
    }

    #endregion

    /// <summary>
    /// One frame of shaking: picks this frame's offset, then decays the intensity. The decay is
    /// per 30 fps frame, so it takes the same time at any frame rate.
    /// </summary>
    public void UpdateShake()
    {
        if (!_isShaking)
        {
            return;
        }

        Vector3 shake = new Vector3(
            Random.Range(-positionIntensity.x, positionIntensity.x),
            Random.Range(-positionIntensity.y, positionIntensity.y),
            Random.Range(-positionIntensity.z, positionIntensity.z));

        GameCamera.instance.shakeOffset = shake + positionOffset;

        float deltaTime = UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        float decay = Mathf.Pow(positionDecay, deltaTime * 30f);
        positionIntensity *= decay;
        positionOffset *= decay;

        if (positionIntensity.magnitude < stopThreshold && positionOffset.magnitude < stopThreshold)
        {
            positionIntensity = Vector3.zero;
            positionOffset = Vector3.zero;
            _isShaking = false;
            // The last frame lands back on the rest position.
            GameCamera.instance.shakeOffset = Vector3.zero;
        }
    }
}
