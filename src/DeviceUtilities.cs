using System;
using UnityEngine;

/// <summary>
/// The device's ids. The advertiser id is asked of the engine on first use and is empty until it
/// arrives; a handler added after it is known is called at once.
/// </summary>
public static class DeviceUtilities
{
    private static string s_advertiser_id = string.Empty;
    private static bool s_advertiser_id_requested;
    private static Action<string> s_on_advertiser_id_obtained;

    public static event Action<string> OnAdvertiserIDObtained
    {
        add
        {
            if (!string.IsNullOrEmpty(AdvertiserID))
            {
                value(s_advertiser_id);
                return;
            }
            s_on_advertiser_id_obtained += value;
        }
        remove { s_on_advertiser_id_obtained -= value; }
    }

    public static string AdvertiserID
    {
        get
        {
            if (!s_advertiser_id_requested)
            {
                s_advertiser_id_requested = true;
                Application.RequestAdvertisingIdentifierAsync(on_advertising_identifier);
            }
            return s_advertiser_id;
        }
    }

    public static string get_vendor_id()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    private static void on_advertising_identifier(string advertising_id, bool tracking_enabled, string error_msg)
    {
        s_advertiser_id = advertising_id;
        if (s_on_advertiser_id_obtained != null)
        {
            s_on_advertiser_id_obtained(advertising_id);
        }
    }
}
