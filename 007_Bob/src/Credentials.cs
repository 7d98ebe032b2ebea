/*
 * Loads settings and secrets once per process from a JSON file in an etc directory that is a
 * sibling of the executable's directory. The static constructor of Credentials runs on first use
 * of the class, calls EtcHandler and then fills in default author values. If the file is missing,
 * EtcHandler writes a default-serialized instance there and throws, so values must be edited
 * before a run can continue.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Bob
{
    /// <summary>
    /// keeps dynamically loaded authentification info
    /// </summary>
    public class Credentials
    {
        static Credentials()
        {
            // An exception from LoadOrCreate here surfaces as a TypeInitializationException, and
            // every later use of Credentials in the same process fails too.
            Instance = EtcHandler<Credentials>.LoadOrCreate();
            // ??= keeps any author values set in the file and fills only those that are missing or
            // null.
            Instance.AuthorName ??= "bobthebuilder";
            Instance.AuthorEmail ??= "bobthebuilder@example.com";
        }
        public static Credentials Instance;

        public string GitLabUrl;
        public string GitLabToken;
        public string GitLabUser;
        public string GitLabPassword;
        public string AuthorName;
        public string AuthorEmail;
        public string WebHookURL;
        public bool WebHookActive = true;
        public string ContainerRepoHost;
        public string ContainerRepoUser;
        public string ContainerRepoPassword;
    }
    public static class EtcHandler<T> where T: class
    {
        public static T LoadOrCreate(string fileName = null, T config = null)
        {
            string binDir = ALBELOR.Sys.Tools.ExeDirectory;

            // For an executable directory /app/bin this resolves to /app/etc.
            string etcDir = Path.GetFullPath(Path.Combine(binDir, "..", "etc"));
            if (!Directory.Exists(etcDir))
            {
                Trace.WriteLine("create etc dir " + etcDir);
                Directory.CreateDirectory(etcDir);
            }

            string type = typeof(T).Name;

            // fileName overrides the type name, so Credentials with no fileName maps to
            // Credentials.json.
            string credFile = Path.Combine(etcDir, (fileName ?? type) + ".json");
            if (!File.Exists(credFile))
            {
                config ??= Activator.CreateInstance<T>();
                string defString = JsonConvert.SerializeObject(config);
                File.WriteAllText(credFile, defString);
                Trace.WriteLine("created config file " + credFile);
                // The throw stops the caller right after the template is written, so a first run
                // never continues with default values.
                throw new Exception("config file " + credFile + " needs to be adjusted");
            }

            Trace.WriteLine("load credential file " + credFile);
            string credString = File.ReadAllText(credFile);
            config = JsonConvert.DeserializeObject<T>(credString);
            return config;
        }

    }
}
