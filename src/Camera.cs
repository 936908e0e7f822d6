/*
 * Keeps the camera trailing a target object and adds a decaying screen shake. Each physics step it
 * picks a point 6 units behind the target and 2 units up, moves a fifth of the way there, and
 * turns to face the target. "Behind" comes from the SphereBuggy's velocity in sphere mode, and
 * from the target's forward axis otherwise. Shake() raises the shared mCameraShake value, which
 * Update turns into random jitter of the parent transform. The camera registers for game resets
 * through the base Start.
 */
using UnityEngine;

public class Camera : ResetableObject
{
    [SerializeField]
    private float LookAhead = 5f;
    [SerializeField]
    private GameObject Target;
    [SerializeField]
    private bool SphereBuggy;
    private float mCameraShake;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        OnResetGame();
    }

    /// <summary>
    /// Subtracting (0,-5,5) puts the camera 5 units above the target and 5 units toward world -Z,
    /// whatever way the target faces.
    /// </summary>
    public override void OnResetGame()
    {
        Vector3 toTarget = new Vector3(0, -5, 5);
        transform.position = Target.transform.position - toTarget;
        transform.LookAt(Target.transform);
        mCameraShake = 0f;
    }

    void FixedUpdate()
    {
        if(SphereBuggy)
        {
            float lookAhead = 6f;
            Vector3 targetPosition = Target.transform.position;
            Vector3 velocity = Target.GetComponent<SphereBuggy>().GetVelocity();
            // Below 0.3 units/s the velocity direction is unreliable, so the camera-to-target
            // direction is used instead and the camera holds its current bearing.
            Vector3 direction = (velocity.magnitude < 0.3f) ? (targetPosition - transform.position).normalized : velocity.normalized;
            targetPosition -= direction * lookAhead;
            targetPosition.y += 2;
            // The camera covers one fifth of the remaining gap per fixed step, for example 2 units
            // of a 10-unit gap, leaving 8 for the next step.
            Vector3 moveToward = (targetPosition - transform.position) / 5f;
            targetPosition = transform.position + moveToward;
            transform.position = targetPosition;
            transform.LookAt(Target.transform);
        }
        else
        {
            float lookAhead = 6f;
            Vector3 targetPosition = Target.transform.position;
            targetPosition -= Target.transform.forward * lookAhead;
            targetPosition.y += 2;
            Vector3 moveToward = (targetPosition - transform.position) / 5f;
            targetPosition = transform.position + moveToward;
            transform.position = targetPosition;
            transform.LookAt(Target.transform);
        }
    }

    private void Update()
    {
        float ShakeScalar = 2f;
        // The time-scale test freezes the shake while the game is paused, so it neither decays nor
        // snaps back to centre.
        if (mCameraShake > 0f && Time.timeScale > 0.01f)
        {
            // Jittering the parent leaves this transform's own position free for the follow logic
            // in FixedUpdate.
            transform.parent.localPosition = Random.insideUnitSphere * mCameraShake;
            // Shake decays at 2 units per second, so the 0.4 maximum dies out in 0.2 s.
            mCameraShake -= Time.deltaTime * ShakeScalar;
        }
        else if(Time.timeScale > 0.01f)
        {
            mCameraShake = 0f;
            transform.parent.localPosition = Vector3.zero;
        }
    }

    public enum ShakeIntensity
    {
        Light,
        Medium,
        Heavy
    }

    public void Shake(ShakeIntensity shakeIntensity, Vector3 shakePosition)
    {
        float MaxCameraShake = 0.4f;
        float shakeValue = 0.6f;

        switch(shakeIntensity)
        {
            case ShakeIntensity.Light:
                shakeValue = 0.6f;
                break;
            case ShakeIntensity.Medium:
                shakeValue = 0.8f;
                break;
            case ShakeIntensity.Heavy:
                shakeValue = 1.0f;
                break;
        }

        float FullShakeDistance = 10f;
        // Full shake within 10 units, fading linearly to none at 25, e.g. 17.5 units gives half
        // strength.
        float NoShakeDistance = 25f;
        float Distance = Vector3.Distance(transform.position, shakePosition);
        float IntensityScalar = 1f - Mathf.Clamp01((Distance - FullShakeDistance) / (NoShakeDistance - FullShakeDistance));
        // Heavy at 5 units adds 1.0 × 0.4 × 1 = 0.4. Light at 17.5 units adds 0.6 × 0.4 × 0.5 =
        // 0.12.
        mCameraShake += shakeValue * MaxCameraShake * IntensityScalar;
        // Repeated shakes stack, but the total never exceeds 0.4.
        mCameraShake = Mathf.Clamp(mCameraShake, 0f, MaxCameraShake);
    }
}
