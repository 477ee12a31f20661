// Stand-in for the Tapjoy SDK, which is not rebuilt here: the members the adapter calls, answering on
// the next frame as the SDK does, with one currency balance kept in memory. Each call prints one line.
using System;

#pragma warning disable CS0067 // events the stand-in never raises
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        private static bool s_connected;
        private static int s_balance;

        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action<string, int> OnEarnedCurrency;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;
        public static event Action<string, int> OnSpendCurrencyResponse;
        public static event Action<string> OnSpendCurrencyResponseFailure;

        public static bool IsConnected { get { return s_connected; } }

        internal static void Call(string member, params object[] args)
        {
            Debug.Log("Tapjoy." + member + "(" + string.Join(", ", args) + ")");
        }

        /// <summary>Succeeds when the device is online, else fails.</summary>
        public static void Connect(string sdk_key)
        {
            Call("Connect", sdk_key);
            EngineLoop.Schedule(0f, () =>
            {
                // Success here depends only on the device's reachability, and the key is only
                // printed; the SDK connects to Tapjoy's servers with the key.
                s_connected = Application.internetReachability != NetworkReachability.NotReachable;
                if (s_connected)
                {
                    OnConnectSuccess?.Invoke();
                }
                else
                {
                    OnConnectFailure?.Invoke();
                }
            });
        }

        public static void GetCurrencyBalance()
        {
            Call("GetCurrencyBalance");
            EngineLoop.Schedule(0f, () => OnGetCurrencyBalanceResponse?.Invoke("points", s_balance));
        }

        /// <summary>Spending more than the balance, or while offline, fails.</summary>
        public static void SpendCurrency(int amount)
        {
            Call("SpendCurrency", amount);
            EngineLoop.Schedule(0f, () =>
            {
                // The balance lives in memory here; in the SDK Tapjoy's servers hold it and decide
                // the spend.
                if (amount > s_balance || Application.internetReachability == NetworkReachability.NotReachable)
                {
                    OnSpendCurrencyResponseFailure?.Invoke("Spend failed");
                    return;
                }
                s_balance -= amount;
                OnSpendCurrencyResponse?.Invoke("points", s_balance);
            });
        }

        /// <summary>Not part of the SDK: the user finishes an offer worth that many points.</summary>
        public static void CompleteOffer(int points)
        {
            s_balance += points;
            OnEarnedCurrency?.Invoke("points", points);
        }

        public static float GetCurrencyMultiplier()
        {
            Call("GetCurrencyMultiplier");
            return 1f;
        }

        public static void ActionComplete(string action_id)
        {
            // Only prints here; the SDK reports the completed action to Tapjoy's servers.
            Call("ActionComplete", action_id);
        }

        public static void SetUserLevel(int level)
        {
            Call("SetUserLevel", level);
        }

        public static void SetDebugEnabled(bool enabled)
        {
            Call("SetDebugEnabled", enabled);
        }
    }

    public sealed class TJActionRequest
    {
    }

    /// <summary>Content loads one second after a request succeeds; the user closes it on the next frame.</summary>
    public sealed class TJPlacement
    {
        private readonly string m_name;
        private bool m_content_ready;

        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;
        /// <summary>
        /// This event and the next are never raised here; the SDK raises them when shown content
        /// asks for a purchase or grants a reward.
        /// </summary>
        public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;
        public static event Action<TJPlacement, TJActionRequest, string, int> OnRewardRequest;

        private TJPlacement(string name)
        {
            m_name = name;
        }

        public static TJPlacement CreatePlacement(string name)
        {
            Tapjoy.Call("CreatePlacement", name);
            return new TJPlacement(name);
        }

        public void RequestContent()
        {
            Tapjoy.Call("RequestContent", m_name);
            EngineLoop.Schedule(0f, () =>
            {
                if (!Tapjoy.IsConnected)
                {
                    OnRequestFailure?.Invoke(this, "Not connected");
                    return;
                }
                OnRequestSuccess?.Invoke(this);
                EngineLoop.Schedule(1f, () =>
                {
                    m_content_ready = true;
                    OnContentReady?.Invoke(this);
                });
            });
        }

        public bool IsContentReady()
        {
            Tapjoy.Call("IsContentReady", m_name);
            return m_content_ready;
        }

        public void ShowContent()
        {
            Tapjoy.Call("ShowContent", m_name);
            m_content_ready = false;
            OnContentShow?.Invoke(this);
            EngineLoop.Schedule(0f, () => OnContentDismiss?.Invoke(this));
        }

        public string GetName()
        {
            Tapjoy.Call("GetName", m_name);
            return m_name;
        }
    }
}

namespace TapjoyUnity.Internal
{
    using TapjoyUnity.Internal.UnityCompat;

    public static class ApiBindingAndroid
    {
        public static void Install()
        {
            Tapjoy.Call("Install");
        }
    }

    /// <summary>The engine's services that the SDK is handed; the stand-in keeps them and uses none.</summary>
    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<SceneCompat> GetActiveScene;
        public static Func<int, SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static void OnActiveSceneChanged(SceneCompat old_scene, SceneCompat new_scene)
        {
        }

        public static void OnSceneLoaded(SceneCompat scene, int mode)
        {
        }

        public static void OnSceneUnloaded(SceneCompat scene)
        {
        }
    }
}

namespace TapjoyUnity.Internal.UnityCompat
{
    public sealed class SceneCompat
    {
        public SceneCompat(object scene, bool is_valid, int build_index, string name, string path)
        {
        }
    }
}
