/*
 * Holds the subject names, password and e-mail for a certificate and persists them as indented
 * JSON with Newtonsoft.Json, creating the target directory when saving.
 */
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace ALBELOR.Net;

public class CertificateInfo
{
    public string[] SubjectNames;
    public string Password;
    public string EMail;

    public override string ToString()
    {
        return SubjectNames[0];
    }

    internal void Save(string certificateInfoPath)
    {
        var path = Path.GetDirectoryName(certificateInfoPath);
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
        var greyJson = JsonConvert.SerializeObject(this, Formatting.Indented);
        File.WriteAllText(certificateInfoPath, greyJson);
    }

    public static CertificateInfo Load(string certificateInfoPath)
    {
        var greyJson = File.ReadAllText(certificateInfoPath);
        return JsonConvert.DeserializeObject<CertificateInfo>(greyJson);
    }

    public CertificateInfo()
    {
    }

    public CertificateInfo(X509Certificate2 certificate, string certPassword)
    {
        var host = certificate?.GetNameInfo(X509NameType.DnsName, false) ?? "www.example.com";
        SubjectNames = new string[] { host };
        Password = certPassword;
        EMail = certificate?.GetNameInfo(X509NameType.EmailName, false) ?? "ssl@" + host;
    }
}
