/*
 * Runs both scenes through Scene's Frame, as the program does. It asserts on the objects Scene
 * exposes, on the scripts' static helpers and on one private field read by reflection. Expected
 * numbers follow from the host's 0.02 s frame and from axes that persist, so an axis set in one
 * line still holds in later lines until a word changes it. Dispose unloads the host after each
 * test, so nothing carries over.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The scripts and the stand-in keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the scenes that the example builds, frame by frame as the program does, and checks what
/// each job of the game leaves behind.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit disposes each test's own instance after the test; without Unload, the next scene's
    /// frames would also run the previous scene's objects.
    /// </summary>
    public void Dispose()
    {
        Host.Unload();
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");
    }

    /// <summary>
    /// Reads the private mCameraShake field; if that field is renamed, GetField returns null and
    /// the test throws instead of failing an assertion.
    /// </summary>
    private static float CameraShake(Camera camera)
    {
        return (float)typeof(Camera).GetField("mCameraShake", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(camera);
    }

    [Fact]
    public void CameraChasesBehindTheBuggysForward()
    {
        Scene scene = Scene.DuneBuggy();
        // AngleAxis(90, up) turns forward (0, 0, 1) into (1, 0, 0).
        scene.Buggy.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
        scene.Frame("");
        // From 5 above and 5 behind, a fifth of the way to 6 behind the buggy's forward (+x) and 2 up.
        Near(new Vector3(-1.2f, 4.4f, -4f), scene.Camera.transform.position);
        Transform camera = scene.Camera.transform;
        Near((scene.Buggy.transform.position - camera.position).normalized, camera.forward);
    }

    [Fact]
    public void CameraChasesBehindTheSpheresVelocity()
    {
        Scene scene = Scene.SphereBuggy();
        // With no velocity, the asserted point is a fifth of the way from (0, 5, -5) to (0,
        // 6.2426, -4.2426), which is 6 back along the camera-to-buggy bearing (0, -0.7071, 0.7071)
        // and 2 up.
        scene.Frame("");
        // Standing still, it keeps its bearing from (0, 5, -5) toward the buggy.
        Near(new Vector3(0f, 5.2485f, -4.8485f), scene.Camera.transform.position);
        scene.Driven.velocity = new Vector3(3f, 0f, 0f);
        scene.Frame("");
        // Solving back, the point is a fifth of the way from the last one to (-6, 2, 0), which is
        // six behind along the +x velocity and 2 up.
        Near(new Vector3(-1.2f, 4.5988f, -3.8788f), scene.Camera.transform.position);
    }

    [Fact]
    public void CameraShakeMovesTheRigAndDecays()
    {
        Scene scene = Scene.DuneBuggy();
        scene.Frame("");
        Transform rig = scene.Camera.transform.parent;
        scene.Camera.Shake(Camera.ShakeIntensity.Medium, scene.Camera.transform.position);
        Assert.Equal(0.32f, CameraShake(scene.Camera), 4);
        scene.Frame("");
        Vector3 shaken = rig.localPosition;
        // The lower bound proves the rig moved; the upper bound keeps the offset within the shake
        // amount.
        Assert.InRange(shaken.magnitude, 1e-6f, 0.32f);
        // One 0.02 s frame takes 0.04 off the shake.
        Assert.Equal(0.28f, CameraShake(scene.Camera), 4);
        // With time stopped, neither the rig offset nor the shake changes.
        Time.timeScale = 0f;
        scene.Frame("");
        Near(shaken, rig.localPosition);
        Assert.Equal(0.28f, CameraShake(scene.Camera), 4);
        Time.timeScale = 1f;
        // At 0.04 a frame, 0.28 runs out after seven frames; nine frames are run before the rig
        // must be back at zero.
        for(int i = 0; i < 9; ++i)
        {
            scene.Frame("");
        }
        Near(Vector3.zero, rig.localPosition);
    }

    [Fact]
    public void ShakeFadesFromTenToTwentyFiveUnitsAndCapsAtPointFour()
    {
        Camera camera = Scene.DuneBuggy().Camera;
        camera.OnResetGame();
        Vector3 position = camera.transform.position;
        // 17.5 is midway through the fade from 10 to 25 named by the test.
        camera.Shake(Camera.ShakeIntensity.Light, position + new Vector3(0f, 0f, 17.5f));
        Assert.Equal(0.12f, CameraShake(camera), 4);
        camera.OnResetGame();
        camera.Shake(Camera.ShakeIntensity.Heavy, position + new Vector3(10f, 0f, 0f));
        Assert.Equal(0.4f, CameraShake(camera), 4);
        // A second Heavy shake on top of 0.4 stays at the cap.
        camera.Shake(Camera.ShakeIntensity.Heavy, position);
        Assert.Equal(0.4f, CameraShake(camera), 4);
        camera.OnResetGame();
        camera.Shake(Camera.ShakeIntensity.Heavy, position + new Vector3(0f, 25f, 0f));
        Assert.Equal(0f, CameraShake(camera), 4);
    }

    [Fact]
    public void EngineRpmShiftsUpAndSetsThePitch()
    {
        Scene scene = Scene.DuneBuggy();
        // The expected pitch takes 1000 off the engine RPM: 4059.2 - 1000 = 3059.2, so 0.75 + 2.5
        // × 3059.2 / 7000 ≈ 1.843.
        scene.Frame("rpm=500");
        // 500 x 4.3 x 1.888 = 4059 RPM in gear 1.
        Assert.Equal(0.75f + 2.5f * 3059.2f / 7000f, scene.Engine.pitch, 3);
        scene.Frame("rpm=800");
        // 6495 RPM shifts to gear 2: 800 x 4.3 x 1.333 = 4585.
        Assert.Equal(0.75f + 2.5f * 3585.5f / 7000f, scene.Engine.pitch, 3);
    }

    [Fact]
    public void GearboxStaysWithinGearsZeroToFour()
    {
        Scene scene = Scene.DuneBuggy();
        // Six frames each way leave room to reach either end; the asserts show the box stops at
        // ratio 0.814 on top and at gear 0 below.
        for(int i = 0; i < 6; ++i)
        {
            scene.Frame("rpm=2000");
        }
        // Top gear 0.814: 2000 x 4.3 x 0.814 = 7000 RPM, and no shift into the final drive ratio.
        Assert.Equal(0.75f + 2.5f * 6000.4f / 7000f, scene.Engine.pitch, 3);
        for(int i = 0; i < 6; ++i)
        {
            scene.Frame("rpm=100");
        }
        // Gear 0 at 1360 RPM stays in gear 0 although it is under 2000.
        Assert.Equal(0.75f + 2.5f * 360.09f / 7000f, scene.Engine.pitch, 3);
    }

    [Fact]
    public void DuneBuggyDrivesBrakesSteersAndReverses()
    {
        Scene scene = Scene.DuneBuggy();
        // rpm=300 in gear 1 is 300 × 4.3 × 1.888 ≈ 2435 engine RPM, the figure the next comment
        // uses.
        scene.Frame("Windows_Keyboard_Throttle=1 Windows_Keyboard_Horizontal=1 rpm=300");
        // The curve at 2435 / 7000 RPM gives 0.79 of the maximum torque, on the rear wheels only.
        Assert.Equal(789.94f, scene.Wheels[2].motorTorque, 1);
        Assert.Equal(789.94f, scene.Wheels[3].motorTorque, 1);
        Assert.Equal(0f, scene.Wheels[0].motorTorque);
        // Full right at standstill steers the front wheels 30 degrees and leaves the rear wheels
        // straight.
        Assert.Equal(30f, scene.Wheels[1].steerAngle);
        Assert.Equal(0f, scene.Wheels[2].steerAngle);
        // With the buggy at the origin, mesh 0 sits at its collider's local position.
        Near(new Vector3(-1f, 0f, 1.5f), scene.WheelMeshes[0].transform.position);

        scene.Frame("Windows_Keyboard_Throttle=0 Windows_Keyboard_Brake=1 Windows_Keyboard_Horizontal=-1 speed=10");
        // Braking puts 2000 on the rear wheels only and takes the motor off.
        Assert.Equal(2000f, scene.Wheels[3].brakeTorque);
        Assert.Equal(0f, scene.Wheels[0].brakeTorque);
        Assert.Equal(0f, scene.Wheels[2].motorTorque);
        // Halfway to speed 20 the lock is 22.5 degrees, and the mesh turns with its collider.
        Assert.Equal(-22.5f, scene.Wheels[0].steerAngle, 3);
        Near(Quaternion.AngleAxis(-22.5f, Vector3.up) * Vector3.forward, scene.WheelMeshes[0].transform.forward);

        // The brake axis is still 1 from the last line, so at speed 0 the rear wheels drive
        // backwards at -2000 with no brake.
        scene.Frame("speed=0");
        Assert.Equal(-2000f, scene.Wheels[2].motorTorque);
        Assert.Equal(0f, scene.Wheels[2].brakeTorque);
        scene.Frame("speed=3");
        Assert.Equal(-1250f, scene.Wheels[2].motorTorque);
        scene.Frame("speed=0 Windows_Keyboard_Throttle=1 Windows_Keyboard_Brake=0");
        Assert.True(scene.Wheels[2].motorTorque > 0f);
    }

    [Fact]
    public void ReverseIsChosenOnlyBelowSpeedHalf()
    {
        Scene scene = Scene.DuneBuggy();
        // Start stops the buggy, so the speed is set from the second frame on.
        scene.Frame("");
        // At 0.6, just over the 0.5 named by the test, brake means braking.
        scene.Frame("Windows_Keyboard_Brake=1 speed=0.6");
        Assert.Equal(0f, scene.Wheels[2].motorTorque);
        Assert.Equal(2000f, scene.Wheels[2].brakeTorque);
        scene.Frame("speed=0.4");
        Assert.True(scene.Wheels[2].motorTorque < 0f);
        // Throttle alone at 0.6 does not leave reverse: it brakes.
        scene.Frame("Windows_Keyboard_Brake=0 Windows_Keyboard_Throttle=1 speed=0.6");
        Assert.Equal(2000f, scene.Wheels[2].brakeTorque);
    }

    [Fact]
    public void RaceTimerRunsFromStartToFinalCheckpoint()
    {
        // Start is entered in frame 1 and the finish in frame 6: five 0.02 s frames give 0.100 s.
        Scene scene = Scene.DuneBuggy();
        scene.Frame("StartCheckpoint");
        scene.Frame("");
        scene.Frame("");
        scene.Frame("");
        // Re-entering the start keeps the timer running.
        scene.Frame("StartCheckpoint");
        Assert.False(scene.VictoryScreen.activeSelf);
        string line = scene.Frame("FinalCheckpoint");
        Assert.True(scene.VictoryScreen.activeSelf);
        Assert.Equal("TIME: 00:00.100", scene.TimerText.text);
        // The screen is active, so the line Frame returns ends with the timer text.
        Assert.EndsWith("TIME: 00:00.100", line);
    }

    [Fact]
    public void SecondsShowAsMinutesSecondsAndMilliseconds()
    {
        Assert.Equal("01:15.500", DuneBuggy.SecondsToDisplayString(75.5f));
        // 59.9996 rounds to a whole minute rather than showing 60 seconds.
        Assert.Equal("01:00.000", DuneBuggy.SecondsToDisplayString(59.9996f));
        Assert.Equal("00:05.007", DuneBuggy.SecondsToDisplayString(5.007f));
        Assert.Equal("12:03.050", DuneBuggy.SecondsToDisplayString(723.05f));
        Assert.Equal("--:--.---", DuneBuggy.SecondsToDisplayString(-0.5f));
        Assert.Equal("--:--.---", DuneBuggy.SecondsToDisplayString(59f * 60f + 1f));
    }

    [Fact]
    public void EscapeQuitsTheProgram()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Three input lines: the empty one runs frame 1, Escape runs frame 2 and quits, so the
        // loop stops before reading rpm=100.
        Console.SetIn(new StringReader("\nEscape\nrpm=100\n"));
        Console.SetOut(output);
        try
        {
            Program.Main(new string[0]);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.True(Application.isQuitting);
        Assert.StartsWith("2 buggy", output.ToString().Trim().Split('\n')[^1]);
    }

    [Fact]
    public void SphereBuggySteersRollsAndFollowsTheSphere()
    {
        Scene scene = Scene.SphereBuggy();
        scene.Frame("Windows_Keyboard_Throttle=1 Windows_Keyboard_Horizontal=1");
        // 90 degrees a second for 0.02 s, then 4 x 1000 about the turned right axis.
        Vector3 right = Quaternion.AngleAxis(1.8f, Vector3.up) * Vector3.right;
        Near(right, scene.Buggy.transform.right);
        Near(right * 4000f, scene.Driven.torque);
        scene.Frame("Windows_Keyboard_Horizontal=0 speed=3");
        Near(right * 2500f, scene.Driven.torque);
        // Moving the sphere must carry the buggy with it, as the next assert checks.
        scene.Driven.transform.position = new Vector3(5f, 0f, 0f);
        scene.Frame("Windows_Keyboard_Throttle=0 Windows_Keyboard_Brake=1");
        Near(right * -2000f, scene.Driven.torque);
        Near(new Vector3(5f, 0f, 0f), scene.Buggy.transform.position);
        // Brake alone near standstill reverses: half of 3.8 x 1000 at speed 0.4.
        scene.Frame("speed=0.4");
        Near(right * -1900f, scene.Driven.torque);
        // Throttle while reversing brakes against the reverse.
        scene.Frame("Windows_Keyboard_Brake=0 Windows_Keyboard_Throttle=1 speed=-3");
        Near(right * 2000f, scene.Driven.torque);
    }

    [Fact]
    public void InputFollowsTheDeviceLastUsed()
    {
        Scene scene = Scene.DuneBuggy();
        scene.Frame("Windows_Xbox_Throttle=1 rpm=300");
        Assert.True(scene.Wheels[2].motorTorque > 0f);
        // A keyboard button switches to the keyboard, whose throttle axis is 0, so the motor
        // stops.
        scene.Frame("Windows_Keyboard_Submit");
        Assert.Equal(0f, scene.Wheels[2].motorTorque);
        // Pressed outside a frame, the Xbox button is seen by GetButtonDown, and the Xbox throttle
        // axis, still 1 from the first line, is what both axis reads return.
        Input.PressButton("Windows_Xbox_Submit");
        Assert.True(InputManager.GetButtonDown("Submit"));
        Assert.Equal(1f, InputManager.GetAxis("Throttle"));
        Assert.Equal(1f, InputManager.GetAxisRaw("Throttle"));
        // The frame clears the pressed button; the mouse then moves √(3² + 4.1²) ≈ 5.08 pixels
        // from the origin.
        scene.Frame("");
        // A mouse move over 4 pixels counts as the keyboard.
        Input.mousePosition = new Vector3(3f, 4.1f, 0f);
        scene.Frame("");
        Assert.Equal("Windows_Keyboard_Throttle", InputManager.ActionName("Throttle"));
        InputManager.instance = null;
        Assert.Equal("Windows_Keyboard_Brake", InputManager.ActionName("Brake"));
    }

    [Fact]
    public void KeyboardWinsATieAndInterfaceNamesHaveNoDevice()
    {
        Scene scene = Scene.DuneBuggy();
        scene.Frame("Windows_Xbox_Horizontal=1");
        // Both change before the next check.
        Input.SetAxis("Windows_Xbox_Brake", 1f);
        Input.SetAxis("Windows_Keyboard_Brake", 1f);
        Assert.Equal("Windows_Keyboard_Brake", InputManager.ActionName("Brake"));
        Assert.Equal("Windows_InterfaceAccept", InputManager.ActionName("InterfaceAccept"));
        scene.Frame("Windows_Xbox_Pause");
        Assert.Equal("Windows_Xbox_Brake", InputManager.ActionName("Brake"));
        Assert.Equal("Windows_InterfaceAccept", InputManager.ActionName("InterfaceAccept"));
    }

    [Fact]
    public void IconsAreThoseOfTheDeviceInUse()
    {
        Scene scene = Scene.DuneBuggy();
        scene.Frame("");
        // Each action's texture name must be the device prefix plus the enum name, as Finish named
        // them.
        foreach(InputManager.InputAction action in Enum.GetValues<InputManager.InputAction>())
        {
            Assert.Equal("Keyboard_" + action, InputManager.GetIconTextureOf(action).name);
        }
        scene.Frame("Windows_Xbox_Pause");
        foreach(InputManager.InputAction action in Enum.GetValues<InputManager.InputAction>())
        {
            Assert.Equal("Xbox_" + action, InputManager.GetIconTextureOf(action).name);
        }
    }

    [Fact]
    public void ResetPutsTheRaceBackToItsStart()
    {
        Scene scene = Scene.DuneBuggy();
        scene.Frame("");
        // The asserted center of mass matches the center_of_mass child's local position.
        Near(new Vector3(0f, -0.5f, 0f), scene.Driven.centerOfMass);
        scene.Frame("StartCheckpoint Windows_Keyboard_Throttle=1 rpm=300 speed=5");
        // Rotation, center of mass and shake are disturbed, so the reset has each one to put back.
        scene.Buggy.transform.rotation = Quaternion.AngleAxis(30f, Vector3.up);
        scene.Driven.centerOfMass = Vector3.zero;
        scene.Camera.Shake(Camera.ShakeIntensity.Heavy, scene.Camera.transform.position);
        scene.Frame("Windows_Keyboard_Throttle=0 Windows_Keyboard_Reset");
        Near(Vector3.zero, scene.Buggy.transform.position);
        Near(Vector3.forward, scene.Buggy.transform.forward);
        Near(Vector3.zero, scene.Driven.velocity);
        Near(new Vector3(0f, -0.5f, 0f), scene.Driven.centerOfMass);
        Near(new Vector3(0f, 5f, -5f), scene.Camera.transform.position);
        Assert.Equal(0f, CameraShake(scene.Camera));
        // The race was cleared, so the final checkpoint shows nothing.
        scene.Frame("FinalCheckpoint");
        Assert.False(scene.VictoryScreen.activeSelf);

        scene.Frame("speed=5");
        // Destroy sends OnDestroy and drops the camera from the host's list, so frames no longer
        // update it; the reset must still return the buggy.
        GameObject.Destroy(scene.Camera.gameObject);
        Vector3 cameraPosition = scene.Camera.transform.position;
        scene.ResetManager.OnSilentlyResetGame();
        Near(Vector3.zero, scene.Buggy.transform.position);
        Near(cameraPosition, scene.Camera.transform.position);
    }
}
