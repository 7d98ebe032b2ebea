/*
 * Parses and rebuilds semicolon-separated connection strings of name=value pairs and builds a
 * fixed file-database connection string. The raw string and the parsed collection are two views of
 * the same data, and only one is kept current at a time. The indexer parses the string on first
 * use and clears the string when a value is set. The DSN getter later rebuilds the string from the
 * collection.
 */
using System;
using System.Text;
using System.Collections.Specialized;

namespace ALBELOR.Data
{
  public class DataSourceName
  {
    /// <summary>
    /// Lowercased once so FilePath can compare it with a lowercased value.
    /// </summary>
    private static string _DataDictPrefix = "|DataDirectory|".ToLower();

    private const char PropSeparator = ';';
    private const char NameValueSeparator = '=';

    private NameValueCollection _Properties;

    /// <summary>
    /// Null means the string must be rebuilt from _Properties on the next DSN read.
    /// </summary>
    private string _DSN = null;

    public DataSourceName()
    { }

    public static bool IsDSN(string dsn)
    { return dsn.Contains("="); }

    public DataSourceName(string dsn)
    {
      _DSN = dsn;
    }
    
    public string DSN
    {
      get 
      {
        // Keys come out lowercased because BuildProperties and the indexer store them that way. A
        // key with an empty value is written without '=', so "Mode=" becomes "mode".
        if (_DSN == null && _Properties != null)
        {
          StringBuilder s = new StringBuilder();
          foreach (string key in _Properties)
          {
            string value = _Properties[key];
            if (s.Length > 0)
              s.Append(PropSeparator);
            s.Append(key);
            if (value != null && value != string.Empty)
            {
              s.Append(NameValueSeparator);
              s.Append(value);
            }
          }
          _DSN = s.ToString();
        }
        return _DSN;
      }
 
      set 
      {
        _DSN = value;
        // Dropping the parsed collection forces the next indexer call to parse the new string.
        _Properties = null;
      }
    }

    public string this[string name]
    {
      get
      {
        BuildProperties();
        // Lookup is case-insensitive because keys are stored lowercased; a missing key yields
        // null.
        return _Properties[name.ToLower()];
      }
      set
      {
        BuildProperties();
        _Properties[name.ToLower()] = value;
        _DSN = null;
      }
    }

    public string FilePath
    {
      get 
      {
        string s = this["Data Source"];
        // Strips a leading "|DataDirectory|" in any case, so "|DataDirectory|a.sdf" gives "a.sdf".
        // Throws if the DSN has no Data Source entry, because s is then null.
        if (s.ToLower().StartsWith(_DataDictPrefix))
          s = s.Substring(_DataDictPrefix.Length);
        return s;
      }
    }

    void BuildProperties()
    {
      if (_Properties != null)
        return;
      _Properties = new NameValueCollection();
      if (_DSN == null)
        return;
      string[] ps = _DSN.Split(PropSeparator);
      foreach (string p in ps)
      {
        string name = p;
        string value = string.Empty;
        // Only the first '=' splits, so "k=a=b" gives key "k" and value "a=b". A part without '='
        // gets an empty value.
        int i = p.IndexOf(NameValueSeparator);
        if (i >= 0)
        {
          name = p.Substring(0,i);
          value = p.Substring(i+1);
        }
        // Add on a NameValueCollection merges a repeated key into one comma-joined value rather
        // than replacing it.
        _Properties.Add(name.ToLower(), value);
      }

    }

    static public string JetDsn(string mdb)
    {
      return JetDsn(mdb, true);
    }

    static public string JetDsn(string mdb, bool connpool)
    {
      return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdb + 
             ";Jet OLEDB:Database Locking Mode=1"; 
    }
  }
}
