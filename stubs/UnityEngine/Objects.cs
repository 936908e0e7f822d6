// A stand-in for Unity: the scene's objects and components that the game's scripts use, without
// a physics engine, renderer or audio.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A named object in the scene that holds a transform and components.
    /// </summary>
    public class GameObject
    {
        public string name;
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> mComponents = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            Host.sObjects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Adds a component the way loading a scene does: its serialized fields are set from the
        /// properties of fields, then it gets Awake.
        /// </summary>
        public T AddComponent<T>(object fields = null) where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            foreach(var property in (fields ?? new object()).GetType().GetProperties())
            {
                Host.FindMember(typeof(T), type => type.GetField(property.Name, Host.kMembers)).SetValue(component, property.GetValue(fields));
            }
            mComponents.Add(component);
            Host.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach(Component component in mComponents)
            {
                if(component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the named method on each of this object's scripts that has one, private or
        /// inherited, with the argument when the method takes one.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach(Component component in mComponents.ToArray())
            {
                Host.Send(component, methodName, value);
            }
        }

        public static void Destroy(GameObject gameObject)
        {
            gameObject.SendMessage("OnDestroy");
            Host.sObjects.Remove(gameObject);
        }
    }

    /// <summary>
    /// A part of a GameObject.
    /// </summary>
    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    /// <summary>
    /// The base of the game's scripts, which the host calls by their method names.
    /// </summary>
    public class MonoBehaviour : Component
    {
    }

    /// <summary>
    /// Position and rotation, kept relative to the parent so that children move with it.
    /// </summary>
    public class Transform
    {
        public readonly GameObject gameObject;
        public Transform parent;
        public Vector3 localPosition;
        private Quaternion mLocalRotation = Quaternion.identity;

        internal Transform(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public Vector3 position
        {
            get => (null == parent) ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = (null == parent) ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => (null == parent) ? mLocalRotation : parent.rotation * mLocalRotation;
            set => mLocalRotation = (null == parent) ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public void LookAt(Transform target)
        {
            rotation = Quaternion.LookRotation(target.position - position);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// The direct child with the given name, or null.
        /// </summary>
        public Transform Find(string name)
        {
            GameObject child = Host.sObjects.Find(o => o.transform.parent == this && o.name == name);
            return child?.transform;
        }
    }

    /// <summary>
    /// Which axes a rotation is about; the scripts only turn in world axes.
    /// </summary>
    public enum Space
    {
        World
    }

    /// <summary>
    /// A body that the host's physics step moves by its velocity; torque is only summed, for the
    /// host to show.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 centerOfMass;
        // The torque added since the last frame began.
        public Vector3 torque;

        public void AddTorque(Vector3 value)
        {
            torque += value;
        }
    }

    /// <summary>
    /// A trigger or contact volume; its shape is left to the host.
    /// </summary>
    public class Collider : Component
    {
        /// <summary>
        /// The rigidbody on this object or the nearest parent that has one.
        /// </summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for(Transform t = transform; null != t; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if(null != body)
                    {
                        return body;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// A wheel that takes motor, brake and steering input; its rpm is set by the host.
    /// </summary>
    public class WheelCollider : Collider
    {
        public float motorTorque;
        public float brakeTorque;
        public float steerAngle;
        public float rpm;

        public void ResetSprungMasses()
        {
            // There is no suspension here to recompute.
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.AngleAxis(steerAngle, Vector3.up);
        }
    }

    /// <summary>
    /// A sound source; only its pitch is kept.
    /// </summary>
    public class AudioSource : Component
    {
        public float pitch = 1f;
    }

    /// <summary>
    /// A placeholder image that has only a name.
    /// </summary>
    public class Texture
    {
        public string name;
    }

    /// <summary>
    /// One point of an AnimationCurve.
    /// </summary>
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>
    /// A curve through its keys, straight between them and flat beyond the ends.
    /// </summary>
    public class AnimationCurve
    {
        private Keyframe[] mKeys;

        public AnimationCurve(params Keyframe[] keys)
        {
            mKeys = keys;
        }

        public float Evaluate(float time)
        {
            if(time <= mKeys[0].time)
            {
                return mKeys[0].value;
            }
            for(int i = 1; i < mKeys.Length; ++i)
            {
                if(time <= mKeys[i].time)
                {
                    Keyframe a = mKeys[i - 1];
                    Keyframe b = mKeys[i];
                    return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
                }
            }
            return mKeys[mKeys.Length - 1].value;
        }
    }

    /// <summary>
    /// Marks a private field that the scene sets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    /// <summary>
    /// Names a component that a script expects on its object; the scene adds it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A label on screen; only its text is kept.
    /// </summary>
    public class Text : Component
    {
        public string text = "";
    }
}
