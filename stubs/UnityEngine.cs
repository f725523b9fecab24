// Stand-in for the Unity engine, written from what src/ and example/ call: GameObjects and their
// components, the frame loop that sends the scripts' messages and runs their coroutines, and an
// Animator that runs controllers declared in code. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        bool destroyed;

        public static implicit operator bool(Object o)
        {
            return !(o is null) && !o.destroyed;
        }

        // A destroyed object tests false from then on.
        public static void Destroy(Object obj)
        {
            // Unity destroys the object at the end of the frame and removes it from the scene; in
            // this stub the object tests false at once, but a destroyed GameObject stays in the
            // scene and its scripts keep receiving messages.
            obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Unity calls Awake, and on an active object OnEnable, as a component is added; this stub
        /// calls neither.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // Becoming active in the hierarchy sends OnEnable to the enabled scripts that it wakes.
        public void SetActive(bool value)
        {
            // Deactivating sends no OnDisable in this stub, unlike Unity.
            bool was = activeInHierarchy;
            activeSelf = value;
            if (!was && activeInHierarchy)
            {
                foreach (var script in transform.GetComponentsInChildren<MonoBehaviour>())
                {
                    if (script.enabled)
                        script.Send("OnEnable");
                }
            }
        }

        public static GameObject Find(string name)
        {
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children)
                Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Run(this, routine);
        }

        // Calls a message method by name, as the engine does, whatever its access.
        internal void Send(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            // Unity's Transform.Find also accepts a path such as "geo/cow_low"; this stub matches
            // a single direct child name only.
            return children.FirstOrDefault(c => c.gameObject.name == name);
        }

        public void Rotate(Vector3 eulers)
        {
            var e = localRotation.eulerAngles;
            localRotation = Quaternion.Euler(e.x + eulers.x, e.y + eulers.y, e.z + eulers.z);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) : this(x, y, 0) { }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    }

    // Kept as angles in [0, 360), as the engine reports them; the scripts turn about one axis only.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        }

        static float Wrap(float angle)
        {
            return (angle % 360 + 360) % 360;
        }
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;
        bool own;

        // Reading material gives this renderer its own copy, so a change such as renderQueue stays on it.
        public Material material
        {
            get
            {
                // Unity names the copy after the source with " (Instance)" appended; this stub
                // keeps the source name, which the tests compare.
                if (!own)
                    sharedMaterial = new Material(sharedMaterial);
                own = true;
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                own = false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Behaviour { }

    public class Canvas : Behaviour { }

    public class Texture : Object { }

    public class Material : Object
    {
        public int renderQueue = 2000;
        public Texture mainTexture;

        public Material(string name)
        {
            this.name = name;
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            mainTexture = source.mainTexture;
        }
    }

    public struct AnimatorStateInfo
    {
        public string name;
        public float normalizedTime;

        public bool IsName(string name)
        {
            return this.name == name;
        }
    }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // A controller declared in code: the first state declared is the default one.
    public class AnimatorController
    {
        internal Dictionary<string, AnimatorState> states = new Dictionary<string, AnimatorState>();
        internal string defaultState;

        // events are the names of methods called on the object's scripts when the state is entered.
        public AnimatorState State(string name, float length = 1, params string[] events)
        {
            defaultState = defaultState ?? name;
            return states[name] = new AnimatorState { name = name, length = length, events = events };
        }
    }

    public class AnimatorState
    {
        internal string name;
        internal float length;
        internal string[] events;
        internal List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        internal List<(string state, string parameter, bool value)> transitions = new List<(string, string, bool)>();

        // Without a parameter the transition is taken when the state has played its length.
        public AnimatorState To(string state, string parameter = null, bool value = true)
        {
            transitions.Add((state, parameter, value));
            return this;
        }

        public AnimatorState With(params StateMachineBehaviour[] stateBehaviours)
        {
            behaviours.AddRange(stateBehaviours);
            return this;
        }
    }

    public class Animator : Behaviour
    {
        public AnimatorController runtimeAnimatorController;
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        AnimatorState state;
        float time;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            Enter(stateName, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { name = state?.name, normalizedTime = time };
        }

        // Disabled or inactive, it forgets its state; enabled again, it starts from the default one.
        internal void Step(float deltaTime)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                state = null;
                return;
            }
            if (state == null)
            {
                Enter(runtimeAnimatorController.defaultState, 0);
                return;
            }
            time += deltaTime / state.length;
            foreach (var t in state.transitions)
            {
                if (t.parameter == null ? time >= 1 : GetBool(t.parameter) == t.value)
                {
                    Enter(t.state, 0);
                    return;
                }
            }
        }

        void Enter(string stateName, float normalizedTime)
        {
            if (state != null)
            {
                foreach (var b in state.behaviours)
                    b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
            }
            state = runtimeAnimatorController.states[stateName];
            time = normalizedTime;
            foreach (var b in state.behaviours)
                b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
            foreach (var e in state.events)
            {
                foreach (var script in gameObject.components.OfType<MonoBehaviour>())
                    script.Send(e);
            }
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public enum KeyCode { Space, A }

    public static class Input
    {
        internal static KeyCode[] down = new KeyCode[0];

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }
    }

    // The engine's loop, which the host drives one frame at a time.
    public static class Engine
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float wait;
        }

        static List<Routine> routines = new List<Routine>();

        internal static void Run(MonoBehaviour owner, IEnumerator steps)
        {
            var routine = new Routine { owner = owner, steps = steps };
            if (Next(routine))
                routines.Add(routine);
        }

        static bool Next(Routine routine)
        {
            if (!routine.steps.MoveNext())
                return false;
            routine.wait = (routine.steps.Current as WaitForSeconds)?.seconds ?? 0;
            return true;
        }

        static List<T> All<T>()
        {
            return GameObject.all.SelectMany(g => g.components.OfType<T>()).ToList();
        }

        static bool Running(Behaviour b)
        {
            return b.enabled && b.gameObject.activeInHierarchy;
        }

        // Start once, then Update, the coroutines and the Animators; keys are down for this frame only.
        public static void Frame(float deltaTime, params KeyCode[] keys)
        {
            Time.deltaTime = deltaTime;
            Input.down = keys;
            var scripts = All<MonoBehaviour>().Where(Running).ToList();
            foreach (var script in scripts.Where(s => !s.started))
            {
                script.started = true;
                script.Send("Start");
            }
            foreach (var script in scripts.Where(Running))
                script.Send("Update");
            // A coroutine stops when its object is deactivated.
            routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
            foreach (var routine in routines.ToList())
            {
                routine.wait -= deltaTime;
                if (routine.wait <= 0 && !Next(routine))
                    routines.Remove(routine);
            }
            foreach (var animator in All<Animator>())
                animator.Step(deltaTime);
            Input.down = new KeyCode[0];
        }

        // Unloads the scene: OnDestroy goes to every script, then nothing of it is left.
        public static void Unload()
        {
            // Unity sends OnDisable before OnDestroy, and sends OnDestroy only to objects that
            // have been active; this stub sends OnDestroy alone, to every script, active or not.
            foreach (var script in All<MonoBehaviour>())
                script.Send("OnDestroy");
            GameObject.all.Clear();
            routines.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        /// <summary>
        /// Unlike Unity's Button, this one has no onClick event, so a click does nothing by itself.
        /// </summary>
        public bool interactable = true;
    }
}
