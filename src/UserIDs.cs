using System;
using UnityEngine;

public enum UserIDType
{
    UserGUID
}

/// <summary>
/// The user's ids, kept in PlayerPrefs. The GUID is made on first use and kept from then on.
/// </summary>
public static class UserIDs
{
    private const string USER_ID_SAVE_KEY = "UserIDs::";

    public static event Action<UserIDType> OnUserIDChanged;

    public static string get_user_id(UserIDType user_id_type)
    {
        if (!PlayerPrefs.HasKey(USER_ID_SAVE_KEY + user_id_type))
        {
            PlayerPrefs.SetString(USER_ID_SAVE_KEY + user_id_type, Guid.NewGuid().ToString());
        }
        return PlayerPrefs.GetString(USER_ID_SAVE_KEY + user_id_type, string.Empty);
    }

    public static void set_user_id(UserIDType user_id_type, string user_id)
    {
        PlayerPrefs.SetString(USER_ID_SAVE_KEY + user_id_type, user_id);
        if (OnUserIDChanged != null)
        {
            OnUserIDChanged(user_id_type);
        }
    }
}
