/*
 * Serves as the abstract base for a provider-specific database. It pools open connections, runs
 * SQL text and commands, and generates DDL text for units, indexes and references. It also keeps a
 * name/value property table that persists the model as XML. Connections are handed out and
 * returned under a monitor on _ConnectionPool. ReleaseCommand returns a command's connection only
 * when the command has no transaction; connections that carry a transaction go back to the pool on
 * commit or rollback. Non-query execution is serialized across all instances by the static
 * _DbLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using ALBELOR.Sys;

namespace ALBELOR.Data
{
  public abstract class Database : System.IDisposable
  {
    public enum CheckLevel
    {
      Verify,
      Repair,
      RepairWithLoss
    }

    public class DatabaseException : Exception
    {
      public DatabaseException(string msg) : base(msg)
      { }
    }

    [Flags]
    public enum TableSQLModes
    {
      Table = 1,
      Indexes = 2,
      References = 4,
      /// <summary>
      /// All is 3, which is Table|Indexes only; References (4) and Constraints (8) must be OR-ed in
      /// explicitly.
      /// </summary>
      All = 3,
      Constraints = 8,
    }

    public string DSN;
    /// <summary>
    /// Used by BeginTransaction for every write transaction.
    /// </summary>
    public System.Data.IsolationLevel WriteIsolationLevel = System.Data.IsolationLevel.Serializable;
    public bool SupportsCommandTimeout = true;
    /// <summary>
    /// A negative value leaves the provider's own timeout in place; see SetTimeout.
    /// </summary>
    public int CommandTimeOut = -1;

    public bool DoLog = false;

    public string InsideIdentity = null;
    public string OutsideIdentity = null;
    public bool Positional = false;
    public bool WithPrimary = false;
    public bool BoxedJoin = false;

    public string ObjectPrefix = null;

    /// <summary>
    /// Holds every connection ever created by GetConnection, whether pooled or checked out;
    /// ConnectionsInUse relies on that.
    /// </summary>
    List<IDbConnection> _ConnectionList = new List<IDbConnection>();
    /* list of open connections must be not depend on connection state
     * will be called concurrently on connections
     */
    Queue<IDbConnection> _ConnectionPool = new Queue<IDbConnection>();

    /// <summary>
    /// Static, so ExecCommand calls on different Database instances also wait for each other.
    /// </summary>
    private static object _DbLock;

    public bool FullHistory = false;

    public static int OpenCommandCount;

    /// <summary>
    /// SQLName wraps identifiers with these, so "name" becomes "[name]".
    /// </summary>
    public string SQLNamePrefix = "[";
    public string SQLNameSuffix = "]";
    public string ParamNamePrefix = "@";

    public bool UpdateByMatchedDbNames = false;

    private const string ALBELORPropTab = "ALBELORProp";
    private const string ALBELORVersionTab = "ALBELORVersion";

    public const string ALBELORUserType = "ALBELORUser";
    public const string ALBELORIdName = "Id";
    public const string ALBELORVersionType = "int";
    public const string ALBELORVersionName = "ALBELORVersion";
    public const string ALBELORValidType = "datetime";
    public const string ALBELORValidFrom = "ALBELORFrom";
    public const string ALBELORValidFromAlias = "GueltigVon";
    public const string ALBELORValidUntil = "ALBELORUntil";
    public const string ALBELORValidUntilAlias = "GueltigBis";
    public const string ALBELORLastDate = "ALBELORLastDate";
    public const string ALBELORLastDateType = "datetime";
    public const string ALBELORExpiryDate = "ALBELORExpiryDate";
    public const string ALBELORExpiryDateType = "datetime";
    public const string ALBELORLastUser = "ALBELORLastUser";

    // propname for the model
    const string modelkey = "model";
    const string forceupdatekey = "forceupdate";

    Model _Model = null;
    Model _OldModel;

    const string SchemaTablesSelect = "SELECT table_schema, table_name FROM INFORMATION_SCHEMA.TABLES";

    static Database()
    {
      _DbLock = new object();
      OpenCommandCount = 0;
    }

    protected Database()
    {
    }

    #region virtual and abstract interface

    protected abstract IDbConnection NewConnection();

    public abstract IDbCommand GetCommand(string sql, IDbTransaction trans);

    public abstract IDbDataParameter GetParameter(int i, string datatype, bool required);

    public abstract void RenameTable(string oldname, string name);

    public abstract void DropTable(string name);

    public abstract void Clear();


    public abstract string DbType(Field fld);

    public virtual void OpenDesignMode()
    {

    }

    public virtual void CloseDesignMode()
    {

    }

    public abstract bool TableExists(string tab);

    public abstract DateTime GetCurrentDateTime();

    public abstract string GetShortDbName();

    protected virtual bool IsDatabaseException(Exception ex)
    {
      return ex is DatabaseException;
    }
    #endregion

    #region connection management

    public string DisplayDSN
    {
      get
      {
        // Truncates at the first ";password" or ";pwd" in any case, so "Data Source=x;Pwd=y"
        // displays as "Data Source=x".
        string low = DSN.ToLower();
        int i = low.IndexOf(";password");
        if (i < 0)
          i = low.IndexOf(";pwd");
        if (i < 0)
          i = DSN.Length;
        return DSN.Substring(0, i);
      }
    }

    public IDbConnection GetConnection()
    {
      Monitor.Enter(_ConnectionPool);
      try
      {
        IDbConnection res;
        // A new connection is opened and recorded in _ConnectionList. A pooled one is reopened if
        // it was closed while it sat in the pool.
        if (_ConnectionPool.Count == 0)
        {
          res = NewConnection();
          res.Open();
          _ConnectionList.Add(res);
        }
        else
        {
          res = _ConnectionPool.Dequeue();
          if (res.State != ConnectionState.Open)
            res.Open();
          if (res.State != ConnectionState.Open)
            Debug.WriteLine("connection not open..");
        }
        if (res.State != ConnectionState.Open)
          Debug.WriteLine("connection not open..");
        return res;
      }
      catch
      {
        throw;
      }
      finally
      {
        Monitor.Exit(_ConnectionPool);
      }
    }

    public void ReleaseConnection(IDbConnection conn)
    {
      if (conn == null)
        return;
      if (conn.State != ConnectionState.Open)
      {
        Debug.WriteLine("adding non open connection back to the pool");
      }
      if (conn.ConnectionString == string.Empty || conn.ConnectionString == null)
        Debug.WriteLine("connectionstring empty in releaseconnection");
      // No membership check is made, so the caller must return only connections obtained from
      // GetConnection, each once.
      lock (_ConnectionPool)       //to enhance performance lock with _ConnectionPool instead of this.ConnectionPool
      {
        _ConnectionPool.Enqueue(conn);
      }
    }

    public int ConnectionsInUse
    { get { return _ConnectionList.Count - _ConnectionPool.Count; } }

    public void ClearConnections()
    {
      Monitor.Enter(_ConnectionPool);
      try
      {
        // Disposing connections still held by callers would break their work, so clearing is
        // refused until every connection is back.
        if (ConnectionsInUse != 0)
          throw new Exception("all connections have to be released before pool can be cleared");
        foreach (IDbConnection conn in _ConnectionList)
        {
          conn.Dispose();
        }
        _ConnectionPool.Clear();
        _ConnectionList.Clear();
      }
      catch
      {
        throw;
      }
      finally
      {
        Monitor.Exit(_ConnectionPool);
      }
    }
    #endregion

    #region transaction management

    public IDbTransaction BeginTransaction()
    {
      IDbTransaction trans = null;
      IDbConnection conn = GetConnection();

      // The connection stays checked out until CommitTransaction or RollbackTransaction returns it
      // to the pool.
      trans = conn.BeginTransaction(WriteIsolationLevel);

      Debug.Assert(conn == trans.Connection);

      return trans;
    }

    public void CommitTransaction(IDbTransaction trans)
    {
      if (trans == null)
        return;
      IDbConnection conn = trans.Connection;
      // The connection is read before Commit because the transaction's Connection property may no
      // longer hold it afterwards.
      trans.Commit();
      ReleaseConnection(conn);
    }

    public void RollbackTransaction(IDbTransaction trans)
    {
      if (trans == null)
        return;
      IDbConnection conn = trans.Connection;
      trans.Rollback();
      ReleaseConnection(conn);
    }

    #endregion

    #region command management

    public IDbCommand GetCommand(string sql)
    {
      return GetCommand(sql, null);
    }

    public void ReleaseCommand(IDbCommand cmd)
    {
      if (cmd == null)
        return;
      // Connections of transactional commands are left alone here; the transaction owner releases
      // them.
      OpenCommandCount--;
      if (cmd.Transaction == null)
        ReleaseConnection(cmd.Connection);
      cmd.Dispose();
    }
    #endregion

    #region execution

    public void ExecSQL(IList sqllist)
    {
      ExecSQL(sqllist, -1);
    }

    public void ExecSQL(IList sqllist, int timeout)
    {
      ExecSQL(sqllist, timeout, null);
    }

    public void ExecSQL(IList sqllist, int timeout, IDbTransaction trans)
    {
      if (sqllist == null)
        return;
      // Each statement runs and releases its own command; with no transaction, an earlier
      // statement stays applied if a later one fails.
      foreach (string sql in sqllist)
        ExecSQL(sql, timeout, trans);
    }

    public int ExecSQL(string sql)
    {
      return ExecSQL(sql, -1, null);
    }

    public int ExecSQL(string sql, IDbTransaction trans)
    {
      return ExecSQL(sql, -1, trans);
    }

    public int ExecSQL(string sql, int timeout)
    {
      return ExecSQL(sql, timeout, null);
    }

    public int ExecSQL(string sql, int timeout, IDbTransaction trans)
    {
      if (sql == null)
        return 0;
      if (DoLog)
        Log("execsql " + sql);
      IDbCommand cmd = GetCommand(sql, trans);
      SetTimeout(cmd, timeout);
      return ExecAndReleaseCommand(cmd);
    }

    protected void SetTimeout(IDbCommand cmd, int timeout = -1)
    {
      if (SupportsCommandTimeout)
      {
        // Falls back to CommandTimeOut. If both are negative, cmd.CommandTimeout is not touched: a
        // timeout of -1 with CommandTimeOut 30 sets 30, and -1 with -1 sets nothing.
        if (timeout < 0)
          timeout = CommandTimeOut;
        if (timeout >= 0)
          cmd.CommandTimeout = timeout;
      }
    }

    public object ExecSQLScalar(string sql)
    {
      return ExecSQLScalar(sql, null);
    }


    internal int ExecCommand(IDbCommand cmd)
    {
      // Unlike ExecSQLScalar and GetReader, non-queries run under the process-wide lock.
      Monitor.Enter(_DbLock);
      try
      {
        int i = cmd.ExecuteNonQuery();
        return i;
      }
      catch (Exception e)
      {
        // Security exceptions propagate unwrapped; everything else becomes a DatabaseException
        // carrying the SQL text.
        if (e is System.Security.SecurityException)
          throw;
        throw new DatabaseException(GetType() + ".ExecCommand error: " +
                                     Environment.NewLine +
                                     cmd.CommandText + Environment.NewLine +
                                     e.Message);
      }
      finally
      {
        Monitor.Exit(_DbLock);
      }
    }

    /// <summary>
    /// The command is released whether the run succeeds or throws.
    /// </summary>
    public int ExecAndReleaseCommand(IDbCommand cmd)
    {
      try
      {
        return ExecCommand(cmd);
      }
      finally
      {
        ReleaseCommand(cmd);
      }
    }

    public object ExecSQLScalar(string sql, IDbTransaction trans)
    {
      if (sql == null)
        return null;
      if (DoLog)
        Log("execscalar " + sql);
      IDbCommand cmd = GetCommand(sql, trans);
      object res = null;
      try
      {
        res = cmd.ExecuteScalar();
      }
      catch (Exception e)
      {
        if (e is System.Security.SecurityException)
          throw;
        throw new DatabaseException(GetType() + ".ExecSQLScalar error: " +
                                    Environment.NewLine + sql +
                                    Environment.NewLine + e.Message);
      }
      finally
      {
        ReleaseCommand(cmd);
      }
      return res;
    }

    void Log(string msg)
    {
      Debug.WriteLine(msg);
    }

    /// <summary>
    /// The caller owns the returned reader and command and must pass both to ReleaseReader, which
    /// also returns the connection. A null sql returns null with command null.
    /// </summary>
    public IDataReader GetReader(string sql, out IDbCommand command, params IDbDataParameter[] parameters)
    {
      command = null;
      if (sql == null)
        return null;
      IDataReader reader = null;
      try
      {
        command = GetCommand(sql);
        SetTimeout(command);
        for (int i = 0; i < parameters.Length; i++)
          command.Parameters.Add(parameters[i]);
        if (DoLog)
          Log("reader " + sql);

        reader = command.ExecuteReader();
      }
      catch (Exception e)
      {
        // On failure the partial command is released here so its connection returns to the pool
        // before the wrapped exception is thrown.
        ReleaseReader(reader, command);
        reader = null;
        command = null;
        throw new DatabaseException(GetType() + ".Reader error:" +
                                     Environment.NewLine + sql +
                                     Environment.NewLine +
                                     e);
      }
      return reader;
    }

    #endregion

    #region sql syntax

    public string SQLName(Unit unit)
    {
      return SQLName(unit.DbName);
    }

    public string SQLName(Field field)
    {
      return SQLName(field.DbName);
    }

    public string SQLFullName(Field field)
    {
      return SQLName(field.Unit) + "." + SQLName(field);
    }

    public string SQLName(string s)
    {
      return SQLNamePrefix + s + SQLNameSuffix;
    }

    public virtual string SQLDate(DateTime dt)
    {
      // Dates below ParameterHelper.MinDateTime are raised to it so the literal stays in the range
      // the parameters accept.
      if (dt < ParameterHelper.MinDateTime)
      {
        Trace.WriteLine("datetime const " + dt.ToString() + " adjusted to " + ParameterHelper.MinDateTime.ToString());
        dt = ParameterHelper.MinDateTime;
      }
      // Emits an ISO-8601 literal with milliseconds, for example N'YYYY-MM-DDThh:mm:ss.fff'.
      return string.Format("N'{0:yyyy-MM-dd\\THH:mm:ss.fff}'", dt);
    }
    
    public virtual string SQLDateShort(DateTime dt)
    {
      if (dt < ParameterHelper.MinDateTime)
      {
        Trace.WriteLine("datetime const " + dt.ToString() + " adjusted to " + ParameterHelper.MinDateTime.ToString());
        dt = ParameterHelper.MinDateTime;
      }
      return string.Format("N'{0:yyyy-MM-dd}'", dt);
    }

    public virtual string SQLString(string s)
    {
      // Doubles embedded quotes, so it's becomes 'it''s'.
      if (s.IndexOf("'") >= 0)
        s = s.Replace("'", "''");
      return "'" + s + "'";
    }

    public string SQLPrefixTableName(Unit unit)
    {
      string name = SQLName(unit);
      return SQLPrefixName(name);
    }

    public string SQLPrefixTableName(string table)
    {
      string name = SQLName(table);
      return SQLPrefixName(name);
    }

    public string SQLPrefixName(string name)
    {
      // The prefix goes in front of the already-quoted name, for example ObjectPrefix "dbo." gives
      // dbo.[T].
      if (ObjectPrefix != null)
        return (ObjectPrefix + name);
      else
        return name;
    }

    public string ParamName(int i)
    { return ParamNamePrefix + "p" + i.ToString(); }

    public virtual string ParamNameSQL(int i)
    {
      return ParamName(i);
    }

    public virtual string IdentSQL(string table, string sql)
    {
      return sql;
    }

    /// <summary>
    /// Returns "default X" or an empty string. Without an explicit default, optional fields and id
    /// fields get none; required ones get a type-based zero value, so a required int gives "default
    /// 0".
    /// </summary>
    public string DefaultVal(Field field)
    {
      string defval = string.Empty;
      if (field.DefaultVal != null)
        defval = field.DefaultVal;
      else
      {
        if (!field.Required)
          return defval;
        if (field.IsIdField)
          return defval;
      }
      switch (field.Type)
      {
        case "bool":
          if (defval == string.Empty)
            defval = "0";
          else
          {
            bool b;
            // "true" maps to "1" and "false" to "0"; unparseable text is kept as written.
            if (Boolean.TryParse(defval, out b))
              defval = b ? "1" : "0";
          }
          break;
        case "int":
        case "money":
        case "decimal":
        case "float":
        case "double":
          if (defval == string.Empty)
            defval = "0";
          break;
        case "text":
        case "string":
          if (defval != string.Empty)
            defval = "'" + defval.Replace("'", "\\'") + "'";
          break;
        case "datetime":
          // An empty default, which is only possible for a required field, falls back to
          // Common.DateTimeMin, rendered as a date-only literal.
          DateTime dt = (defval != string.Empty) ? field.DefaultValDateTime : Common.DateTimeMin;
          defval = SQLDateShort(dt);
          break;
        default:
          // Types outside the listed cases get "0" only when they are references; this replaces
          // any explicit default such a field had.
          if (field.IsReference)
            defval = "0";
          break;
      }
      if (defval != string.Empty)
        defval = "default " + defval;
      return defval;
    }

    public IList CreateTableSQL(Unit unit)
    {
      return CreateTableSQL(unit, null, TableSQLModes.All);
    }

    /// <summary>
    /// Statements come out in a fixed order: create table, then indexes, then foreign keys, then
    /// default constraints, each according to its mode bit. A null unit returns null, and a null
    /// tablename means unit.DbName.
    /// </summary>
    public IList CreateTableSQL(Unit unit, string tablename, TableSQLModes mode)
    {
      if (unit == null)
        return null;
      ArrayList res = new ArrayList();
      if (tablename == null)
        tablename = unit.DbName;
      if ((mode & TableSQLModes.Table) > 0)
      {
        StringBuilder table = new StringBuilder();
        table.Append("create table " + SQLPrefixTableName(tablename) + Environment.NewLine +
                     "(" + Environment.NewLine);
        CreateTableFields(table, unit);
        table.Append(")" + Environment.NewLine);
        res.Add(table.ToString());
      }
      if ((mode & TableSQLModes.Indexes) > 0)
      {
        foreach (Index index in unit.Indexes)
        {
          string idx = CreateIndexSQL(index, tablename, unit);
          res.Add(idx);
        }
      }
      if ((mode & TableSQLModes.References) > 0)
      {
        foreach (Field field in unit.Fields)
        {
          string s = CreateFieldRefSQL(field, tablename);
          if (s != null)
            res.Add(s);
        }
      }
      if ((mode & TableSQLModes.Constraints) > 0)
      {
        // Defaults already appear inline in the column definitions; this mode adds them again as
        // separate alter statements.
        AddFieldConstraintsForTable(res, unit, tablename);
      }

      return res;
    }

    private string CreateFieldRefSQL(Field field, string tablename)
    {
      if (!field.IsReference)
        return null;
      // The constraint name joins "fk", the unit's DbName and the field's Name, so field
      // CustomerId of unit Order gives [fkOrderCustomerId].
      string sql = "alter table " + SQLPrefixTableName(tablename) + Environment.NewLine +
                   "add constraint " + SQLName("fk" + field.Unit.DbName + field.Name) + Environment.NewLine +
                   "foreign key ( " + SQLName(field) + " ) references " + 
                   SQLPrefixTableName(field.RefUnit) + " ( " + SQLName(field.RefUnit.IDField) + " ) " + Environment.NewLine;
      return sql;
    }

    private string CreateIndexSQL(Index idx, string tn, Unit unit)
    {
      StringBuilder table = new StringBuilder();
      CreateTableIndexHeader(table, idx, tn);
      table.Append(Environment.NewLine + "(" + Environment.NewLine);
      // The index's fields are resolved through its own unit, so an index from another unit would
      // name foreign columns.
      if (idx.Unit != unit)
        throw new Exception("unit and index.unit do not match");
      CreateTableIndexFields(table, idx);
      table.Append(")" + Environment.NewLine);
      if (idx.Primary && WithPrimary)
        table.Append(" with primary" + Environment.NewLine);
      return table.ToString();
    }

    private void CreateTableIndexFields(StringBuilder sql, Index idx)
    {
      int i = 0;
      Unit unit = idx.Unit;
      foreach (Field field in idx.Fields)
      {
        // The column is looked up through the unit by field name, so the unit's DbName for that
        // field is used. Every field except the last gets a trailing comma.
        sql.Append("\t" + SQLName(unit[field.Name]));
        if (field.Descending)
          sql.Append(" desc");
        if (++i < idx.Fields.Count)
          sql.Append(",");
        sql.Append(Environment.NewLine);
      }
    }

    private void CreateTableIndexHeader(StringBuilder sql, Index index, string tablename)
    {
      // Without WithPrimary, a primary index becomes an alter-table primary key. With it, a normal
      // create index is emitted and CreateIndexSQL appends "with primary". Unique is never written
      // for a primary index.
      if (index.Primary && !WithPrimary)
      {
        sql.Append("alter table " + SQLPrefixTableName(tablename) + Environment.NewLine +
                   "add primary key");
      }
      else
      {
        sql.Append("create");
        if (index.Unique && !index.Primary)
          sql.Append(" unique");
        sql.Append(" index " + SQLName(index.Name) + " on " +
                   SQLPrefixTableName(tablename));
      }
    }

    private void CreateTableFields(StringBuilder sql, Unit unit)
    {
      ArrayList flds = new ArrayList();
      foreach (Field field in unit.Fields)
      {
        if (!field.IsColumn)
          continue;
        // The id field is always not null, even when not marked Required.
        bool required = field.Required || field == unit.IDField;
        string f = SQLName(field) + " " + DbType(field) +
                 (required ? " not null " : " null ") +
                 DefaultVal(field);
        flds.Add(f);
      }
      int cnt = 0;
      foreach (string s in flds)
      {
        if (cnt++ > 0)
          sql.Append(("," + Environment.NewLine));
        sql.Append("\t" + s);
      }
      sql.Append(Environment.NewLine);
    }

    private void AddFieldConstraintsForTable(ArrayList sql, Unit unit, string tablename)
    {
      foreach (Field field in unit.Fields)
      {
        if (!field.IsColumn)
          continue;
        string s = DefaultVal(field);
        if (!string.IsNullOrEmpty(s))
        {
          string line = "alter table " + SQLName(tablename) + " add " +
            s + " for " + SQLName(field);
          sql.Add(line);
          // An empty string follows each constraint statement in the list.
          sql.Add(string.Empty);
        }
      }
    }

    public virtual IList CreateTableProcs(Unit unit)
    { return null; }
    #endregion

    #region model management

    public bool ForceModelUpdate
    {
      get
      {
        // Only the existence of the property counts, so any stored value, even "false", reads as
        // true.
        string val = GetProp(forceupdatekey, null);
        if (val == null)
          return false;
        return true;
      }
      set
      {
        if (!value)
          DeleteProp(forceupdatekey, null);
        else
          SetProp(forceupdatekey, "true", null, null);
      }
    }

    public Model OldModel
    { get { return _OldModel; } }

    public Model Model
    {
      get
      {
        // The model is loaded lazily from the long value and only after the property table exists;
        // a missing property leaves it null and is retried on the next read.
        if (_Model == null && IsALBELORPrepared)
        {
          string s = GetPropLong(modelkey, null);
          if (s != null)
          {
            _Model = new Model();
            _Model.LoadFromXMLString(s);
          }
        }
        return _Model;
      }
      set
      {
        if (_Model == value)
          return;
        // The replaced model is kept in OldModel. Assigning null does not delete the stored
        // property.
        _OldModel = _Model;
        _Model = value;
        if (_Model == null)
          return;
        SetProp(modelkey, null, _Model.ToString(), null);
      }
    }
    #endregion

    public bool TableExists(Unit unit)
    {
      return TableExists(unit.DbName);
    }

    protected virtual string ListTableSQL
    {
      get { return "SELECT table_schema, table_name FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE'"; }
    }

    public virtual IEnumerable<string> TableList
    {
      get
      {
        return GetColumnContent(ListTableSQL, "table_name");
      }
    }

    protected virtual string ListViewSQL
    {
      get { return "SELECT table_schema, table_name FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='VIEW'"; }
    }

    public virtual IEnumerable<string> ViewList
    {
      get
      {
        return GetColumnContent(ListViewSQL, "table_name");
      }
    }

    /// <summary>
    /// Runs as a deferred iterator: the query executes on the first MoveNext, and the DataImport is
    /// disposed when enumeration ends or the enumerator is disposed.
    /// </summary>
    public IEnumerable<string> GetColumnContent(string sql, string column)
    {
      using (DataImport tables = new DataImport(this, DataImport.Modes.SQL, sql, null))
      {
        while (tables.Read())
        {
          string table = tables.GetString(column);
          yield return table;
        }
      }
    }

    public bool IsALBELORPrepared
    {
      get
      {
        // The database counts as prepared exactly when the property table exists.
        return TableExists(ALBELORPropTab);
      }
    }

    public virtual void Create()
    {
      throw new Exception("create not implemented");
    }

    public string GetProp(string name, IDbTransaction trans)
    {
      return GetProp(name, false, trans);
    }

    public bool GetPropBool(string name, IDbTransaction trans)
    {
      string prop = GetProp(name, false, trans);
      if (prop == null)
        return false;
      // Boolean.Parse throws on any stored text other than true or false.
      return Boolean.Parse(prop);
    }

    public void SetPropBool(string name, bool val, IDbTransaction trans)
    {
      SetProp(name, val.ToString(), null, trans);
    }

    public const int PropIntNotFound = int.MinValue;

    public int GetPropInt(string name, IDbTransaction trans)
    {
      string prop = GetProp(name, false, trans);
      // A missing property returns int.MinValue, so that value cannot be told apart from a stored
      // one.
      if (prop == null)
        return PropIntNotFound;
      return Int32.Parse(prop);
    }

    public void SetPropInt(string name, int val, IDbTransaction trans)
    {
      SetProp(name, val.ToString(), null, trans);
    }

    public string GetPropLong(string name, IDbTransaction trans)
    {
      return GetProp(name, true, trans);
    }

    public string GetProp(string name, bool getlval, IDbTransaction trans)
    {
      if (DoLog)
        Log("getprop " + name + " lval:" + getlval);
      // Short values live in "value" and long ones such as the model XML in "longvalue". A null
      // name is treated as an empty one.
      string cf = getlval ? "longvalue" : "value";
      object prop = null;
      prop = ExecSQLScalar("select " + SQLName(cf) +
                           " from " + SQLName(ALBELORPropTab) +
                           " where " + SQLName("name") + "=" + SQLString(name ?? string.Empty),
                           trans);
      if (DoLog)
        Log("propval " + Tools.ObjString(prop));
      if (prop != null && prop != DBNull.Value)
      {
        return (string)prop;
      }
      else
        return null;
    }

    public void SetProp(string name, string sval, string lval, IDbTransaction trans)
    {
      // Written as delete then insert. With a null trans these are two separate statements, so a
      // failed insert leaves the property deleted.
      DeleteProp(name, trans);
      string paramsval = ParamNameSQL(0);
      string paramlval = ParamNameSQL(1);
      string sql = "insert into " + SQLName(ALBELORPropTab) + " ( " + SQLName("name") +
                   ", " + SQLName("value") + ", " + SQLName("longvalue") + " ) " +
                   "values ( " + SQLString(name ?? string.Empty) + ", " + paramsval + ", " + paramlval + " )";
      IDbCommand cmd = GetCommand(sql, trans);
      IDbDataParameter p1 = GetParameter(0, "string", true);
      IDbDataParameter p2 = GetParameter(1, "text", true);
      cmd.Parameters.Add(p1);
      cmd.Parameters.Add(p2);
      // Null values go in as DBNull so the column is stored as SQL NULL.
      p1.Value = sval;
      if (sval == null)
        p1.Value = DBNull.Value;
      p2.Value = lval;
      if (lval == null)
        p2.Value = DBNull.Value;
      ExecAndReleaseCommand(cmd);
    }

    public void DeleteProp(string name, IDbTransaction trans)
    {
      ExecSQL("delete from " + SQLName(ALBELORPropTab) + " where " + SQLName("name") + "=" + SQLString(name ?? string.Empty), trans);
    }

    /// <summary>
    /// Compare-and-swap: the row changes only if its value still equals oldval, and the result says
    /// whether any row was updated.
    /// </summary>
    public bool UpdateProp(string name, string val, string oldval, IDbTransaction trans)
    {
      string sql = "update " + SQLName(ALBELORPropTab) + " set " + SQLName("value") + "=" + SQLString(val ?? string.Empty) + " " +
                   "where " + SQLName("name") + "=" + SQLString(name ?? string.Empty) + " and " + SQLName("value") + "=" + SQLString(oldval ?? string.Empty);
      IDbCommand cmd = GetCommand(sql, trans);
      int res = ExecAndReleaseCommand(cmd);
      return res != 0;
    }

    static Random _Random = new System.Random();

    public static void WaitRandomTime()
    {
      // Sleeps 5 to 99 ms, since the upper bound of Next is exclusive.
      System.Threading.Thread.Sleep(_Random.Next(5, 100));
    }

    /// <summary>
    /// Increments optimistically. If prop is "4", it tries to set "5" where the value is still "4";
    /// if another writer got there first, no row changes, and it sleeps and rereads. A missing
    /// property is first created as "0".
    /// </summary>
    public int IncProp(string name, IDbTransaction trans)
    {
      while (true)
      {
        string prop = GetProp(name, trans);
        if (prop == null)
        {
          prop = "0";
          SetProp(name, prop, null, trans);
        }
        int i = Int32.Parse(prop) + 1;
        string vall = i.ToString();
        if (UpdateProp(name, vall, prop, trans))
          return i;
        WaitRandomTime();
      }
    }

    internal void ReleaseReader(IDataReader reader, IDbCommand cmd)
    {
      if (reader != null)
      {
        // The reader must be closed before ReleaseCommand returns its connection to the pool.
        reader.Close();
        reader.Dispose();
      }
      ReleaseCommand(cmd);
    }

    public string SQLSelectAll(string table)
    {
      return "select * from " + SQLPrefixTableName(table);
    }

    public void Dispose()
    {
      // Throws if any connection is still checked out.
      ClearConnections();
    }

    internal void CheckProperties()
    {

    }

    internal int GetLastUpdateVersionProp()
    {
      return GetLastUpdateVersionProp(null);
    }

    internal int GetLastUpdateVersionProp(IDbTransaction trans)
    {
      // Returns PropIntNotFound when the counter property does not exist yet.
      return GetPropInt("$$versioncounter", trans);
    }

    public virtual void CheckAndRepair(CheckLevel repair)
    {

    }

    public static Database OpenOrCreateFileDatabase(string pathOrDsn)
    {
      if (pathOrDsn == null)
        throw new System.ArgumentNullException("path for database cannot be null");
      Database db;

      string path = pathOrDsn;
      // A string containing '=' is treated as a DSN, and its Data Source entry, without a
      // |DataDirectory| prefix, is the file checked.
      if (DataSourceName.IsDSN(path))
      {
        DataSourceName dsn = new DataSourceName(path);
        path = dsn.FilePath;
      }
      // Existence is checked before construction, so Create runs only for a file that was absent
      // beforehand.
      bool exists = System.IO.File.Exists(path);
      string ext = Path.GetExtension(path).ToLower();

      // The original string, not the extracted path, is passed to SqlceDatabase.
      db = new SqlceDatabase(pathOrDsn);
     
      if (!exists)
        db.Create();
      return db;
    }
  }
}
