using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using ALBELOR.Sys;

namespace ALBELOR.Net
{
    /// <summary>
    /// This structure encapsulates and IP address, port, and certificate.
    /// The certificate is loaded from a PFX file with password protection.
    /// This structure is convenient for passing the resulting certificate
    /// to Kestrel, .Net HTTPClient, or WebSocket implementations in an easy-to-use
    /// format.
    /// </summary>
    public class IPAddrPortCert
    {
        /// <summary>
        /// This IP address, default to any address.
        /// </summary>
        public System.Net.IPAddress IPAddr = System.Net.IPAddress.Any;

        /// <summary>
        /// This IP port, default to 80.
        /// </summary>
        public int Port = 80;

        public string Mask;

        /// <summary>
        /// This certificate, null by default. Set if the LoadCertificate function
        /// is called.
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate = null;

        /// <summary>
        /// File path for the PFX file, if one was specified in LoadCertificate.
        /// </summary>
        private string CertificatePath;

        /// <summary>
        /// File timestamp for the PFX file, populated as part of LoadCertificate.
        /// </summary>
        private DateTime CertificateTimestamp;

        /// <summary>
        /// Password, if one was specified in LoadCertificate.
        /// </summary>
        private string CertificatePassword;

        /// <summary>
        /// Construct with a specific IP address, port, and optional
        /// certificate.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="certFilePath"></param>
        /// <param name="certPassword"></param>
        public IPAddrPortCert(IPAddress ipAddress, int port, string certFilePath = null, string? certPassword = null)
        {
            IPAddr = ipAddress;
            Port = port;

            if (certFilePath != null)
                LoadCertificate(certFilePath, certPassword);
        }

        /// <summary>
        /// Copy con.
        /// </summary>
        /// <param name="original"></param>
        public IPAddrPortCert(IPAddrPortCert original)
        {
            IPAddr = original.IPAddr;
            Port = original.Port;
            CertificatePath = original.CertificatePath;
            CertificatePassword = original.CertificatePassword;
            // The certificate object is shared with the original, not duplicated.
            Certificate = original.Certificate;
            CertificateTimestamp = original.CertificateTimestamp;
        }

        /// <summary>
        /// Parse a string formatted in a way similar to the way as httpcfg.exe for registering
        /// a certificate with URLACL (netsh http add ... in Vista/Win7 and above)
        /// ipaddress:port,pfxPath,pfxPassword
        /// IP address, port, PFX path, PFX password; the PFX path must be on the local machine
        /// Examples:
        /// 127.0.0.1:443,C:\TempSys\foo.pfx,MyPassword
        /// 127.0.0.1:443 no certificate
        /// You may omit the port (80 is applied).
        /// We currently do not lookup names, that would require a background async DNS lookup,
        /// so you must use numeric for the IP address portion.
        /// </summary>
        /// <param name="addrPortCert"></param>
        public IPAddrPortCert(string addrPortCert)
        {
            if (string.IsNullOrEmpty(addrPortCert))
                return;

            // Commas and semicolons are both accepted as field separators.
            string[] fields = addrPortCert.Split(new char[] { ',', ';' });
            string ipAddr = fields[0];
            // The port is split off at the first colon, before any "/mask" is removed, so a mask
            // written after the port stays in the port text and int.Parse throws.
            int cidrpos = ipAddr.IndexOf(":");
            if (cidrpos > 0)
            {
                Port = int.Parse(ipAddr.Substring(cidrpos + 1));
                ipAddr = ipAddr.Substring(0, cidrpos);
            }

            // The certificate is loaded before the address is parsed, so it is attached even if
            // the address parts later throw.
            if (fields.Length >= 2)
                LoadCertificate(fields[1], fields.Length >= 3 ? fields[2] : null);

            cidrpos = ipAddr.IndexOf("/");
            if (cidrpos > 0)
            {
                this.Mask = ipAddr.Substring(cidrpos + 1);
                ipAddr = ipAddr.Substring(0, cidrpos);
            }

            // An empty address or "*" keeps the default IPAddress.Any.
            if (ipAddr == string.Empty || ipAddr == "*")
                return;

            // Not using framework because of IPv6 does not parse the way most people expect IP addresses to parse.
            string[] addrFields = ipAddr.Split('.');
            // Only dotted IPv4 with exactly four parts is accepted; each part must be 0 to 255 or
            // byte.Parse throws.
            if (addrFields.Length != 4)
                throw new Exception("ipaddress " + ipAddr + " cannot be parsed");
            byte[] ipAddressBytes = new byte[4];
            for (int i = 0; i < 4; i++)
                ipAddressBytes[i] = byte.Parse(addrFields[i]);
            IPAddr = new System.Net.IPAddress(ipAddressBytes);
        }

