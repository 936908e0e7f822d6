/*
 * Drives a buggy built around a rolling sphere rigidbody. Each physics step it reads input and
 * yaws this object by the steering input. It then applies torque about this object's right axis to
 * the separate sphere, and moves this object to the sphere's position. Only position is copied
 * back, so the sphere's spin never turns the heading. Camera reads the sphere's velocity through
 * GetVelocity. Reversing and checkpoint timing follow the same rules as DuneBuggy, without gears
 * or UI.
 */
using UnityEngine;

public class SphereBuggy : ResetableObject
{
    [SerializeField]
    private float MaximumEngineTorque = 1000f;
    [SerializeField]
    private float MaximumBrakeTorque = 2000f;
    [SerializeField]
    private float MaximumSteeringAngle = 30f;
    [SerializeField]
    private float MaximumSteeringAngleAtSpeed = 15f;
    [SerializeField]
    private float MaximumSteeringSpeed = 20f;
    [SerializeField]
    private int[] DriveWheels = {2, 3};
    [SerializeField]
    private int[] BrakeWheels = {2, 3};
    [SerializeField]
    private int[] SteerWheels = {0, 1};
    [SerializeField]
    private AnimationCurve EngineTorqueCurve;
    [SerializeField]
    private GameObject[] WheelObjects;
    [SerializeField]
    private WheelCollider[] WheelColliders;
    [SerializeField]
    private Rigidbody SphereRigidbody;

    private float[] mGearRatios = {3.163f, 1.888f, 1.333f, 1.000f, 0.814f, 4.300f};
    private int mCurrentGear = 1;
    private Rigidbody mRigidBody;
    private float mTimer;
    private bool mIsRacing;
    private bool mHasFinished;
    private bool mIsReversing;
    private float mHeadingDirection;
    private enum Wheel
    {
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight,
    }

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        OnResetGame();
    }

    public override void OnResetGame()
    {
        mHeadingDirection = 0f;
        mTimer = 0f;
        mIsRacing = false;
        mHasFinished = false;
    }

    public Vector3 GetVelocity()
    {
        return SphereRigidbody.velocity;
    }

    void FixedUpdate()
    {
        if (mIsRacing && !mHasFinished)
        {
            mTimer += Time.fixedDeltaTime;
        }

        float throttleInput = Mathf.Clamp(InputManager.GetAxis("Throttle"), 0f, 1f);
        float brakeInput = Mathf.Clamp(InputManager.GetAxis("Brake"), 0f, 1f);
        float steerInput = Mathf.Clamp(InputManager.GetAxis("Horizontal"), -1f, 1f);

        // Speed comes from the sphere, because this object is moved directly rather than by
        // physics.
        float speed = GetVelocity().magnitude;
        if(speed < 0.5f)
        {
            // Direction only switches below 0.5 units/s, so brake input while moving brakes
            // instead of reversing.
            if(throttleInput < 0.1f && brakeInput > 0.1f)
            {
                mIsReversing = true;
            }
            if(throttleInput > 0.1f && brakeInput < 0.1f)
            {
                mIsReversing = false;
            }
        }

        if(mIsReversing)
        {
            float tmp = throttleInput;
            throttleInput = brakeInput;
            brakeInput = tmp;
        }

        float reverseMultiplier = (mIsReversing) ? -0.5f : 1f;
        // Unlike DuneBuggy, this formula also applies going forward. At 3 units/s the torque is
        // 1000 × 2.5 = 2500.
        float motorTorque = MaximumEngineTorque * Mathf.Lerp(4f, 1f, speed / 6f) * reverseMultiplier;

        // Full steering turns 90° per second, for example 1.8° per step at a 0.02 s fixed step.
        transform.Rotate(Vector3.up, steerInput * 90f * Time.fixedDeltaTime, Space.World);

        // Torque about the body's right axis rolls the sphere forward; brake torque works against
        // the direction of drive (forwards in reverse), so braking also pushes when stopped.
        SphereRigidbody.AddTorque(transform.right * throttleInput * motorTorque);
        SphereRigidbody.AddTorque(transform.right * brakeInput * (mIsReversing ? MaximumBrakeTorque : -MaximumBrakeTorque));

        // Keeps this object centred on the sphere so the next step's right axis and the camera
        // both follow it.
        transform.position = SphereRigidbody.transform.position;
    }

    void Update()
    {
    }

    private void OnTriggerEnter(Collider other)
    {
        if("StartCheckpoint" == other.tag)
        {
            // A running race is not restarted by re-entering the start trigger.
            if(!mIsRacing)
            {
                mHasFinished = false;
                mIsRacing = true;
                mTimer = 0f;
            }
        }
        if("FinalCheckpoint" == other.tag)
        {
            if(mIsRacing)
            {
                mHasFinished = true;
                mIsRacing = false;
            }
        }
    }
}
