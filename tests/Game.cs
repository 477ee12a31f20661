using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TapjoyUnity;
using UnityEngine;
using Xunit;

// The game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the engine's and the ad system's part for the tests, and reads what the stand-ins printed.
/// </summary>
public static class Game
{
    private static StringWriter s_output = new StringWriter();

    static Game()
    {
        new GameObject("AdSystem");
    }

    /// <summary>A new game on a new device: no saved data, online, not the editor.</summary>
    public static void fresh()
    {
        PlayerPrefs.DeleteAll();
        restart();
    }

    /// <summary>The game starts again: the static state of the game and the SDKs is cleared, saved data stays.</summary>
    public static void restart()
    {
        EngineLoop.Reset();
        Application.isEditor = false;
        set_online(true);
        foreach (Type type in new[] { typeof(IronSourceAdapter), typeof(TapjoyAdapter), typeof(Tapjoy), typeof(TJPlacement), typeof(GCIronSource), typeof(UserIDs), typeof(NetworkStateManager), typeof(DeviceUtilities), typeof(AppIDs) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(field => !field.IsLiteral && !field.IsInitOnly))
            {
                field.SetValue(null, field.FieldType == typeof(string) ? string.Empty : field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
        }
        s_output = new StringWriter();
        Console.SetOut(s_output);
    }

    public static T start<T>() where T : AdWrapperBase, new()
    {
        fresh();
        T adapter = new T();
        adapter.initialize("AdSystem");
        return adapter;
    }

    public static void set_online(bool online)
    {
        Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
    }

    public static void run(double seconds)
    {
        EngineLoop.Run(seconds);
    }

    public static void frame()
    {
        EngineLoop.Run(EngineLoop.FRAME_SECONDS);
    }

    /// <summary>Runs frame by frame, for a minute at most, until the text is printed.</summary>
    public static void run_until(string text)
    {
        for (int frames = 0; frames < 3000 && !output.Contains(text); frames++)
        {
            frame();
        }
    }

    public static string output
    {
        get { return s_output.ToString(); }
    }

    public static void clear()
    {
        s_output.GetStringBuilder().Clear();
    }

    public static int count(string text)
    {
        return output.Split('\n').Count(line => line.Contains(text));
    }

    /// <summary>What follows the prefix on each printed line that holds it, in order.</summary>
    public static string[] calls(string prefix)
    {
        return output.Split('\n').Where(line => line.Contains(prefix)).Select(line => line.Substring(line.IndexOf(prefix) + prefix.Length).TrimEnd()).ToArray();
    }

    public static void assert_in_order(params string[] texts)
    {
        int at = 0;
        foreach (string text in texts)
        {
            at = output.IndexOf(text, at, StringComparison.Ordinal);
            Assert.True(at >= 0, "not printed in order: " + text);
        }
    }

    /// <summary>The call is printed once at the end of each wait, and not before.</summary>
    public static void assert_backoff(string call, params double[] waits)
    {
        int calls = count(call);
        foreach (double wait in waits)
        {
            run(wait - 0.1);
            Assert.Equal(calls, count(call));
            run(0.1);
            Assert.Equal(++calls, count(call));
        }
    }
}
