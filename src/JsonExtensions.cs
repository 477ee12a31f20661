/*
 * Serializes a string-keyed dictionary to JSON text with Newtonsoft's JsonConvert.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public static class JsonExtensions
{
    public static string to_json<T>(this Dictionary<string, T> table)
    {
        return JsonConvert.SerializeObject(table);
    }
}
