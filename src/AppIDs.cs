/*
 * Looks up the networks' ids by the name of a ValidAppIDs member, loading the table on the first
 * lookup. A missing file gives an empty table and a missing id an empty string, so has_string_id
 * is false for both.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public enum ValidAppIDs
{
    IronSourceAppKey,
    TapjoySdkKey,
    TapjoyPayPerActionIDs
}

/// <summary>
/// The networks' ids, read once from the settings file Resources/AppIDs.json (id name to string).
/// </summary>
public static class AppIDs
{
    private static Dictionary<string, string> s_ids;

    public static string TapjoySdkKey
    {
        get { return get_string_id(ValidAppIDs.TapjoySdkKey); }
    }

    public static string[] TapjoyPayPerActionIDs
    {
        // The value is comma-separated, so "a,b" gives two ids; an empty value gives one empty
        // string.
        get { return get_string_id(ValidAppIDs.TapjoyPayPerActionIDs).Split(','); }
    }

    public static bool has_string_id(ValidAppIDs id)
    {
        return !string.IsNullOrEmpty(get_string_id(id));
    }

    public static string get_string_id(ValidAppIDs id)
    {
        if (s_ids == null)
        {
            TextAsset settings = Resources.Load<TextAsset>("AppIDs");
            s_ids = settings != null ? JsonConvert.DeserializeObject<Dictionary<string, string>>(settings.text) : new Dictionary<string, string>();
        }

        string value;
        return s_ids.TryGetValue(id.ToString(), out value) ? value : string.Empty;
    }
}
