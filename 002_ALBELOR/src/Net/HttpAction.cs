/*
 * Parses and builds action strings in query form, key=value pairs joined by &, into an ordered
 * ListDictionary with lower-cased keys and URL-decoded values, and offers typed lookups over it.
 * Parameters given without a value are stored with an empty string and act as positional
 * arguments, the first being Command. ParseList turns CRLF-separated text into one HttpAction per
 * non-empty line, and Encode writes the parameters back into the text ToString returns. For JSON,
 * HttpActionConverter writes and reads only the parameter dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System;
using ALBELOR.Sys;

namespace ALBELOR.Net;

internal class HttpActionConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, ((HttpAction)value)._Parameters);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Only the parameters are restored; the action text stays null, so ToString returns null
        // until Encode runs.
        return new HttpAction { _Parameters = serializer.Deserialize<ListDictionary>(reader) };
    }

    public override bool CanConvert(Type objectType)
    {
        return (objectType == typeof(HttpAction));
    }
}

/// <summary>
/// Represents an http action send from a client
/// </summary>
[JsonConverter(typeof(HttpActionConverter))]
public class HttpAction : IArguments
{
    string _ActionText;

    public IEnumerable<KeyValuePair<string, string>> GetParameters()
    {
        foreach (DictionaryEntry kvp in _Parameters)
            yield return new KeyValuePair<string, string>((string)kvp.Key, (string)kvp.Value);
    }

    internal ListDictionary _Parameters = new ListDictionary();

    public HttpAction()
    {
    }

    public HttpAction(string action)
    {
        Decode(action);
    }

    public bool IsEmpty => _Parameters.Count <= 0;

    /// <summary>
    /// Cuts the value at its first dot before parsing, e.g. "12.7" becomes 12; a leading dot as in
    /// ".5" is kept, fails parsing and gives defaultVal, as do missing or empty values.
    /// </summary>
    internal int IntVal(string name, int defaultVal = 0)
    {
        var val = this[name];
        if (!string.IsNullOrEmpty(val))
        {
            try
            {
                var pointIndex = val.IndexOf(".");
                if (pointIndex > 0)
                    val = val.Substring(0, pointIndex);
                if (int.TryParse(val, out var result))
                {
                    return result;
                }
            }
            catch
            {
            }
        }
        return defaultVal;
    }

    internal float FloatVal(string name, float defaultVal = 0.0f)
    {
        // Invariant culture makes "1.5" parse the same on every machine; a missing parameter also
        // yields defaultVal.
        if (!float.TryParse(this[name],
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out float result))
        {
            return defaultVal;
        }
        return result;
    }

    public void Decode(string action)
    {
        // A null action is kept as an empty string, so Split yields one empty part, which
        // DecodePart ignores.
        _ActionText = action ?? string.Empty;
        var parts = _ActionText.Split('&');

        bool res = true;
        foreach (var part in parts)
            res &= DecodePart(part);
        if (!res)
            Trace.WriteLine("problem decoding action " + action);
    }

    public void Encode()
    {
        var query = new StringBuilder();
        bool bFirst = true;
        foreach (DictionaryEntry kvp in _Parameters)
        {
            if (bFirst)
                bFirst = false;
            else
                query.Append("&");
            query.Append(kvp.Key);
            query.Append("=");
            query.Append(WebUtility.UrlEncode((string)kvp.Value));
        }
        // Keys are written without URL encoding, and the text ends with CRLF, the separator
        // ParseList splits on.
        query.Append("\r\n");
        _ActionText = query.ToString();
    }

    private bool DecodePart(string expr)
    {
        var pos = expr.IndexOf("=");
        var part = expr;
        var value = string.Empty;
        if (pos >= 0)
        {
            part = expr.Substring(0, pos);
            value = expr.Substring(pos + 1);
            value = WebUtility.UrlDecode(value);
        }
        // Keys are lower-cased here while the indexers look them up by exact match, so callers
        // must ask with lower-case names such as those in ParameterNames.
        part = part.ToLower();
        if (part != string.Empty)
        {
            try
            {
                // Add throws on a repeated key, e.g. "a=1&a=2" keeps a=1, logs the second part and
                // makes Decode trace the whole action.
                _Parameters.Add(part, value);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error decoding part " + expr + ": " + ex.Message);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns null for a missing name; setting replaces an existing entry or adds a new one.
    /// </summary>
    public string this[string name]
    {
        get => (string)_Parameters[name];
        set => _Parameters[name] = value;
    }

    /// <summary>
    /// The i-th parameter given without a value, as AppArguments counts its positional arguments.
    /// </summary>
    public string this[int i] => GetParameters().Where(p => p.Value == string.Empty).Select(p => p.Key).ElementAtOrDefault(i);

    public string Command => this[0];

    public override string ToString()
    {
        return _ActionText;
    }

    /// <summary>
    /// returns first of multiple parameter names
    /// existing in this action parameter list
    /// </summary>
    public string this[params string[] names]
    {
        get
        {
            // Empty values are skipped, so a parameter given without a value never matches here
            // even though Exists reports it.
            foreach (var name in names)
            {
                var val = this[name];
                if (!string.IsNullOrEmpty(val))
                    return val;
            }
            return null;
        }
    }

    /// <summary>
    /// A parameter given without a value exists, since its stored value is an empty string rather
    /// than null.
    /// </summary>
    public bool Exists(string name)
    {
        return this[name] != null;
    }

    public bool Exists(params string[] names)
    {
        foreach (var name in names)
            if (Exists(name))
                return true;
        return false;
    }

    public int GetInt(int defaultval, string name)
    {
        var s = this[name];
        if (int.TryParse(s, out var res))
            return res;
        return defaultval;
    }

    /// <summary>
    /// A parse result equal to defaultval counts as no match, e.g. default 0 with a=0 and b=5
    /// returns 5.
    /// </summary>
    public int GetInt(int defaultval, params string[] names)
    {
        foreach (var name in names)
        {
            var res = GetInt(defaultval, name);
            if (res != defaultval)
                return res;
        }
        return defaultval;
    }

    public int GetInt(string name)
    {
        return GetInt(0, name);
    }

    public int GetInt(params string[] names)
    {
        return GetInt(0, names);
    }

    public static readonly List<HttpAction> EmptyActions = new List<HttpAction>();
    static readonly string[] NewLineDelim = new string[] { "\r\n" };

    /// <summary>
    /// Null or empty text returns the shared EmptyActions list rather than a new one.
    /// </summary>
    public static List<HttpAction> ParseList(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return EmptyActions;
        }

        List<HttpAction> answer = new List<HttpAction>();
        var lines = text.Split(NewLineDelim, StringSplitOptions.RemoveEmptyEntries);
        foreach (var line in lines)
        {
            var action = new HttpAction(line);
            if (!action.IsEmpty)
            {
                answer.Add(action);
            }
        }
        return answer;
    }

    public static class ParameterNames
    {
        public const string Name = "name";
        public const string Id = "id";
        public const string Text = "text";

        public const string X = "x";
        public const string Y = "y";
        public const string But = "but";
        public const string KeyCode = "keycode";
        public const string FocusVersion = "fv";

        public const string Delta = "delta";

        public const string DX = "dx";
        public const string DY = "dy";
        public const string Width = "width";
        public const string Height = "height";

        public const string Data = "data";
        public const string UID = "uid";
        public const string Version = "v";
        public const string App = "app";
        public const string SingleApp = "singleapp";
        public const string Embed = "embed";
        
        public const string Language = "language";
        public const string MachineId = "machineid";
    }
}
