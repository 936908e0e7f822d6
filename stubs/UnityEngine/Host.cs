// A stand-in for Unity: the host's part that the scripts rely on (time, input, the log, quitting)
// and what the example and the tests drive in Unity's place (the frame loop and its triggers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the scene's frames in Unity's order: Start once for each new script, FixedUpdate, the
    /// physics step, triggers, Update and LateUpdate.
    /// </summary>
    public static class Host
    {
        internal const BindingFlags kMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static List<GameObject> sObjects = new List<GameObject>();
        private static HashSet<Component> sStarted = new HashSet<Component>();
        private static List<(GameObject, Collider)> sTriggers = new List<(GameObject, Collider)>();

        /// <summary>
        /// Makes the object enter the trigger in the next frame's physics step.
        /// </summary>
        public static void EnterTrigger(GameObject gameObject, Collider trigger)
        {
            sTriggers.Add((gameObject, trigger));
        }

        public static void Frame()
        {
            foreach(Component component in Components())
            {
                if(component is Rigidbody body)
                {
                    body.torque = Vector3.zero;
                }
                if(sStarted.Add(component))
                {
                    Send(component, "Start");
                }
            }
            SendAll("FixedUpdate");
            foreach(Rigidbody body in Components().OfType<Rigidbody>())
            {
                body.transform.position += body.velocity * Time.fixedDeltaTime;
            }
            foreach((GameObject gameObject, Collider trigger) in sTriggers)
            {
                gameObject.SendMessage("OnTriggerEnter", trigger);
            }
            sTriggers.Clear();
            SendAll("Update");
            SendAll("LateUpdate");
            Input.sButtons.Clear();
            Input.sKeys.Clear();
        }

        /// <summary>
        /// Destroys every object and puts input, time and quitting back as they were at launch.
        /// </summary>
        public static void Unload()
        {
            foreach(GameObject gameObject in sObjects.ToArray())
            {
                GameObject.Destroy(gameObject);
            }
            sStarted.Clear();
            sTriggers.Clear();
            Input.sAxes.Clear();
            Input.mousePosition = Vector3.zero;
            Time.timeScale = 1f;
            Application.isQuitting = false;
        }

        private static List<Component> Components()
        {
            return sObjects.SelectMany(o => o.mComponents).ToList();
        }

        private static void SendAll(string methodName)
        {
            foreach(Component component in Components())
            {
                Send(component, methodName);
            }
        }

        internal static void Send(Component component, string methodName, object value = null)
        {
            MethodInfo method = FindMember(component.GetType(), type => type.GetMethod(methodName, kMembers));
            method?.Invoke(component, (method.GetParameters().Length == 0) ? null : new[] { value });
        }

        /// <summary>
        /// The first member that find gives on the type or its bases, so private members of base
        /// classes are found too.
        /// </summary>
        internal static T FindMember<T>(Type type, Func<Type, T> find) where T : class
        {
            for(; null != type; type = type.BaseType)
            {
                T member = find(type);
                if(null != member)
                {
                    return member;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Frame times in seconds; each frame runs one fixed step.
    /// </summary>
    public static class Time
    {
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
    }

    /// <summary>
    /// Input as the host holds it: axes keep their value until changed, buttons and keys are down
    /// for one frame, and unknown names read 0.
    /// </summary>
    public static class Input
    {
        internal static Dictionary<string, float> sAxes = new Dictionary<string, float>();
        internal static HashSet<string> sButtons = new HashSet<string>();
        internal static HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        public static void SetAxis(string axisName, float value)
        {
            sAxes[axisName] = value;
        }

        public static void PressButton(string buttonName)
        {
            sButtons.Add(buttonName);
        }

        public static void PressKey(KeyCode key)
        {
            sKeys.Add(key);
        }

        public static float GetAxis(string axisName)
        {
            return sAxes.GetValueOrDefault(axisName);
        }

        // No smoothing is applied here, so raw and smoothed axes read the same.
        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return sButtons.Contains(buttonName);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return sKeys.Contains(key);
        }
    }

    /// <summary>
    /// The keys that the scripts ask for.
    /// </summary>
    public enum KeyCode
    {
        Escape
    }

    /// <summary>
    /// The log, written to standard output.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Quitting marks the run as over; the host stops at the end of that frame.
    /// </summary>
    public static class Application
    {
        public static bool isQuitting;

        public static void Quit()
        {
            isQuitting = true;
        }
    }
}
