/*
 * Builds a configuration object of type T from files in an etc directory one level above the
 * executable's directory. LoadOrCreate reads a JSON file, or writes defaults there when it is
 * missing. LoadFromEnvironmentFile turns KEY=VALUE lines of a .txt file into a lookup for
 * LoadFromEnvironment, which otherwise reads process environment variables and sets public fields
 * by upper-cased name.
 */
using Newtonsoft.Json;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace ALBELOR.Sys;

public static class EtcHandler<T> where T : class
{
    public static T LoadOrCreate(string fileName, T? config = default)
    {
        var t = Path.GetFullPath(Path.Combine(Tools.ExeDirectory, "..", "etc"));

        if (!Directory.Exists(t))
        {
            Debug.WriteLine("create etc dir " + t);
            Directory.CreateDirectory(t);
        }

        var s = Path.Combine(t, fileName + ".json");

        // A missing file is seeded with the given config, or a new T from its parameterless
        // constructor, and that same object is returned.
        if (!File.Exists(s))
        {
            config ??= Activator.CreateInstance<T>();
            File.WriteAllText(s, JsonConvert.SerializeObject(config, Formatting.Indented));
            Debug.WriteLine("created config file " + s);
            return config;
        }

        Debug.WriteLine("load config file " + s);

        var json = File.ReadAllText(s);

        var x = JsonConvert.DeserializeObject<T>(json);

        return x!;
    }

    public static T LoadFromEnvironmentFile(string? fileName = default, T? config = default)
    {
        config ??= Activator.CreateInstance<T>();

        var exeDirectory = Tools.ExeDirectory;

        var etcPath = Path.GetFullPath(Path.Combine(exeDirectory, "..", "etc"));

        var fileFull = Path.Combine(etcPath, (fileName ?? typeof(T).Name) + ".txt");

        if (File.Exists(fileFull))
        {
            var lines = File.ReadAllLines(fileFull);

            // Duplicate keys in the file make ToDictionary throw.
            var dict = lines.Select(ParseLine).Where(kvp => kvp.Key is not null).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // Keys are matched case-sensitively against upper-cased field names, so a field named
            // Port needs the key PORT in the file.
            config = LoadFromEnvironment(config, name => dict.TryGetValue(name, out var value) ? value : null);
        }

        return config;
    }

    internal static KeyValuePair<string, string> ParseLine(string l)
    {
        var p = l.Split('=');

        // Lines starting with # or lacking an = yield a default pair whose null Key the caller
        // filters out; "PORT=80" gives ("PORT", "80").
        return l.StartsWith("#") || l.Length < 2 || p.Length < 2 ? default : new(p[0], p[1]);
    }

    public static T LoadFromEnvironment(T? config = default, Func<string, string?>? getVar = default)
    {
        config ??= Activator.CreateInstance<T>();

        getVar ??= Environment.GetEnvironmentVariable;

        var fields = typeof(T).GetFields();

        foreach (var field in fields)
        {
            var t = field.FieldType;

            var vn = field.Name.ToUpperInvariant();

            var vv = getVar(vn);

            if (vv != null)
            {
                Debug.WriteLine("env var " + vn + " = " + vv);
                // Strings are stored as given, while a string[] value is split on commas or
                // semicolons, so "a,b;c" gives three items.
                if (t == typeof(string)) field.SetValue(config, vv);
                else if (t == typeof(string[])) field.SetValue(config, vv.Split(',', ';'));
                else
                {
                    // Besides strings, only bool and int fields are parsed; an unparsable value or
                    // any other field type throws.
                    if (t == typeof(bool) && bool.TryParse(vv, out var b))
                        field.SetValue(config, b);
                    else if (t == typeof(int) && int.TryParse(vv, out var i))
                        field.SetValue(config, i);
                    else throw new Exception($"cannot parse {vv} to {t}");
                }
            }
            else Debug.WriteLine("no env var for field " + vn);
        }

        return config;
    }
}
