// Stand-in for the Unity engine's object model and the engine classes that the scripts touch. Unity is
// an engine and is not rebuilt: this is a plain host that lets the scripts run. GameObjects hold
// components and send messages (Awake, Start, FixedUpdate, SendMessage) found by name; coroutines
// resume once a frame; Engine.RunFrame and Engine.NewScene stand for the engine's loop and for loading
// a scene. No rendering, input devices, animation clips, scaling or editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class GameObject
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public string name;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            scene.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // Activating wakes the behaviours that have not had their Awake yet.
        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            active = value;
            if (!wasActive && activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                {
                    behaviour.Awaken();
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Awaken();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Calls the method on every behaviour that has it, without the value where it takes none.
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, MonoBehaviour.Flags);
                if (method != null)
                {
                    method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
                    received = true;
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal static IEnumerable<T> Active<T>() => scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        // Setting a parent keeps the world position and rotation.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform = value;
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles => localRotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
    }

    public class MonoBehaviour : Component
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        bool awoken;
        bool started;

        internal void Awaken()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
        }

        internal void StartOnce()
        {
            if (!started)
            {
                started = true;
                Call("Start");
            }
        }

        internal void Call(string message) => GetType().GetMethod(message, Flags, Type.EmptyTypes)?.Invoke(this, null);

        // Runs the routine to its first yield now; the frame resumes it after that.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            if (routine.MoveNext())
            {
                running.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => running.Remove(routine);
    }

    public static class Engine
    {
        // One frame, one fixed step: Start where due, FixedUpdate, the physics step, then coroutines.
        public static void RunFrame()
        {
            IEnumerable<MonoBehaviour> behaviours = GameObject.Active<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.StartOnce();
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.Call("FixedUpdate");
            }
            Physics.Simulate();
            foreach (Coroutine coroutine in MonoBehaviour.running.ToList())
            {
                if (MonoBehaviour.running.Contains(coroutine) && !coroutine.routine.MoveNext())
                {
                    MonoBehaviour.running.Remove(coroutine);
                }
            }
        }

        // Empties the scene, as loading a new one does.
        public static void NewScene()
        {
            GameObject.scene.Clear();
            MonoBehaviour.running.Clear();
        }
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
    }

    public class Camera : Component
    {
        public int cullingMask = -1;

        public static Camera main => GameObject.scene.FirstOrDefault(g => g.activeInHierarchy && g.tag == "MainCamera")?.GetComponent<Camera>();
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    // Plays no clips: it keeps the name of the state it plays, which the scene sets to the
    // controller's entry state, and counts the crossfades.
    public class Animator : Component
    {
        public string currentState;
        public int crossFadeCount;

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration)
        {
            currentState = stateName;
            crossFadeCount++;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color blue => new Color(0f, 0f, 1f);
    }

    public static class Debug
    {
        // Draws in the editor's scene view only, and there is no renderer here.
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class ScriptableObject
    {
    }

    public class Texture2D
    {
    }
}
