// Stand-in for the Microsoft.Alm.Authentication package (not served here): only the members Bob
// calls. Credentials are read with `git credential fill`, so any configured git credential
// helper is used, and git never prompts.
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Microsoft.Alm.Authentication
{
    /// <summary>
    /// The URL a credential is stored for.
    /// </summary>
    public class TargetUri
    {
        public TargetUri(string targetUrl) => Uri = new Uri(targetUrl);

        public Uri Uri { get; }

        public override string ToString() => Uri.ToString();
    }

    public class Credential
    {
        public Credential(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }
        public string Password { get; }
    }

    /// <summary>
    /// Secret store backed by git's credential helpers; the namespace is not used by them.
    /// </summary>
    public class SecretStore
    {
        public SecretStore(string @namespace)
        {
        }

        /// <summary>
        /// Runs `git credential fill` for the target; null when git fails or nothing is stored.
        /// </summary>
        internal Credential ReadCredentials(TargetUri targetUri)
        {
            Uri uri = targetUri.Uri;
            string input = $"protocol={uri.Scheme}\nhost={uri.Authority}\n";
            string path = uri.AbsolutePath.TrimStart('/');
            if (path.Length > 0)
                input += $"path={path}\n";

            var startInfo = new ProcessStartInfo("git", "credential fill")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            startInfo.Environment["GIT_TERMINAL_PROMPT"] = "0";

            string output;
            try
            {
                using Process process = Process.Start(startInfo);
                process.StandardInput.Write(input + "\n");
                process.StandardInput.Close();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    return null;
            }
            catch (Win32Exception)
            {
                // git is not installed
                return null;
            }

            string username = null, password = null;
            foreach (string line in output.Split('\n'))
            {
                if (line.StartsWith("username="))
                    username = line.Substring("username=".Length);
                else if (line.StartsWith("password="))
                    password = line.Substring("password=".Length);
            }
            return password == null ? null : new Credential(username, password);
        }
    }

    public class BasicAuthentication
    {
        private readonly SecretStore store;

        public BasicAuthentication(SecretStore credentialStore) => store = credentialStore;

        /// <summary>
        /// The stored credential for the target, or null when there is none.
        /// </summary>
        public Credential GetCredentials(TargetUri targetUri) => store.ReadCredentials(targetUri);
    }
}
