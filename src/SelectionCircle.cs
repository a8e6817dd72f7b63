/*
 * Spins the object about its local z each frame. ChargeAttack grows it from unit scale toward 2.5
 * times as charge time builds up to one second, and ResetChargeAttack puts both the charge and the
 * scale back.
 */
using UnityEngine;

//simple class for rotating the selection circle behind the AC at a constant speed, and scaling it up while an attack charges.
public class SelectionCircle : MonoBehaviour
{
    //members

    [Tooltip("Rotational speed in degrees/sec")]
    public float speed = 720;
    public bool clockwise = true;

    private float chargeTime = 0;
    private Vector3 chargedScale = Vector3.one * 2.5f;

    private Renderer _cachedRenderer;
    //--------------------------------------------------------------------------------------------------

    void Start()
    {
        GameModeManager.instance.GameModeChanged += HandleGameModeChanged;
        HandleGameModeChanged(GameModeManager.instance.gameMode);
    }

    void HandleGameModeChanged(GameMode gameMode)
    {
    }

    //--------------------------------------------------------------------------------------------------

    void Update()
    {
        if (speed > 0)
        {
            Vector3 rot = transform.localRotation.eulerAngles;
            // Clockwise means negative z, e.g. 720 degrees per second at 60 frames per second
            // turns about 12 degrees a frame; a speed of zero or below stops the spin instead of
            // reversing it.
            rot.z += (clockwise ? -speed : speed) * Time.deltaTime;

            transform.localRotation = Quaternion.Euler(rot);
        }
    }

    public void ChargeAttack(float extraChargeTime)
    {
        chargeTime += extraChargeTime;
        // Charge is capped at one second, e.g. three calls of 0.4 reach 1.2 and are clamped to 1,
        // giving the full 2.5 scale; a total of 0.5 gives 1.75.
        if (chargeTime > 1f)
        {
            chargeTime = 1f;
        }
        float chargeProgress = chargeTime / 1f;
        transform.localScale = Vector3.Lerp(Vector3.one, chargedScale, chargeProgress);
    }

    public void ResetChargeAttack()
    {
        chargeTime = 0;
        transform.localScale = Vector3.one;
    }

    public Renderer cachedRenderer
    {
        get
        {
            // The renderer is looked up on first access and reused afterwards.
            if (_cachedRenderer == null)
            {
                _cachedRenderer = GetComponent<Renderer>();
            }
            return _cachedRenderer;
        }

    }

}
