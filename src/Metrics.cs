/*
 * Turns analytics events into text: MetricEventData holds an event's fields, and track_event
 * writes its ToString after the level's name.
 */
using System.Collections.Generic;

public enum MetricsLevel
{
    Debug
}

public class MetricEventData
{
    private string m_name;
    private string m_category;
    private string m_subcategory;
    private string m_type;
    private Dictionary<string, string> m_parameters;
    private object m_value;

    public MetricEventData(string name, string category, string subcategory, string type, Dictionary<string, string> parameters, object value = null)
    {
        m_name = name;
        m_category = category;
        m_subcategory = subcategory;
        m_type = type;
        m_parameters = parameters;
        m_value = value;
    }

    public override string ToString()
    {
        // For name "buy", category "shop", subcategory "coins" and type "tap" the text is "buy
        // shop/coins/tap " and then the parameters as JSON; a value adds a space and itself, and a
        // null value adds nothing.
        return m_name + " " + m_category + "/" + m_subcategory + "/" + m_type + " " + m_parameters.to_json() + (m_value != null ? " " + m_value : string.Empty);
    }
}

/// <summary>
/// Writes each event as one line to the engine's log; the analytics server is not part of this project.
/// </summary>
public static class Metrics
{
    public static void track_event(MetricEventData data, MetricsLevel level)
    {
        // The enum prints by name, so a Debug event's line starts "Metrics.Debug: ".
        UnityEngine.Debug.Log("Metrics." + level + ": " + data);
    }
}
