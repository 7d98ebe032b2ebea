/*
 * Describes the installed .NET Framework versions found under the NDP key in HKEY_LOCAL_MACHINE,
 * read through RegistryWOW6432. The list is built lazily on first access and then cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ALBELOR.Sys
{
  /// <summary>
  /// see http://msdn.microsoft.com/en-us/library/hh925568(v=vs.110).aspx
  /// </summary>

  public class FrameworkVersion
  {
    public static List<FrameworkVersion> _List;
    /// <summary>
    /// The parsed Version is cached here and excluded from serialization, then rebuilt from
    /// VersionString on demand; an unparsable string makes the getter throw.
    /// </summary>
    [NonSerialized]
    private Version _Version;

    public string VersionString;
    public Version Version
    {
      get { return _Version ?? (_Version = new Version(VersionString)); }
    }

    public uint Install;
    public uint ServicePack;
    public string Package;

    public bool IsInstalled => Install != 0;

    public override string ToString()
    {
      return $"version:{Version} sp:{ServicePack} install:{Install} pack:{Package}";
    }

    /// <summary>
    /// Builds the list on first access only; if reading the registry fails, an empty list is
    /// cached, so the read is not retried. The highest installed version is logged once.
    /// </summary>
    public static List<FrameworkVersion> List
    {
      get
      {
        if (_List == null)
        {

          try
          {
            _List = GetVersionsFromRegistry();
          }
          catch (Exception pex)
          {
            Trace.WriteLine($"error getting framework list: {pex}");
            _List = new List<FrameworkVersion>();
          }

          var max = _List.Where(v => v.IsInstalled).OrderByDescending(v => v.Version).FirstOrDefault();
          if (max != null)
            Trace.WriteLine($"max framework version: {max}");
        }

        return _List;
      }
    }

    /// <summary>
    /// Returns null when the key has no Version value. Otherwise it returns the entry with its SP
    /// and Install values, and with the subkey name as Package.
    /// </summary>
    private static FrameworkVersion GetVersionFromRegistry(string keyPath, string subKey)
    {
      string fullKey = keyPath;
      if (subKey != null)
        fullKey = fullKey + "\\" + subKey;

      string version = RegistryWOW6432.GetRegKey32(RegistryWOW6432.HKEY_LOCAL_MACHINE, fullKey, "Version");

      if (string.IsNullOrEmpty(version))
        return null;

      uint sp = RegistryWOW6432.GetRegKey32AsDWORD(RegistryWOW6432.HKEY_LOCAL_MACHINE, fullKey, "SP");
      uint install = RegistryWOW6432.GetRegKey32AsDWORD(RegistryWOW6432.HKEY_LOCAL_MACHINE, fullKey, "Install");

      return new FrameworkVersion
      {
        VersionString = version,
        Package = subKey,
        ServicePack = sp,
        Install = install,
      };

    }

    private static List<FrameworkVersion> GetVersionsFromRegistry()
    {
      List<FrameworkVersion> versions = new List<FrameworkVersion>();

      var kn = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
      var keys = RegistryWOW6432.GetRegKey32Subkeys(RegistryWOW6432.HKEY_LOCAL_MACHINE, kn);

      // Only child keys whose name starts with "v" are considered. A key that has its own Version
      // value gives one entry; otherwise each of its child keys that carries a Version gives an
      // entry.
      foreach (string p in keys.Where(name => name.StartsWith("v")))
      {
        string keyPath = kn + p;

        FrameworkVersion version = GetVersionFromRegistry(keyPath, null);
        if (version != null)
        {
          versions.Add(version);
        }
        else
        {
          var packageKeys = RegistryWOW6432.GetRegKey32Subkeys(RegistryWOW6432.HKEY_LOCAL_MACHINE, keyPath);
          foreach (string k in packageKeys)
          {
            version = GetVersionFromRegistry(keyPath, k);
            if (version != null)
            {
              versions.Add(version);
            }
          }
        }
      }
      return versions;
    }
  }
}
