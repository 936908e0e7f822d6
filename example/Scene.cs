/*
 * Builds either scene from the game's scripts and then turns lines of words into frames. Each
 * script's serialized fields are passed as an anonymous object, whose property names AddComponent
 * matches to fields before Awake runs. DuneBuggy and SphereBuggy create what differs between the
 * scenes and end in Finish, which adds the camera, managers and checkpoints; Finish needs Buggy
 * already set, since the camera gets it as its target. Frame applies each word as wheel rpm,
 * velocity, an axis, a trigger, a key or a button, runs Host.Frame and reports positions plus
 * engine or torque values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for one of the game's two scenes: builds it from the scripts with their
/// serialized fields set, and runs a frame for each line of input words.
/// </summary>
public class Scene
{
    public GameObject Buggy;
    // The rigidbody that carries the buggy: its own, or the sphere it rolls.
    public Rigidbody Driven;
    public Camera Camera;
    /// <summary>
    /// Empty by default, so an rpm word does nothing in the sphere scene, which adds no wheels.
    /// </summary>
    public WheelCollider[] Wheels = new WheelCollider[0];
    public GameObject[] WheelMeshes;
    /// <summary>
    /// This field and the next two stay null in the sphere scene, which is why Frame checks Engine
    /// and VictoryScreen before using them.
    /// </summary>
    public GameObject VictoryScreen;
    public Text TimerText;
    public AudioSource Engine;
    public ResetManager ResetManager;
    private List<Collider> mCheckpoints = new List<Collider>();
    private int mFrame;

    public static Scene DuneBuggy()
    {
        Scene scene = new Scene();
        scene.Buggy = new GameObject("DuneBuggy");
        scene.Driven = scene.Buggy.AddComponent<Rigidbody>();
        Child("center_of_mass", scene.Buggy).transform.localPosition = new Vector3(0, -0.5f, 0);
        scene.Wheels = new WheelCollider[4];
        scene.WheelMeshes = new GameObject[4];
        // Front left, front right, rear left, rear right, as the Wheel enum orders them.
        for(int i = 0; i < 4; ++i)
        {
            // i = 0 gives (-1, 0, 1.5), i = 1 gives (1, 0, 1.5), i = 2 gives (-1, 0, -1.5) and i =
            // 3 gives (1, 0, -1.5), all in the buggy's local space.
            Vector3 position = new Vector3((i % 2 == 0) ? -1f : 1f, 0, (i < 2) ? 1.5f : -1.5f);
            scene.Wheels[i] = Child("WheelCollider" + i, scene.Buggy).AddComponent<WheelCollider>();
            scene.Wheels[i].transform.localPosition = position;
            scene.WheelMeshes[i] = Child("WheelMesh" + i, scene.Buggy);
        }
        scene.VictoryScreen = new GameObject("VictoryScreen");
        scene.VictoryScreen.SetActive(false);
        scene.TimerText = Child("TimerText", scene.VictoryScreen).AddComponent<Text>();
        scene.Engine = scene.Buggy.AddComponent<AudioSource>();
        // Evaluate is straight between keys and flat past them, so 0.348 gives 0.5 + 0.5 × 0.348 /
        // 0.6 ≈ 0.79, and anything past 1.1 gives 0.6.
        AnimationCurve torqueCurve = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.6f, 1f), new Keyframe(1.1f, 0.6f));
        // Each property name must match a field on DuneBuggy or one of its bases, or AddComponent
        // throws; the values are in place before Awake.
        scene.Buggy.AddComponent<DuneBuggy>(new { EngineTorqueCurve = torqueCurve, WheelObjects = scene.WheelMeshes, WheelColliders = scene.Wheels,
            mVictoryScreen = scene.VictoryScreen, mTimerText = scene.TimerText, AudioCarEngine = scene.Engine });
        return scene.Finish(false);
    }

    public static Scene SphereBuggy()
    {
        Scene scene = new Scene();
        GameObject sphere = new GameObject("Sphere");
        // Driven is the sphere's body, not the buggy's, so speed words move the sphere along the
        // buggy's forward.
        scene.Driven = sphere.AddComponent<Rigidbody>();
        sphere.AddComponent<ResetablePhysicsObject>();
        scene.Buggy = new GameObject("SphereBuggy");
        scene.Buggy.AddComponent<SphereBuggy>(new { SphereRigidbody = scene.Driven });
        return scene.Finish(true);
    }

    /// <summary>
    /// Adds what both scenes share: the camera on its rig, the managers and the checkpoints.
    /// </summary>
    private Scene Finish(bool sphereBuggy)
    {
        // The camera script sits on a child of CameraRig, so the rig and the camera keep separate
        // transforms.
        Camera = Child("Camera", new GameObject("CameraRig")).AddComponent<Camera>(new { Target = Buggy, SphereBuggy = sphereBuggy });
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<InputManager>(new {
            KeyboardRetryActionTexture = Blank("Keyboard_Retry"), KeyboardAcceptActionTexture = Blank("Keyboard_Accept"),
            KeyboardCancelActionTexture = Blank("Keyboard_Cancel"), KeyboardPauseActionTexture = Blank("Keyboard_Pause"),
            XboxRetryActionTexture = Blank("Xbox_Retry"), XboxAcceptActionTexture = Blank("Xbox_Accept"),
            XboxCancelActionTexture = Blank("Xbox_Cancel"), XboxPauseActionTexture = Blank("Xbox_Pause") });
        ResetManager = managers.AddComponent<ResetManager>();
        foreach(string tag in new[] { "StartCheckpoint", "FinalCheckpoint" })
        {
            // The tag equals the name, so a word such as FinalCheckpoint finds its collider; a
            // word ending in Checkpoint that matches neither tag passes null to OnTriggerEnter.
            GameObject checkpoint = new GameObject(tag) { tag = tag };
            mCheckpoints.Add(checkpoint.AddComponent<Collider>());
        }
        return this;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    private static Texture Blank(string name)
    {
        return new Texture { name = name };
    }

    /// <summary>
    /// Runs one frame with the line's input and what a physics engine would have set, and tells
    /// what the frame left.
    /// </summary>
    public string Frame(string line)
    {
        // Empty entries are dropped, so an empty line runs a frame with no input; words apply left
        // to right, so a later word overrides an earlier one.
        foreach(string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] pair = word.Split('=');
            // A word with no = or with more than one gets 0; a value that float.Parse cannot read
            // in invariant format throws.
            float value = (pair.Length == 2) ? float.Parse(pair[1], CultureInfo.InvariantCulture) : 0f;
            if(pair[0] == "rpm")
            {
                Array.ForEach(Wheels, wheel => wheel.rpm = value);
            }
            else if(pair[0] == "speed")
            {
                // With forward at +z, speed=10 gives a velocity of (0, 0, 10), which the host's
                // physics step turns into 0.2 units per frame.
                Driven.velocity = Buggy.transform.forward * value;
            }
            else if(pair.Length == 2)
            {
                Input.SetAxis(pair[0], value);
            }
            else if(word.EndsWith("Checkpoint"))
            {
                Host.EnterTrigger(Buggy, mCheckpoints.Find(checkpoint => checkpoint.tag == word));
            }
            else if(word == "Escape")
            {
                Input.PressKey(KeyCode.Escape);
            }
            else
            {
                Input.PressButton(word);
            }
        }
        Host.Frame();

        string output = FormattableString.Invariant($"{++mFrame} buggy {Buggy.transform.position} camera {Camera.transform.position}");
        if(null != Engine)
        {
            output += FormattableString.Invariant($" pitch {Engine.pitch:F3} motor {Wheels[2].motorTorque:F1} brake {Wheels[2].brakeTorque:F1} steer {Wheels[0].steerAngle:F1}");
        }
        else
        {
            // Host.Frame zeroes every rigidbody's torque as the frame begins, so this shows only
            // what was added during this frame.
            output += $" forward {Buggy.transform.forward} torque {Driven.torque}";
        }
        return (null != VictoryScreen && VictoryScreen.activeSelf) ? output + " " + TimerText.text : output;
    }
}