        public override bool Equals(object obj)
        {
            var arg = obj as IPAddrPortCert;
            // Addresses are compared by value, so two equal addresses parsed separately are equal.
            return arg != null ?
                (object.Equals(this.IPAddr, arg.IPAddr) && (this.Port == arg.Port) && (Certificate != null ? Certificate.Equals(arg.Certificate) : Certificate == arg.Certificate))
            :
                base.Equals(obj)
            ;
        }

        public override int GetHashCode()
        {
            // XOR of the parts; a null certificate contributes 0.
            return IPAddr.GetHashCode() ^ Port ^ (Certificate?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return (Certificate != null ? "ssl " : string.Empty) + AddressAndPort;
        }

        /// <summary>
        /// Relative path from CertifcatePath that CertificateInfo
        /// is serialized, after we match it against the server's fully qualified host.
        /// </summary>
        private string CertificateInfoPath
        {
            get
            {
                return GetInfoFilePath(CertificatePath);
            }
        }

        private static string GetInfoFilePath(string pfxPath)
        {
            return Path.ChangeExtension(pfxPath, "json");
        }

        /// <summary>
        /// Load a client certificate from PFX, must have login/password for PFX.
        /// specify a pfx certificate.
        /// bin\ssl\serverkey1.pfx,serverkey1
        /// The first portion is the .pfx file, and the last is the password.
        /// </summary>
        /// <param name="certPfxPath"></param>
        /// <param name="certPassword"></param>
        public void LoadCertificate(string certPfxPath, string? certPassword)
        {
            CertificatePath = certPfxPath;
            // A path that does not exist as given is resolved against the executable directory
            // when relative, then made absolute, so later file checks do not depend on the current
            // directory.
            if (!File.Exists(CertificatePath))
            {
                if (!Path.IsPathRooted(certPfxPath))
                    certPfxPath = Path.Combine(Tools.ExeDirectory, certPfxPath);
                CertificatePath = Path.GetFullPath(certPfxPath);
            }
            Debug.WriteLine($"trying to load certificate {certPfxPath} [{CertificatePath}]");
            CertificatePassword = certPassword;
            ReloadCertificate();
        }

        // Load a private key from PFX, but never store it.
        private System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificateFromPath()
        {
            var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(CertificatePath, CertificatePassword);
            return certificate;
        }

        /// <summary>
        /// Reload certificate if it has changed on disk.
        /// </summary>
        public void ReloadCertificate()
        {
            try
            {
                // Renewal runs before the timestamp check so that a freshly exported PFX has a new
                // write time and is picked up by the reload below in the same call.
                RefreshCertificate();

                // Reload is driven by the file's last write time, not its contents; a file
                // rewritten with an unchanged timestamp is not reloaded.
                var timestamp = File.GetLastWriteTimeUtc(CertificatePath);
                if (timestamp != CertificateTimestamp)
                {
                    Certificate = GetCertificateFromPath();
                    CertificateTimestamp = timestamp;
                    Trace.WriteLine($"load certificate {CertificatePath} {Certificate.Subject} valid={Certificate.NotAfter} for {this}");
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so Certificate keeps its previous value, which may
                // still be null.
                Trace.WriteLine($"error loading certificate {CertificatePath} for {this}: {ex.Message}");
            }
        }

        private static bool WarnAboutPorts = true;

        /// <summary>
        /// If the current certificate is missing or is expiring in less than 7 days from now, 
        /// Renew
        /// </summary>
        public void RefreshCertificate(string? binDir = null)
        {
            // Renewal is only attempted on port 443; other ports return at once, and the message
            // is traced only the first time across all instances because WarnAboutPorts is static.
            if (this.Port != 443)
            {
                if (WarnAboutPorts)
                {
                    Trace.WriteLine("auto cert creation requires port 80 and port 443");
                    WarnAboutPorts = false;
                }
                return;
            }
            // The certificate is read from disk here rather than taken from Certificate, so
            // renewal decisions follow the file's current contents.
            var certificate = File.Exists(CertificatePath) ? GetCertificateFromPath() : null;
            //we can cache the CertiticateInfo that is not secret, all information about
            //what we need to provision requests. this lets us build unattended structures which
            //can be spawned.

            string certificateConfigPath = CertificateInfoPath;
            // An existing info file always wins over generation; the generated one is saved beside
            // the PFX with a .json extension, so later runs reuse it unattended.
            var info = !File.Exists(certificateConfigPath)
                ? GenerateCertificateInfo(certificate)
                : CertificateInfo.Load(certificateConfigPath)
                ;

            if (certificate != null)
            {
                // Renewal happens only when NotAfter is within 7 days; a certificate expiring in
                // 10 days returns early, one expiring in 5 days goes on to request a new one.
                var expiresAfter = DateTime.Now.AddDays(7);
                var expiration = certificate.NotAfter;
                if (expiration > expiresAfter)
                    return;
                Trace.WriteLine($"certificate {CertificatePath} expires {expiration}, less than {7} days from now");
            }
            else
                Trace.WriteLine($"acquiring new certificate for {info} in {CertificatePath}");

            if (binDir == null)
                binDir = Tools.ExeDirectory;

            var sslDir = Path.GetFullPath(Path.Combine(binDir, "..", "ssl"));
            var stateDir = Path.Combine(sslDir, "config");
            var webRoot = sslDir;
            var password = info.Password;
            var eMail = info.EMail;
            var args = info.SubjectNames
                .SelectMany(d => new[] { "--dns", d })
                .Concat(new[] {
                    "--accept-tos",
                    "--email", eMail,
                    "--state", stateDir,
                    "--web-root-path", webRoot,
                    
                    "--challenge-type", "http-01",
                    
                    "--test-challenges",
                    "--wait-for-test:600",

                    "--answer-challenges",
                    "--wait-for-authz",
                    "--finalize",

                    "--key-algor", "ec",
                    "--key-size", "256",
                    "--wait-for-cert",
                    "--export-pfx", CertificatePath,
                    "--export-pfx-password", password,
                })
                .ToArray()
                ;

            // The password argument is masked in the trace, and arguments containing spaces are
            // quoted so the logged line can be pasted as a command.
            Trace.WriteLine("preparing to run ACMECLI.dll " + string.Join(' ', args.Select(arg => arg == password ? "****" : arg.Contains(" ") ? "\"" + arg + "\"" : arg)));

            try
            {
                // The type is first looked up by name in the loaded assemblies; only when that
                // fails is ACMECLI.dll loaded from the application base directory, and that load
                // is cached in ACMECLIAssembly so it happens at most once per process.
                Type? acmeCliProgramType = Type.GetType("ACMECLI.Program");
                if (acmeCliProgramType == null)
                {
                    if (ACMECLIAssembly == null)
                    {
                        var acmeCliAssemlyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ACMECLI.dll");
                        ACMECLIAssembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(acmeCliAssemlyPath);
                    }
                    // First throws if the loaded assembly exports no ACMECLI.Program; that is
                    // caught and traced below.
                    acmeCliProgramType = ACMECLIAssembly.ExportedTypes.First(t => t.FullName == "ACMECLI.Program");
                }
                var entryPoint = acmeCliProgramType.GetMethod("Main");
                entryPoint.Invoke(null, new object[] { args });
                Trace.WriteLine($"acmeclient run finished");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"error running acmeclient: {ex}");
            }
        }
        private static Assembly? ACMECLIAssembly = null;

        private CertificateInfo GenerateCertificateInfo(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            var password = CertificatePassword != null ? CertificatePassword : "123CertPwd";
            var info = new CertificateInfo(certificate, password);

            string certificateConfigPath = CertificateInfoPath;
            info.Save(certificateConfigPath);

            // The info file is saved before this throw, so a template exists for the user to
            // complete on the next run.
            if (certificate == null)
                throw new Exception("please update " + certificateConfigPath + " with the full cert info");
            return info;
        }

        public string AddressAndPort { get { return $"{IPAddr}:{Port}"; } }

        /// <summary>
        /// The scheme follows whether a certificate is loaded, not the port.
        /// </summary>
        public string BaseURL { get { return $"{(Certificate != null ? "https:" : "http:")}//{LocalHostForAllZero(IPAddr)}:{Port}"; } }

        private string LocalHostForAllZero(IPAddress ipAddress)
        {
            var result = ipAddress.ToString();
            return result == "0.0.0.0" ? "127.0.0.1" : result;
        }
    }
}
