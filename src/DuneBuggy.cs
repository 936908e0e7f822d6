/*
 * Drives a car built from wheel colliders and times a checkpoint race. Each physics step it
 * advances the race timer and derives engine RPM from the drive wheels. It shifts gear
 * automatically, sets the engine sound pitch, and turns throttle, brake and steering input into
 * wheel torques and angles. It then copies each collider's pose onto its visible wheel. Trigger
 * checkpoints start and stop the timer, and the finish shows the victory screen with the time.
 * Reset restores the rigidbody through the base class and clears all wheel forces.
 */
using UnityEngine;
using UnityEngine.UI;

public class DuneBuggy : ResetablePhysicsObject
{
    [SerializeField]
    private AnimationCurve EngineTorqueCurve;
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
    private GameObject[] WheelObjects;
    [SerializeField]
    private WheelCollider[] WheelColliders;
    [SerializeField]
    private GameObject mVictoryScreen; 
    [SerializeField]
    private Text mTimerText;
    [SerializeField]
    private AudioSource AudioCarEngine;

    /// <summary>
    /// Indices 0–4 are the gears that mCurrentGear moves between. Index 5 is a fixed final drive
    /// ratio that ComputeEngineRPM always multiplies in.
    /// </summary>
    private float[] mGearRatios = {3.163f, 1.888f, 1.333f, 1.000f, 0.814f, 4.300f};
    private int mCurrentGear = 1;
    private bool mIsReversing;
    private float mTimer;
    private bool mIsRacing;
    private bool mHasFinished;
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
        base.OnResetGame();
        mTimer = 0f;
        mIsRacing = false;
        mHasFinished = false;
        mVictoryScreen.SetActive(false);
        // Assumes exactly four colliders, in the Wheel enum order.
        for(int i = 0; i < 4; ++i)
        {
            WheelCollider wheel = WheelColliders[i];
            wheel.ResetSprungMasses();
            wheel.attachedRigidbody.angularVelocity = Vector3.zero;
            wheel.attachedRigidbody.velocity = Vector3.zero;
            wheel.steerAngle = 0f;
            wheel.brakeTorque = 0f;
            wheel.motorTorque = 0f;
        }
    }

    /// <summary>
    /// Averages the drive wheels' rpm and multiplies by the final drive and the current gear ratio.
    /// For example, 300 wheel rpm in gear 1 gives 300 × 4.3 × 1.888 ≈ 2435 RPM.
    /// </summary>
    private float ComputeEngineRPM()
    {
        float gearRatio = mGearRatios[mCurrentGear];
        float driveWheelRPMAverage = 0f;
        foreach(int wheelIndex in DriveWheels)
        {
            driveWheelRPMAverage += WheelColliders[wheelIndex].rpm;
        }
        driveWheelRPMAverage /= DriveWheels.Length;

        return driveWheelRPMAverage * mGearRatios[5] * gearRatio;
    }
    void FixedUpdate()
    {
        if (mIsRacing && !mHasFinished)
        {
            mTimer += Time.fixedDeltaTime;
        }
        float engineRPM = ComputeEngineRPM();
        // Shifts at most one gear per step, up above 6000 RPM and down below 2000, keeping the
        // gear within 0–4.
        if(engineRPM > 6000f && mCurrentGear < 4)
        {
            ++mCurrentGear;
        }
        if(engineRPM < 2000f && mCurrentGear > 0)
        {
            --mCurrentGear;
        }
        // Recomputed so pitch and torque use the new gear. Upshifting at 6200 RPM from gear 1
        // gives 6200 × 1.333 / 1.888 ≈ 4377.
        engineRPM = ComputeEngineRPM();

        float maxRPM = 8000f;
        float NormalizedRPM = Mathf.Clamp(engineRPM, 1000f, maxRPM);
        // Clamped RPM maps to pitch 0.75–3.25. For example, 4500 RPM gives 0.75 + 2.5 × 0.5 = 2.0.
        AudioCarEngine.pitch = 0.75f + Mathf.Lerp(0f, 2.5f, (NormalizedRPM - 1000f) / (7000f));

        float throttleInput = Mathf.Clamp(InputManager.GetAxis("Throttle"), 0f, 1f);
        float brakeInput = Mathf.Clamp(InputManager.GetAxis("Brake"), 0f, 1f);
        float steerInput = Mathf.Clamp(InputManager.GetAxis("Horizontal"), -1f, 1f);
        float speed = mRigidBody.velocity.magnitude;
        // Direction only switches near standstill, so pressing brake while moving forward brakes
        // instead of reversing.
        if(speed < 0.5f)
        {
            if(throttleInput < 0.1f && brakeInput > 0.1f)
            {
                mIsReversing = true;
            }
            if(throttleInput > 0.1f && brakeInput < 0.1f)
            {
                mIsReversing = false;
            }
        }

        // In reverse the brake input drives and the throttle input brakes.
        if(mIsReversing)
        {
            float tmp = throttleInput;
            throttleInput = brakeInput;
            brakeInput = tmp;
        }

        float reverseMultiplier = (mIsReversing) ? -0.5f : 1f;
        // Lerp clamps its factor, so reverse torque runs from 4× at rest down to 1× from 6 units/s
        // upward. At 3 units/s it is 1000 × 2.5 × -0.5 = -1250.
        float motorTorque = MaximumEngineTorque * Mathf.Lerp(4f, 1f, speed / 6f) * reverseMultiplier;
        if(!mIsReversing)
        {
            // Forward torque comes from the curve over RPM/7000, which ignores the speed-based
            // formula above.
            motorTorque = EngineTorqueCurve.Evaluate(engineRPM / 7000f) * MaximumEngineTorque;
        }

        foreach(int wheelIndex in DriveWheels)
        {
            WheelColliders[wheelIndex].motorTorque = throttleInput * motorTorque;
        }

        foreach(int wheelIndex in BrakeWheels)
        {
            WheelColliders[wheelIndex].brakeTorque = brakeInput * MaximumBrakeTorque;
        }

        // Steering lock shrinks from 30° at rest to 15° at 20 units/s and above. At 10 units/s it
        // is 22.5°.
        float steeringAngle = Mathf.Lerp(MaximumSteeringAngle, MaximumSteeringAngleAtSpeed, speed / MaximumSteeringSpeed);
        foreach(int wheelIndex in SteerWheels)
        {
            WheelColliders[wheelIndex].steerAngle = steerInput * steeringAngle;
        }

        Vector3 tyrePosition = Vector3.zero;
        Quaternion tyreRotation = Quaternion.identity;
        // WheelObjects and WheelColliders must share indices so each mesh follows its own
        // collider's suspension and steering.
        for(int i = 0; i < 4; ++i)
        {
            WheelColliders[i].GetWorldPose(out tyrePosition, out tyreRotation);
            WheelObjects[i].transform.SetPositionAndRotation(tyrePosition, tyreRotation);
        }
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            QuitGame();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if("StartCheckpoint" == other.tag)
        {
            Debug.Log("Racing begins");
            // Re-entering the start trigger mid-race does not restart the timer.
            if(!mIsRacing)
            {
                mHasFinished = false;
                mIsRacing = true;
                mTimer = 0f;
            }
        }
        if("FinalCheckpoint" == other.tag)
        {
            Debug.Log("Racing ends");
            // The finish only counts after the start has been crossed, and the timer stops because
            // mHasFinished is set.
            if(mIsRacing)
            {
                mHasFinished = true;
                mIsRacing = false;
                mVictoryScreen.SetActive(true);
                mTimerText.text = "TIME: " + SecondsToDisplayString(mTimer);
            }
        }
    }

    /// <summary>
    /// Formats seconds as MM:SS.mmm, and returns dashes below zero or above 59 minutes. For
    /// example, 83.4567 rounds to 83457 ms, giving "01:23.457".
    /// </summary>
    public static string SecondsToDisplayString(float input)
    {
        if(input < 0f || input > (59f * 60f))
        {
            return "--:--.---";
        }
        int inputMilliseconds = Mathf.RoundToInt(input * 1000f);
        string output = "";

        int minutes;
        // Below one minute the minutes field is written as "00:".
        if(inputMilliseconds >= 60 * 1000)
        {
            minutes = inputMilliseconds / (60 * 1000);
            inputMilliseconds -= 60 * 1000 * minutes;
            if(minutes < 10)
            {
                output += "0";
            }
            output += minutes + ":";
        }
        else
        {
            output += "00:";
        }
        
        int seconds = inputMilliseconds / 1000;
        inputMilliseconds -= 1000 * seconds;
        if(seconds < 10)
        {
            output += "0";
        }
        output += seconds + ".";

        // Pads milliseconds to three digits, so 5 ms becomes "005".
        if(inputMilliseconds < 10)
        {
            output += "00";
        }
        else if(inputMilliseconds < 100)
        {
            output += "0";
        }
        output += inputMilliseconds;

        return output;
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
