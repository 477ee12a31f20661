/*
 * Replays a scripted ad session from standard input, one command per line. Main splits each line
 * on spaces, and run_command picks the action from the first word and finds the adapter by name in
 * s_adapters, which keeps one instance of each for the whole run. Callbacks the engine schedules
 * run only when a wait command advances its frames, so their output appears after that command. A
 * command that throws is printed with its line, and reading goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TapjoyUnity;
using UnityEngine;

/// <summary>
/// The start: does the engine's and the ad system's part. It makes the GameObject "AdSystem" and the
/// three adapters, then reads one command a line from standard input (see README.md).
/// </summary>
public static class Program
{
    /// <summary>
    /// Keyed by the name given as the adapter word of each command; an unknown name throws
    /// KeyNotFoundException, which Main prints as an error.
    /// </summary>
    private static readonly Dictionary<string, AdWrapperBase> s_adapters = new Dictionary<string, AdWrapperBase>()
    {
        {"ironsource", new IronSourceAdapter()},
        {"tapjoy",     new TapjoyAdapter()},
        {"sample",     new SampleAdapter()},
    };

    public static void Main()
    {
        // Its name matches the one run_command passes to initialize.
        new GameObject("AdSystem");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries drops leading and repeated spaces, so "  show  tapjoy a b" gives
            // four words, and a blank line gives none and is skipped.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // A missing word, a number or enum name that does not parse, or a failed interface
            // cast ends only this command.
            try
            {
                run_command(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + line + ": " + e.Message);
            }
        }
    }

    private static void run_command(string[] words)
    {
        switch (words[0])
        {
            // The ad-type commands cast the adapter to IIncentivized, IInterstitial or IBanner, so
            // naming an adapter that lacks that interface throws InvalidCastException.
            case "init":        s_adapters[words[1]].initialize("AdSystem"); break;
            case "show":        ((IIncentivized)s_adapters[words[1]]).show(words[2], words[3]); break;
            case "cache":       ((IIncentivized)s_adapters[words[1]]).cache(words[2], words[3]); break;
            case "has_cached":  Console.WriteLine(((IIncentivized)s_adapters[words[1]]).has_cached(words[2])); break;
            // For interstitial and banner the verb comes second and the adapter third, so
            // "interstitial show tapjoy alias id" reads its alias from words[3] and its id from
            // words[4].
            case "interstitial": run_interstitial(words[1], (IInterstitial)s_adapters[words[2]], words); break;
            case "banner":      run_banner(words[1], (IBanner)s_adapters[words[2]], words); break;
            case "create":
                // Only the incentivized kind can be created from a command; the table carries the
                // alias and id under the keys shown.
                s_adapters[words[1]].create_platform_incentivized(new Dictionary<string, object>()
                {
                    {"GC_PLACEMENT_ALIAS", words[2]},
                    {"GC_PLACEMENT_ID",    words[3]},
                });
                break;
            case "shutdown":    s_adapters[words[1]].shutdown(); break;
            // The word is prefixed, so "method X" parses the member MethodX; a name the enum lacks
            // throws.
            case "method":      TapjoyAdapter.RewardMethod = Enum.Parse<TapjoyAdapter.Method>("Method" + words[1]); break;
            case "action":      TapjoyAdapter.action_complete(words[1]); break;
            case "level":       TapjoyAdapter.on_level_change(int.Parse(words[1])); break;
            case "userid":      UserIDs.set_user_id(UserIDType.UserGUID, words[1]); break;
            // These set the reachability that NetworkStateManager and the connection checks read.
            case "online":      Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
            case "offline":     Application.internetReachability = NetworkReachability.NotReachable; break;
            // Credits points directly, as if the user had finished an offer.
            case "earn":        Tapjoy.CompleteOffer(int.Parse(words[1])); break;
            // Invariant culture so "0.5" parses the same on any locale; the seconds become whole
            // frames, so "wait 1" runs 50 frames of 0.02 s.
            case "wait":        EngineLoop.Run(double.Parse(words[1], CultureInfo.InvariantCulture)); break;
            default:            throw new ArgumentException("unknown command");
        }
    }

    private static void run_interstitial(string verb, IInterstitial interstitial, string[] words)
    {
        switch (verb)
        {
            case "show":        Console.WriteLine(interstitial.show(words[3], words[4])); break;
            case "cache":       Console.WriteLine(interstitial.cache(words[3], words[4])); break;
            case "has_cached":  Console.WriteLine(interstitial.has_cached(words[3])); break;
            default:            throw new ArgumentException("unknown interstitial command");
        }
    }

    private static void run_banner(string verb, IBanner banner, string[] words)
    {
        switch (verb)
        {
            // The position word must name an AdSystemBannerPosition member exactly, such as Top;
            // the printed bool is the adapter's answer.
            case "enable":      Console.WriteLine(banner.enable(int.Parse(words[3]), Enum.Parse<AdSystemBannerPosition>(words[4]), words[5])); break;
            case "disable":     banner.disable(); break;
            case "show":        banner.show(); break;
            case "hide":        banner.hide(); break;
            case "next":        banner.next(); break;
            default:            throw new ArgumentException("unknown banner command");
        }
    }
}
