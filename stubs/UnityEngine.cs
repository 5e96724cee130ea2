// Stand-in for the Unity engine (namespace UnityEngine), which hosts the mod in the game and does
// not run here: just the members that the mod's scripts and the game's part call, in plain code.
// Transforms and component lookups keep real state; no physics, no rendering.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        // Angle in degrees between two directions.
        public static float Angle(Vector3 from, Vector3 to) {
            // A zero-length vector gives NaN here, whereas Unity's Vector3.Angle returns 0 for it.
            float cos = Dot(from, to) / (float)Math.Sqrt(Dot(from, from) * Dot(to, to));
            return (float)(Math.Acos(Mathf.Clamp(cos, -1f, 1f)) * 180.0 / Math.PI);
        }

        public override string ToString() { return string.Format("({0:F3}, {1:F3}, {2:F3})", x, y, z); }
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // Degrees; applied about z, then x, then y, as Unity does.
        public static Quaternion Euler(float x, float y, float z) {
            return AngleAxis(y, 0, 1, 0) * AngleAxis(x, 1, 0, 0) * AngleAxis(z, 0, 0, 1);
        }

        static Quaternion AngleAxis(float degrees, float ax, float ay, float az) {
            double half = degrees * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        internal Quaternion Inverse() { return new Quaternion(-x, -y, -z, w); }

        public static Quaternion operator *(Quaternion a, Quaternion b) {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * q.Inverse();
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf {
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }

        public static float MoveTowards(float current, float target, float maxDelta) {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }

        public static float InverseLerp(float a, float b, float value) {
            if (a == b) return 0f;
            return Clamp((value - a) / (b - a), 0f, 1f);
        }
    }

    /// <summary>
    /// In Unity deltaTime is read-only and measured each frame. Here it is a writable field fixed
    /// at 1/90 s, so n frames always count as n/90 s.
    /// </summary>
    public static class Time {
        // Seconds of the current frame; the host sets it.
        public static float deltaTime = 1f / 90f;
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Random {
        static readonly System.Random s_random = new System.Random();

        public static float value { get { return (float)s_random.NextDouble(); } }

        public static Vector3 insideUnitSphere { get { return onUnitSphere * value; } }

        public static Vector3 onUnitSphere {
            get {
                Vector3 v = new Vector3(value - 0.5f, value - 0.5f, value - 0.5f);
                float length = (float)Math.Sqrt(Vector3.Dot(v, v));
                return length < 1e-6f ? Vector3.up : v * (1f / length);
            }
        }
    }

    public enum ForceMode { VelocityChange }

    public class Object {
        public string name;
        public bool destroyed;

        /// <summary>
        /// This only sets a flag. Unity destroys the object at the end of the frame and has no
        /// destroyed field.
        /// </summary>
        public static void Destroy(Object obj) {
            obj.destroyed = true;
        }

        // A new GameObject with a copy of each of the original's components.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            // Only the root's components are copied, not child objects, whereas Unity's
            // Instantiate copies the whole hierarchy.
            GameObject copy = new GameObject(original.name);
            foreach (Component component in original.components) {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object {
        /// <summary>
        /// The Transform is not in this list, so GetComponent&lt;Transform&gt;() returns null here,
        /// unlike Unity.
        /// </summary>
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component {
            foreach (Component component in components) {
                if (component is T) return (T)component;
            }
            return null;
        }
    }

    public class Component : Object {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>() where T : Component {
            for (Transform t = transform; t != null; t = t.parent) {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component {
            List<T> found = new List<T>();
            AddInChildren(transform, found);
            return found.ToArray();
        }

        static void AddInChildren<T>(Transform t, List<T> found) where T : Component {
            foreach (Component component in t.gameObject.components) {
                if (component is T) found.Add((T)component);
            }
            foreach (Transform child in t.children) {
                AddInChildren(child, found);
            }
        }

        // Calls the method of that name, public or not, on every component of this GameObject.
        public void SendMessage(string methodName, object value = null) {
            // When no component has the method, nothing happens. Unity by default logs an error
            // for a message with no receiver.
            foreach (Component component in gameObject.components.ToArray()) {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null) {
                    method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
                }
            }
        }
    }

    public class MonoBehaviour : Component {
    }

    public class Collider : Component {
        public bool enabled = true;
    }

    public class Rigidbody : Component {
        public Vector3 velocity;
        public Vector3 angularVelocity;

        public void AddForce(Vector3 force, ForceMode mode) {
            velocity += force;
        }

        public void AddTorque(Vector3 torque, ForceMode mode) {
            angularVelocity += torque;
        }
    }

    public class Transform : Component {
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        Quaternion m_localRotation = Quaternion.identity;

        public Transform parent {
            get { return m_parent; }
            set {
                if (m_parent != null) m_parent.children.Remove(this);
                m_parent = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 position {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : m_parent.rotation.Inverse() * value; }
        }

        public Vector3 forward { get { return rotation * new Vector3(0f, 0f, 1f); } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * new Vector3(1f, 0f, 0f); } }

        public Vector3 TransformPoint(Vector3 point) {
            return position + rotation * point;
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            return rotation.Inverse() * (point - position);
        }
    }
}
