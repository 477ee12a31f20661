using System;
using UnityEngine;

/// <summary>
/// Checks the device's network every frame, on its own GameObject made on first use, and raises
/// OnConnectedEvent when the state changes.
/// </summary>
public class NetworkStateManager : MonoBehaviour
{
    private static bool s_was_connected = isConnected;

    public static event Action<bool> OnConnectedEvent;

    static NetworkStateManager()
    {
        new GameObject("NetworkStateManager").AddComponent<NetworkStateManager>();
    }

    public static bool isConnected
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    private void Update()
    {
        if (s_was_connected != isConnected)
        {
            s_was_connected = isConnected;
            if (OnConnectedEvent != null)
            {
                OnConnectedEvent(s_was_connected);
            }
        }
    }
}
