// Stand-in for the Unity engine's player loop and its small services (Time, Input, Debug, the
// attributes, WaitForSecondsRealtime): not Unity's code. Engine holds what the host needs and Unity
// has no public call for: run one frame, reset, hold keys, keep a prefab out of the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<(GameObject obj, double due)> Destroys = new List<(GameObject, double)>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static HashSet<KeyCode> Keys = new HashSet<KeyCode>(), LastKeys = new HashSet<KeyCode>();
        static HashSet<(BoxCollider, BoxCollider)> contacts = new HashSet<(BoxCollider, BoxCollider)>();
        internal static double Clock;
        static long frame;
        const double Epsilon = 1e-6;

        internal class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public float Rate;
        }

        internal class Coroutine
        {
            public MonoBehaviour Owner;
            public IEnumerator Routine;
            public double Due;
            public long Frame;

            public bool Ready => frame > Frame && Clock + Epsilon >= Due;

            public void Step()
            {
                bool more;
                try
                {
                    more = Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    more = false;
                }
                if (!more)
                {
                    Coroutines.Remove(this);
                    return;
                }
                Frame = frame;
                Due = Routine.Current is WaitForSecondsRealtime wait ? Clock + wait.seconds : Clock;
            }
        }

        /// <summary>Empties the scene and sets the clock, keys and random numbers back to their start.</summary>
        public static void Reset()
        {
            Objects.Clear();
            Destroys.Clear();
            Invokes.Clear();
            Coroutines.Clear();
            contacts.Clear();
            Keys = new HashSet<KeyCode>();
            LastKeys = new HashSet<KeyCode>();
            Clock = 0;
            frame = 0;
            Random.Source = new System.Random(1);
        }

        /// <summary>Keeps obj and its children out of the scene: never found, never run.</summary>
        public static GameObject Prefab(GameObject obj)
        {
            obj.prefab = true;
            return obj;
        }

        /// <summary>Holds these keys, and no others, from the next frame on.</summary>
        public static void Hold(params KeyCode[] keys)
        {
            Keys = new HashSet<KeyCode>(keys);
        }

        /// <summary>Runs one frame of 1/60 s.</summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                behaviour.Send("Awake");
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.awoken && !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started))
                behaviour.Send("FixedUpdate");
            TriggerContacts();
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started))
                behaviour.Send("Update");
            foreach (Invocation invocation in Invokes.Where(i => i.Due <= Clock + Epsilon).ToList())
            {
                if (invocation.Rate < 0 || invocation.Owner.Gone)
                    Invokes.Remove(invocation);
                else
                    invocation.Due += invocation.Rate;
                if (!invocation.Owner.Gone)
                    invocation.Owner.Send(invocation.Method);
            }
            foreach (Coroutine coroutine in Coroutines.Where(c => c.Ready).ToList())
            {
                if (coroutine.Owner.Gone)
                    Coroutines.Remove(coroutine);
                else if (Coroutines.Contains(coroutine))
                    coroutine.Step();
            }
            foreach (var destroy in Destroys.Where(d => d.due <= Clock + Epsilon).ToList())
            {
                Destroys.Remove(destroy);
                Remove(destroy.obj.transform);
            }
            LastKeys = Keys;
            frame++;
            Clock += 1.0 / 60;
        }

        static List<MonoBehaviour> Behaviours() =>
            Objects.Where(o => o.InScene).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

        static void Remove(Transform transform)
        {
            foreach (Transform child in transform.children.ToList())
                Remove(child);
            transform.gameObject.destroyed = true;
            transform.parent?.children.Remove(transform);
            Objects.Remove(transform.gameObject);
        }

        /// <summary>
        /// Enabled boxes that overlap send OnTriggerEnter on their first step and OnTriggerStay
        /// after, to the scripts of each collider's object and of its parents.
        /// </summary>
        static void TriggerContacts()
        {
            List<BoxCollider> boxes = Objects.Where(o => o.InScene)
                .SelectMany(o => o.components.OfType<BoxCollider>()).Where(b => b.enabled).ToList();
            var touching = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    if (!Overlap(boxes[i], boxes[j]))
                        continue;
                    touching.Add((boxes[i], boxes[j]));
                    string message = contacts.Contains((boxes[i], boxes[j])) ? "OnTriggerStay" : "OnTriggerEnter";
                    Tell(boxes[i].transform, message, boxes[j]);
                    Tell(boxes[j].transform, message, boxes[i]);
                }
            }
            contacts = touching;
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 d = a.transform.position - b.transform.position;
            Vector3 reach = (a.size + b.size) * 0.5f;
            return Math.Abs(d.x) < reach.x && Math.Abs(d.y) < reach.y && Math.Abs(d.z) < reach.z;
        }

        static void Tell(Transform receiver, string message, Collider other)
        {
            for (; receiver is not null; receiver = receiver.parent)
            {
                foreach (MonoBehaviour behaviour in receiver.gameObject.components.OfType<MonoBehaviour>().ToList())
                    behaviour.Send(message, other);
            }
        }

        /// <summary>A script's exception is printed and the frame goes on, as in Unity.</summary>
        internal static void Report(Exception e)
        {
            Console.WriteLine($"{e.GetType().Name}: {e.Message} (in {e.TargetSite?.DeclaringType?.Name}.{e.TargetSite?.Name})");
        }
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60;
    }

    public enum KeyCode
    {
        Space,
        LeftArrow,
        RightArrow
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.Keys.Contains(key);

        /// <summary>Held this frame and not the last.</summary>
        public static bool GetKeyDown(KeyCode key) => Engine.Keys.Contains(key) && !Engine.LastKeys.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
