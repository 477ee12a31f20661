using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines for plain classes, on its own GameObject made on first use. Each owner runs at
/// most one coroutine under a name.
/// </summary>
public class CoroutineManager : MonoBehaviour
{
    private static CoroutineManager s_instance;

    private Dictionary<KeyValuePair<object, string>, Coroutine> m_coroutines = new Dictionary<KeyValuePair<object, string>, Coroutine>();

    public static CoroutineManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
            }
            return s_instance;
        }
    }

    public void start_coroutine(object owner, string coroutine_name, IEnumerator routine)
    {
        stop_coroutine(owner, coroutine_name);
        m_coroutines[new KeyValuePair<object, string>(owner, coroutine_name)] = StartCoroutine(routine);
    }

    public void stop_coroutine(object owner, string coroutine_name)
    {
        var key = new KeyValuePair<object, string>(owner, coroutine_name);
        Coroutine coroutine;
        if (m_coroutines.TryGetValue(key, out coroutine))
        {
            StopCoroutine(coroutine);
            m_coroutines.Remove(key);
        }
    }
}
