// Stand-in for the Unity engine (UnityEngine): objects and components, the frame that runs Start
// and Update, coroutines, input, time, logging and the vector math that the game's scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        /// <summary>
        /// Destroying takes effect at once here, flags and OnDestroy included, unlike Unity, which
        /// defers destruction to the end of the frame; only a GameObject can be destroyed.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            obj.destroyed = true;
            foreach (Component component in obj.components)
            {
                component.destroyed = true;
                Component.live.Remove(component);
                component.Call("OnDestroy");
            }
        }

        // The engine finds its messages (Start, Update, OnDestroy) by name, private ones too.
        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform = new Transform();

        /// <summary>
        /// No Awake or OnEnable is called on adding, unlike Unity, which calls them at once.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Component.live.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal static List<Component> live = new List<Component>();
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        bool started;

        // One frame: Start once on each live behaviour before its first Update, then Update on each.
        public static void RunFrame()
        {
            MonoBehaviour[] behaviours = live.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => behaviour && !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => behaviour))
            {
                behaviour.Call("Update");
            }
        }

        // Runs the routine to its first yield at once, and on after each wait, in real time.
        public void StartCoroutine(IEnumerator routine)
        {
            // A yield of anything but WaitForSecondsRealtime ends the routine here, unlike Unity,
            // where null waits a frame; resumed steps run on a thread-pool thread, not in the
            // frame loop.
            if (this && routine.MoveNext() && routine.Current is WaitForSecondsRealtime wait)
            {
                Task.Delay(TimeSpan.FromSeconds(wait.seconds)).ContinueWith(_ => StartCoroutine(routine));
            }
        }
    }

    public class WaitForSecondsRealtime
    {
        public float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // Turns forward to the point, with up as near to worldUp as it goes.
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            N.Vector3 forward = N.Vector3.Normalize(worldPosition - position);
            N.Vector3 right = N.Vector3.Normalize(N.Vector3.Cross(worldUp, forward));
            N.Vector3 up = N.Vector3.Cross(forward, right);
            rotation = new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(
                right.X, right.Y, right.Z, 0, up.X, up.Y, up.Z, 0, forward.X, forward.Y, forward.Z, 0, 0, 0, 0, 1)));
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// The first Camera component counts, with no check of the MainCamera tag that Unity
        /// requires.
        /// </summary>
        public static Camera main => live.OfType<Camera>().FirstOrDefault();
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);

        public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
        public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
        public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
        public static Vector3 operator -(Vector3 v) => -(N.Vector3)v;
        public static Vector3 operator *(Vector3 v, float d) => (N.Vector3)v * d;
        public static Vector3 operator *(float d, Vector3 v) => (N.Vector3)v * d;

        public static Vector3 Cross(Vector3 a, Vector3 b) => N.Vector3.Cross(a, b);

        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) =>
            vector - planeNormal * (N.Vector3.Dot(vector, planeNormal) / N.Vector3.Dot(planeNormal, planeNormal));

        public void Set(float x, float y, float z) => this = new Vector3(x, y, z);

        // A vector too short to have a direction becomes zero.
        public void Normalize() => this = ((N.Vector3)this).Length() > 1e-5f ? N.Vector3.Normalize(this) : new Vector3();

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        N.Quaternion value;

        internal Quaternion(N.Quaternion value)
        {
            this.value = value;
        }

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        // Degrees, turning about z, then x, then y.
        public static Quaternion Euler(Vector3 euler) => new Quaternion(N.Quaternion.CreateFromYawPitchRoll(
            euler.y * MathF.PI / 180, euler.x * MathF.PI / 180, euler.z * MathF.PI / 180));

        public static Vector3 operator *(Quaternion rotation, Vector3 point) => N.Vector3.Transform(point, rotation.value);
    }

    public static class Mathf
    {
        /// <summary>
        /// Math.Clamp throws when min exceeds max, unlike Unity's Mathf.Clamp.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    // What the host sets for each frame.
    public static class Input
    {
        public static Vector2 mousePositionDelta;
        public static Vector2 mouseScrollDelta;
        public static HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    }

    public enum KeyCode { W, A, S, D, Space, LeftShift }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
