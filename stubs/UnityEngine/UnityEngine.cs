// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: only the members that the
// game's code calls, plus EngineLoop, which runs the engine's frames for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public sealed class SerializeFieldAttribute : Attribute
    {
    }

    public sealed class WaitForSeconds
    {
        public readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator Routine;
        internal double ResumeAt;
    }

    public class MonoBehaviour
    {
        public GameObject gameObject { get; internal set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { Routine = routine };
            EngineLoop.Coroutines.Add(coroutine);
            EngineLoop.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            EngineLoop.Coroutines.Remove(coroutine);
        }
    }

    public sealed class GameObject
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private readonly List<MonoBehaviour> m_components = new List<MonoBehaviour>();

        public string name { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            s_objects.Add(this);
        }

        public static GameObject Find(string name)
        {
            return s_objects.FirstOrDefault(game_object => game_object.name == name);
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            EngineLoop.Behaviours.Add(component);
            return component;
        }

        /// <summary>Calls the method on every component that has it, and prints the message.</summary>
        public void SendMessage(string method_name, object value)
        {
            Debug.Log(name + ".SendMessage(" + method_name + ", " + value + ")");
            // A method that no component has is skipped silently; Unity by default logs an error
            // when a message has no receiver.
            foreach (MonoBehaviour component in m_components.ToList())
            {
                EngineLoop.Call(component, method_name, value);
            }
        }
    }

    /// <summary>
    /// Not part of Unity: the engine's main loop, run by hand. Frames are FRAME_SECONDS of game time.
    /// </summary>
    public static class EngineLoop
    {
        public const double FRAME_SECONDS = 0.02;

        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<double, Action>> s_actions = new List<KeyValuePair<double, Action>>();
        private static long s_frame;

        public static double time { get { return s_frame * FRAME_SECONDS; } }

        /// <summary>Runs the action on the first frame at least delay seconds on; 0 means the next frame.</summary>
        public static void Schedule(float delay, Action action)
        {
            s_actions.Add(new KeyValuePair<double, Action>(time + Math.Max(delay, FRAME_SECONDS), action));
        }

        /// <summary>Runs the frames of that many seconds: what is due, then Update, then the coroutines whose wait has passed.</summary>
        public static void Run(double seconds)
        {
            for (long frames = (long)Math.Round(seconds / FRAME_SECONDS); frames > 0; frames--)
            {
                s_frame++;
                List<KeyValuePair<double, Action>> due = s_actions.Where(action => action.Key <= time + 1e-6).ToList();
                s_actions.RemoveAll(due.Contains);
                due.ForEach(action => action.Value());
                Behaviours.ToList().ForEach(behaviour => Call(behaviour, "Update", null));
                foreach (Coroutine coroutine in Coroutines.ToList())
                {
                    if (coroutine.ResumeAt <= time + 1e-6 && Coroutines.Contains(coroutine))
                    {
                        Step(coroutine);
                    }
                }
            }
        }

        /// <summary>Drops every pending action and coroutine, so a test starts from a quiet engine.</summary>
        public static void Reset()
        {
            s_actions.Clear();
            Coroutines.Clear();
        }

        internal static void Step(Coroutine coroutine)
        {
            if (!coroutine.Routine.MoveNext())
            {
                Coroutines.Remove(coroutine);
                return;
            }
            WaitForSeconds wait = coroutine.Routine.Current as WaitForSeconds;
            coroutine.ResumeAt = time + (wait != null ? wait.Seconds : FRAME_SECONDS);
        }

        internal static void Call(MonoBehaviour component, string method_name, object value)
        {
            var method = component.GetType().GetMethod(method_name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (method != null)
            {
                method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertising_id, bool tracking_enabled, string error_msg);

        private static readonly string s_advertising_id = Guid.NewGuid().ToString();

        /// <summary>
        /// Settable here; in Unity isEditor and internetReachability are read-only and come from
        /// the platform and device.
        /// </summary>
        public static bool isEditor { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Answers on the next frame with an id made once a run.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            EngineLoop.Schedule(0f, () => callback(s_advertising_id, true, string.Empty));
            return true;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A new id each run here; Unity's deviceUniqueIdentifier stays the same for a device
        /// across runs.
        /// </summary>
        public static readonly string deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
    }

    public static class Debug
    {
        /// <summary>
        /// Settable and true by default here; in Unity isDebugBuild is read-only and set by the
        /// build.
        /// </summary>
        public static bool isDebugBuild { get; set; } = true;

        /// <summary>Prints the message behind the game time.</summary>
        public static void Log(object message)
        {
            Console.WriteLine("[" + EngineLoop.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "s] " + message);
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }
    }

    /// <summary>Kept in memory for the run; a null or empty key is absent.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values last only for the process; Unity's PlayerPrefs are saved to disk and survive a
        /// restart.
        /// </summary>
        private static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        public static bool HasKey(string key)
        {
            return !string.IsNullOrEmpty(key) && s_values.ContainsKey(key);
        }

        public static string GetString(string key, string default_value)
        {
            return HasKey(key) ? s_values[key].ToString() : default_value;
        }

        public static int GetInt(string key)
        {
            return HasKey(key) ? Convert.ToInt32(s_values[key]) : 0;
        }

        public static void SetString(string key, string value)
        {
            s_values[key] = value;
        }

        public static void SetInt(string key, int value)
        {
            s_values[key] = value;
        }

        public static void DeleteAll()
        {
            s_values.Clear();
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            // Newtonsoft writes public properties and dictionaries too; Unity's JsonUtility writes
            // only serializable fields and no dictionaries.
            return JsonConvert.SerializeObject(obj);
        }
    }

    public class TextAsset
    {
        public string text { get; private set; }

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    /// <summary>Reads Resources/ beside the program.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : TextAsset
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, path + ".*").FirstOrDefault() : null;
            return file == null ? null : (T)new TextAsset(File.ReadAllText(file));
        }
    }
}
