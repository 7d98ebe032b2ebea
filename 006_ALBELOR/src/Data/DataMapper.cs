/*
 * Maps rows of one model unit to IDataObject instances and back. Each mapper keeps an identity map
 * from id to object, locked on every access, so lookup, creation and loading by id return the same
 * instance for an id. Setting Workspace resolves the Unit from the stored unit name; only after
 * that may Database be set, which builds the parameterized statements used for loading and
 * committing. Loads read rows through a data reader and let subclasses fill objects in
 * LoadFromReader. Commits pick the insert, update, delete or expiry statement from each object's
 * state and let subclasses bind values in SetParam.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text;
using System.IO;

using ALBELOR.Math;
using ALBELOR.Sys;

namespace ALBELOR.Data
{
	///<summary>
	/// Mapper from datamapper to haschilds, haslistitems, matches and locatableitemslist
	///</summary>
	public abstract class DataMapper 
	{
		/// <summary>
		/// Static, so turning it on traces SQL text, loaded ids and command parameters of every
		/// mapper to the debug output.
		/// </summary>
		public static bool DoLog = false;
		/// <summary>
		/// When true, both Commit overloads for single objects return before running any command,
		/// so this mapper writes nothing.
		/// </summary>
		public bool ReadOnly = false;

		/// <summary>
		/// Lookup IDataObject instances
		/// </summary>
		protected Hashtable _ObjectMap = new Hashtable();
		/// <summary>
		/// Set by InitProperties from whether the unit has a version field; it stays false until
		/// that runs.
		/// </summary>
		private bool _HasVersion = false;


		/// <summary>
		/// The DbName of the Unit that the instance supports 
		/// </summary>
		protected string _UnitName;

		protected Workspace _Workspace;

		public Unit Unit 
		{  
			get { return this._Unit; }
		}

		/// <summary>
		/// null if no Id field defined for unit
		/// </summary>
		protected internal Unit _Unit = null;

		/// <summary>
		/// Needs _Unit to be resolved through Workspace before it is read while a database is
		/// attached, since it dereferences the unit.
		/// </summary>
		public bool HasCounter 
		{  
			get { return _Database != null && _Unit.IsTable && this._Unit.IDField != null && ! _Unit.External; }
		}

		public bool HasVersion 
		{  
			get { return _HasVersion; }
		}

		protected Database _Database;

		public Workspace Workspace 
		{  
			get { return _Workspace; }

			set
			{
				_Workspace = value;

				// Resolves the unit from _UnitName on each assignment, so _UnitName must be set
				// before a workspace is assigned; the Database setter relies on this unit.
				_Unit = _Workspace.Model.Unit(_UnitName);
			}

		}

		internal Database Database 
		{  
			get { return _Database; }

			set
			{
				// Assigning the same database again is a no-op, so the statements are not rebuilt.
				if (value == _Database) 
					return;

				if (this.Workspace == null) 
					throw new Exception("database can only be set if workspace has been connected to datamapper");

				// History needs a non-external workspace with history enabled and a unit versioned
				// as History; it is computed first because it decides which statement updates and
				// deletes use.
				HasHistory = ! Workspace.External && Workspace.HistoryEnabled && _Unit.Versioned == ALBELOR.Data.Unit.Versioning.History;
				_Database = value;

				// Detaching clears these five statements, while DeleteAllParamSQL and
				// UpdateExpiryParamSQL keep their previous values.
				if (value == null)
				{
					SelectParamSQL = null;
					InsertParamSQL = null;
					UpdateParamSQL = null;
					DeleteParamSQL = null;
					SelectIdParamSQL = null;
				}
				else
				{
					SelectParamSQL = new ParameterSQL(_Database, _Unit, ParameterSQL.Typ.Select);
					InsertParamSQL = new ParameterSQL(_Database, _Unit, ParameterSQL.Typ.Insert);
				
					// With history, an update or a delete is written as an insert of a new row
					// version, so both reuse the insert statement; the old version is closed
					// through UpdateExpiry in the multi-command commit.
					if (HasHistory)
					{
						UpdateParamSQL = InsertParamSQL;
						DeleteParamSQL = InsertParamSQL;
					} 
					else
					{
						UpdateParamSQL = new ParameterSQL(_Database, _Unit, ParameterSQL.Typ.Update);
						DeleteParamSQL = new ParameterSQL(_Database, _Unit, ParameterSQL.Typ.Delete);
					}
	
					SelectIdParamSQL = new ParameterSQL(_Database, _Unit, ParameterSQL.Typ.SelectId);
					DeleteAllParamSQL = new ParameterSQL(_Database, _Unit, ParameterSQL.Typ.DeleteAll);
					UpdateExpiryParamSQL = new ParameterSQL(_Database, _Unit, ParameterSQL.Typ.UpdateExpiry);
				}
			}

		}

		/// <summary>
		/// Returns the cached instance for an id, or null when it is not mapped; Hashtable compares
		/// boxed ids by value, so an int 5 finds the object added under 5.
		/// </summary>
		public IDataObject this[object id]
		{
			get
			{
				lock (_ObjectMap)
				{
					return (IDataObject) _ObjectMap[id];
				}
			}

		}

		/// <summary>
		/// Returns null for id 0, the cached object when one exists, and otherwise the id itself as
		/// a proxy; e.g. an unloaded id 7 comes back as the boxed int 7, which IsProxy recognizes.
		/// </summary>
		public object GetObjectOrProxy(object id)
		{
			if (id is int && (int) id == 0)
				return null;

			IDataObject obj = this[id] ;

			if (obj == null)
				return id;

			return obj;
		}

		#region Create
        /// <summary>
        /// A proxy is a bare int id standing in for an object that has not been loaded.
        /// </summary>
        public static bool IsProxy(object obj)
        {
            return obj is int;
        }

		/// <summary>
		/// Subclasses construct their concrete object type here; the base returns null, so a
		/// subclass must override it before NewObject(id), CreateObject or Clone are used.
		/// </summary>
		public virtual IDataObject NewObject()
		{
			return null;
		}

		public IDataObject NewObject(object id)
		{
			IDataObject obj = NewObject();

			// The id is assigned before Add so the object is mapped under it; the Id setter
			// accepts it only while the object is Created and the id is an int.
			obj.Id = id;
			Add(obj);

			return obj;
		}

		internal int _LatestId = 0;

		/// <summary>
		/// Moves an object to this mapper, detaching it from any previous mapper first. In an
		/// external workspace it is owned but not mapped, and an object without an id is not mapped
		/// until InitObjectIDs gives it one. Hashtable.Add throws if another object already holds
		/// the same id.
		/// </summary>
		public void Add(IDataObject obj)
		{
			if (obj.ALBELORMapper == this) 
				return;

			if (obj.ALBELORMapper != null) 
				obj.ALBELORMapper.Remove(obj);

			obj.ALBELORMapper = this;

			if (_Workspace.External) 
				return;

			lock (_ObjectMap)
			{

				if (obj.Id != null)
				{
					_ObjectMap.Add(obj.Id, obj);

				}

			}
		}

		/// <summary>
		/// Ignores anything that is not a data object or is owned by another mapper; afterwards the
		/// object has no mapper, is out of the identity map and has state None.
		/// </summary>
		public void Remove(object obj)
		{
			IDataObject dataobj = obj as IDataObject;

			if (dataobj == null) 
				return;
			
			// is already removed/changed
			if (dataobj.ALBELORMapper != this) 
				return;

			dataobj.ALBELORMapper = null;

			object id = dataobj.Id;

			if (id != null) 
			{
				lock (_ObjectMap)
				{
					_ObjectMap.Remove(id);
				}
			}
			dataobj.ALBELORState = DataObjectStates.None;
		}

		public IDataObject CreateObject()
		{
			return CreateObject((object) null);
		}

		/// <summary>
		/// Creates and maps a new object, adds it to the workspace data set so it is picked up as a
		/// pending change, and stamps the current user on versioned objects.
		/// </summary>
		public IDataObject CreateObject(object id)
		{

			Workspace ws = this.Workspace;

			if (id == null && ws != null && ws.DataStream != null)
				id = null;


			IDataObject obj = NewObject(id);

			if (ws != null) 
			{
				DataSet set = ws.DataSet;
				if (set != null) 
					set.Add(obj);
			}

			DataObject dtobj = obj as DataObject;
			if (dtobj != null) 
				dtobj.SetCurrentUser();
			return obj;
		}

	
		/// <summary>
		/// Unlike GetObject, this never queries the database: an unmapped id yields a new Created
		/// object with that id.
		/// </summary>
		public IDataObject GetFromMapOrCreateObject(object id)
		{
			IDataObject obj = this[id];

			if (obj == null)
				obj = CreateObject(id);

			return obj;
		}

		/// <summary>
		/// The base mapper accepts nothing; subclasses decide which objects they handle.
		/// </summary>
		public virtual bool Accepts(object obj)
		{
			return false;
		}
		#endregion

		#region Load
		public virtual IDataList NewObjectList()
		{
			return null;
		}

		/// <summary>
		/// Checks the identity map first and queries only on a miss; LoadObject returns null when
		/// no row exists.
		/// </summary>
		public IDataObject GetObject(object id)
		{
			IDataObject obj = this[id];

			if (obj == null)
				obj = LoadObject(id);

			return obj;
		}

		/// <summary>
		/// Takes either an object or an id. Without a database it returns whatever the map holds.
		/// Otherwise it selects the single row by id, adding the as-of filter when history is on,
		/// under the workspace writer lock. A found row is loaded into the existing object or a new
		/// one; a missing row yields null even when an object was passed in.
		/// </summary>
		public virtual IDataObject LoadObject(object idorobj)
		{
			IDataObject obj = idorobj as IDataObject;
			object id = idorobj;

			if (obj == null)
				obj = this[id];

			if (obj != null)
				id = obj.Id;

			if (_Database == null)
				return obj;

			// The id is appended as text via ToString; e.g. id 42 produces "... where <id
			// column>=42".
			string loadObjectSQL = SelectParamSQL.SQL + " where " + _Database.SQLName(_Unit.IDField)   
				                                       + "=" + (id != null ? id.ToString() : null);
			if (HasHistory)
				loadObjectSQL = loadObjectSQL + " and " + AsOfWhere;

			if (DoLog)
				Debug.WriteLine("LoadObject " + _Unit.IDField.DbName + " " + (id != null ? id.ToString() : null));

			// Fieldnames, make command and select
			IDbCommand cmd = null;
			IDataReader reader = null;

			object nrw = Workspace.AcquireWriterLock();

			try
			{
				// For a proxy id the map is checked again while the writer lock is held, so an
				// object loaded in the meantime is returned instead of being read a second time.
				if (DataMapper.IsProxy(idorobj))
				{
					obj = this[id];
					if (obj != null)
						return obj;
				}


				reader = _Database.GetReader(loadObjectSQL, out cmd);


				if (reader.Read())
				{
					if (obj == null)
						obj = NewObject(id);

					LoadFromReader(obj, reader);
				}
				else
					obj = null;
			}
			catch
			{
				throw;
			}
			finally
			{
				// Runs on success and on failure, so the reader, the command and the writer lock
				// are always released.
				_Database.ReleaseReader(reader, cmd);
				Workspace.ReleaseWriterLock(nrw);
			}

			return obj;
		}

		protected virtual void LoadFromReader(IDataObject obj, IDataReader reader)
		{
		}

		public byte[] GetReaderBuffer(IDataReader reader, int index)
		{
			// Passing a null buffer asks only for the length; the second call then reads the whole
			// value, and lengths above Int32.MaxValue bytes are rejected.
			long len = reader.GetBytes(index, 0, null, 0, int.MaxValue);

			if (len > Int32.MaxValue)
				throw new Exception("Datareader buffer element too big (" + len + ")");

			byte[] buffer = new byte[len];
			reader.GetBytes(index,0, buffer, 0, (int) len);

			return buffer;
		}


		/// <summary>
		/// Returns only what is in the identity map, without any query; the list is filled while
		/// the map is locked.
		/// </summary>
		public IDataList GetList()
		{
			IDataList list = NewObjectList();

			lock (_ObjectMap)
			{
				list.AddRange(_ObjectMap.Values);
			}

			return list;
		}

		/// <summary>
		/// Cleared once a full load has filled the map in a non-external workspace; ClearCache sets
		/// it again.
		/// </summary>
		private bool _CompleteLoadNeeded = true;

		/// <summary>
		/// includes the MapperObjectList
		/// </summary>
		/// <returns></returns>
		public IDataList GetFullList()
		{
			if (_CompleteLoadNeeded)
			{
				IDataList l = LoadList();
				// External workspaces do not map objects, so the loaded list is returned directly
				// and the full load repeats on every call.
				if (Workspace.External) 
					return l;
				_CompleteLoadNeeded = false;
			}

			return GetList();
		}


		public IDataList LoadList()
		{
			return LoadList(LoadModes.Cache);
		}

		/// <summary>
		/// Raw makes a fresh unmapped object per row; Cache reuses mapped objects and refreshes the
		/// clean ones; Lazy fills the list with cached objects or bare int ids without reading the
		/// row data.
		/// </summary>
		public enum LoadModes
		{
			Raw,
			Cache,
			Lazy
		}
		
		/// <summary>
		/// Without a database the cached objects are the whole list; otherwise all rows valid at
		/// the workspace's as-of point are loaded.
		/// </summary>
		public virtual IDataList LoadList(LoadModes mode)
		{
			if (_Database == null)
				return GetList();

			return LoadListWhere(AsOfWhere, (string) null, mode);
		}

		public IDataList LoadList(Expression where)
		{
			return LoadList(where, null, LoadModes.Cache);
		}

		public IDataList LoadList(Expression where, LoadModes mode)
		{
			return LoadList(where, null, mode);
		}

		public IDataList LoadList(Expression where, Expression orderby)
		{
			return LoadList(where, orderby, LoadModes.Cache);
		}

		/// <summary>
		/// Builds SQL from the expressions and accepts only queries over exactly one table, which
		/// must be this unit's table. External workspaces always load Raw, since they keep no
		/// identity map.
		/// </summary>
		public IDataList LoadList(Expression where, Expression orderby, LoadModes mode)
		{
			if (_Database == null)
				throw new Exception("no list can be loaded via query without database");

			if (_Workspace.External) 
				mode = LoadModes.Raw;

			QueryBuilder query = new QueryBuilder(_Workspace);

			string sql = query.Build(where, orderby, mode == LoadModes.Lazy);

            if (query.TableCount != 1)
				throw new Exception(GetType().FullName + ".LoadList only accepts queries based on one source table");

			if (_Unit.DbName != query.FirstTableName)
				throw new Exception(GetType().FullName + ".LoadList for query failed: Query has primary table " + query.FirstTableName + " but mapper requires " + _Unit.DbName + " for unit " + _Unit.Name);

			return LoadListSQL(sql, mode);
		}


		public IDataList LoadListWhere(string where)
		{
			return LoadListWhere(where, null, LoadModes.Cache);
		}

		public IDataList LoadListWhere(string where, LoadModes mode)
		{
			return LoadListWhere(where, null, mode);
		}

		public IDataList LoadListWhere(string where, string orderby)
		{
			return LoadListWhere(where, orderby, LoadModes.Cache);
		}

		IDataList LoadListWhere(string where, string orderby, LoadModes mode)
		{
			// Lazy becomes Cache here, so lists from the string-based overloads, including
			// LoadRefList, always hold full objects. Null or empty where and order-by strings add
			// no clause.
			if (mode == LoadModes.Lazy)
				mode = LoadModes.Cache;


			if (_Database == null)
				return NewObjectList();

			string sql = mode == LoadModes.Lazy ? SelectIdParamSQL.SQL : SelectParamSQL.SQL;

			if (where != null && where != string.Empty)
				sql = sql + " where " + where;

			if (orderby != null && orderby != string.Empty)
				sql = sql + " order by " + orderby;

			return LoadListSQL(sql, mode);
		}



		/// <summary>
		/// Drops every cached object and the cached as-of filter, so the next AsOfWhere read
		/// recomputes it and the next GetFullList reloads from the database.
		/// </summary>
		internal void ClearCache()
		{
			lock (_ObjectMap)
			{
				_ObjectMap.Clear();
			}
			_AsOfWhere = null;
			_CompleteLoadNeeded = true;
		}


		/// <summary>
		/// Non-Raw modes read column 0 as an int id, so the select must return the id first; units
		/// without an Id field fall back to Raw. Dirty cached objects go into the list unchanged,
		/// keeping local edits, while clean ones are overwritten from the row.
		/// </summary>
		IDataList LoadListSQL(string sql, DataMapper.LoadModes mode)
		{
			if (_Database == null)
				return null;

			if (_Unit.IDField == null)
				mode = LoadModes.Raw;

			if (sql == null)
				throw new Exception (GetType().FullName + ".LoadListSQL cannot accept null strings");

			if (DoLog)
				Debug.WriteLine("LoadList " + sql);

			//Varianten:
			// obj vorhanden und DirtyFlag gesetzt (wurde verändert) -> nur listitem
			// obj vorhanden und DirtyFlag nicht gesetzt (ist in Ordnung) -> Entscheidung anhand LoadDirtyMode

			IDataList list = NewObjectList();
			// A lazy list is given this mapper, since its entries may be bare ids rather than
			// objects.
			if (mode == LoadModes.Lazy)
				list.Mapper = this;        

			IDbCommand cmd = null;
			IDataReader reader = null;

			try
			{
				reader = _Database.GetReader(sql, out cmd);

				while (reader.Read()) 
				{
					IDataObject obj;
					bool loadfromreader = false;

					if (mode == LoadModes.Raw)
					{
						obj = NewObject();
						obj.ALBELORMapper = this;
						loadfromreader = true;
					}
					else
					{
						object id = reader.GetInt32(0);
                        
                        obj = this[id];

						if (mode == LoadModes.Lazy) 
						{
							list.Add(obj == null ? id : obj);
							
							continue;
						}
						else
						{
							if (obj == null)
							{
								obj = NewObject(id);
								loadfromreader = true;
							}
							else
							{
								if (! obj.IsDirty)
									loadfromreader = true;
							}
						}
					}


					if (loadfromreader)
					{
						LoadFromReader(obj, reader);
					}

					list.Add(obj);
				}
			}
			catch (Exception ex)
			{
                // Read errors are written to the debug output and then passed on to the caller.
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                throw;
			}
			finally
			{
				_Database.ReleaseReader(reader, cmd);
			}

			if (DoLog)
				Debug.WriteLine("return list " + list.GetType().ToString() + " with " + list.Count + " entries");

			return list;
		}

		#endregion

		#region commit


		protected virtual void SetParam(IDataParameter parameter, IDataObject obj, int index)
		{
		}

		/// <summary>
		/// Binds by position: parameter i receives the field whose index is setflds[i], so the
		/// field map must follow the statement's parameter order.
		/// </summary>
		protected void SetParams(IDataObject obj, IDbCommand cmd, int[] setflds)
		{
			IDataParameterCollection pars = cmd.Parameters;

			for (int i = 0; i < setflds.Length; i++)
				SetParam((IDataParameter) pars[i], obj, setflds[i]);
		}

		/// <summary>
		/// Writes the command, then one line per parameter, labeled with the statement's field name
		/// when known or a two-digit position otherwise, padded to 32 characters.
		/// </summary>
		void TraceCmd(IDbCommand cmd, ParameterSQL par)
		{
			if (!DoLog) 
				return;

			Debug.WriteLine(cmd.CommandText);
			Debug.Indent();

			IDataParameterCollection pars = cmd.Parameters;

			for (int i = 0; i < pars.Count; i++)
			{

				IDataParameter par2 = (IDataParameter) pars[i];

				string txt = i.ToString("00");

				if (par != null)
					txt = par.Field(i).DbName;

				txt = string.Format("{0,-32}", txt);

				Debug.WriteLine(txt + " = " + par2.Value.ObjString());
			}

			Debug.Unindent();
		}

		/// <summary>
		/// The counter property is the unit's table name prefixed with '#', e.g. "Person" becomes
		/// "#Person".
		/// </summary>
		private string GetCounterName()
		{
			string name = _Unit.DbName;
			name = "#" + name;
			return name;
		}

		/// <summary>
		/// Raises the stored counter to at least the current maximum id in the table, treating
		/// int.MinValue from GetPropInt as a missing property. E.g. a counter of 10 with a maximum
		/// id of 15 becomes 15, while 20 stays 20. Returns -1 for units without an Id field.
		/// </summary>
		public int CreateCounterProp(IDbTransaction trans)
		{
			Field field = _Unit.IDField;
			if (field == null) 
				return -1;

			string name = GetCounterName();
			int curval = _Database.GetPropInt(name, trans);

			int maxfield = GetMaxFieldVal(trans, field);

			if (curval == int.MinValue || curval < maxfield)
			{
				string txt = curval == int.MinValue ? "create" : "update";
				if (DoLog) Debug.WriteLine(txt + " counter " + name + " " + curval + "->" + maxfield);
				curval = maxfield;
				_Database.SetPropInt(name, curval, trans);
			}

			return curval;
		}

		internal int GetMaxVersionField(IDbTransaction trans)
		{
			Field verfield = _Unit.VersionField;
			if (verfield != null) 
				return GetMaxFieldVal(trans, verfield);

			return 0;
		}

		private int GetMaxFieldVal(IDbTransaction trans, Field field)
		{
			string sql = "select max(" + _Database.SQLName(field)	+ ") from " + _Database.SQLName(_Unit);
			object maxfield = _Database.ExecSQLScalar(sql, trans);
			
			// A non-int result, such as DBNull from an empty table, and any negative maximum both
			// give 0.
			int val = 0;
			if (maxfield is int) 
				val = (int) maxfield;
			if (val < 0) 
				val = 0;

			return val;
		}
		#endregion

		#region Generic Commit
		/// <summary>
		/// Runs the context's single prepared command for each item, then lowers the workspace's
		/// pending commit count by the number of items.
		/// </summary>
		public void Commit(DbCommandContext context)
		{
			foreach (IDataObject obj in context.Items)
				Commit(context, obj);

			int cnt = context.Items.Count;
			Workspace.AddItemsToCommitCount(0 - cnt);
		}

		void Commit(DbCommandContext context, IDataObject obj)
		{
			if (ReadOnly) return;

			IDbCommand cmd = context.Command;
			ParameterSQL paraSQL = context.ParamSQL;
			if (paraSQL == null || cmd == null) return;

			// A delete may affect no row without error; any other statement that changes no row
			// counts as a failure.
			bool nexceptionOnZeroRowAffected = paraSQL.CommandTyp != ParameterSQL.Typ.Delete;

			SetParams(obj, cmd, paraSQL.FieldRef);

			TraceCmd(cmd, paraSQL);

			int rowsaffected = 0;
			try
			{
				rowsaffected = _Database.ExecCommand(cmd);

				if (rowsaffected == 0)
				{
					Debug.WriteLine(MapperSQLException.ObjectInfo(obj));
					Debug.WriteLine(MapperSQLException.CommandInfo(cmd));

					if (nexceptionOnZeroRowAffected)
						throw new Exception("no row affected");
				}
			}
			catch (Exception ex)
			{
				// Every failure, including the zero-row check, is wrapped with the object's unit
				// and id and with the command text and its parameters.
				throw new MapperSQLException("Commit", obj, cmd, ex);
			}
		}
		#endregion

		#region MultiContext Commit
		/// <summary>
		/// With history, the items' originals are committed before the items themselves; an
		/// original saved by SaveOriginal is Archived, so its expiry is updated before the new
		/// version is inserted.
		/// </summary>
		public void Commit(DbMultiCommandContext context)
		{
			if (HasHistory)
				foreach (IDataObject obj in context.Items)
					if (obj.ALBELOROriginal != null)
						Commit(context, obj.ALBELOROriginal);

			foreach (IDataObject obj in context.Items)
				Commit(context, obj);


		}

		/// <summary>
		/// Chooses the statement from the object's state and returns for any other state. Each
		/// command is created once per context on first use and stored there, so later objects of
		/// the same kind reuse it within the transaction.
		/// </summary>
		public void Commit(DbMultiCommandContext context, IDataObject obj)
		{
			if (ReadOnly) return;

			IDbCommand cmd; 

			ParameterSQL paraSQL;
			
			switch (obj.ALBELORState)
			{
				case DataObjectStates.Archived	: cmd = context.UpdateExpiry;	paraSQL = UpdateExpiryParamSQL;	break;
				case DataObjectStates.Created	: 
				case DataObjectStates.RawCreated: cmd = context.Insert; 		paraSQL = InsertParamSQL; 		break;
				case DataObjectStates.Changed	: cmd = context.Update; 		paraSQL = UpdateParamSQL; 		break;
				case DataObjectStates.Deleted 	: cmd = context.Delete; 		paraSQL = DeleteParamSQL; 		break;
				default							: return;
			}

			if (cmd == null)
			{
				cmd = paraSQL.GetCommand(context.Transaction);

				switch (obj.ALBELORState)
				{
					case DataObjectStates.Archived	: context.UpdateExpiry	= cmd; break;
					case DataObjectStates.Created	: 
					case DataObjectStates.RawCreated: context.Insert 		= cmd; break;
					case DataObjectStates.Changed	: context.Update 		= cmd; break;
					case DataObjectStates.Deleted 	: context.Delete 		= cmd; break;
				}				
			}

			bool nexceptionOnZeroRowAffected = paraSQL.CommandTyp != ParameterSQL.Typ.Delete;

            SetParams(obj, cmd, paraSQL.FieldRef);

			TraceCmd(cmd, paraSQL);

			int rowsaffected = 0;
			try
			{
				rowsaffected = _Database.ExecCommand(cmd);

				if (rowsaffected == 0)
				{
					Debug.WriteLine(MapperSQLException.ObjectInfo(obj));
					Debug.WriteLine(MapperSQLException.CommandInfo(cmd));

					if (nexceptionOnZeroRowAffected)
						throw new Exception("no row affected");
				}
			}
			catch (Exception ex)
			{
				throw new MapperSQLException("Commit", obj, cmd, ex);
			}
		}


		class MapperSQLException : Exception
		{
			/// <summary>
			/// The message holds the operation, the object's unit and id, the command with each
			/// parameter value, and then the inner exception.
			/// </summary>
			public MapperSQLException(string msg, IDataObject obj, IDbCommand cmd, Exception ex) : base(msg + Environment.NewLine +
				ObjectInfo(obj) + Environment.NewLine  +
				CommandInfo(cmd) + Environment.NewLine + ex.ToString()
				)
			{


			}
			public static string ObjectInfo(IDataObject obj)
			{
				// Reads the unit through the object's mapper, so the object must still be attached
				// to one.
				return obj.ALBELORMapper._Unit.DbName + "#" + obj.Id + ": ";
			}

			public static string CommandInfo(IDbCommand cmd)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(cmd.CommandText);
				sb.Append(Environment.NewLine);
				foreach (IDataParameter par in cmd.Parameters)
				{
					sb.Append("\t" + par.ParameterName + ": " + par.Value.ObjString() + Environment.NewLine);				}

				return sb.ToString();
			}

		}
		#endregion

		internal void DeleteAll(IDbTransaction trans)
		{
			IDbCommand cmd = DeleteAllParamSQL.GetCommand(trans);
			this.Database.ExecAndReleaseCommand(cmd);
		}

		#region Load Related Objects(By Reference)
		public IDataList LoadRefList(IDataObject obj, string fldname)
		{
			// A newly created object cannot yet be referenced by stored rows, so an empty list is
			// returned without a query.
			if (obj.IsCreated) 
			{
				IDataList emlist = NewObjectList();
				return emlist;
			}

			// Selects rows whose field fldname equals the object's id, plus the as-of filter
			// unless it is empty; returns null when the field has no referenced unit.
			Field field =_Unit[fldname];
			Unit unit = field.RefUnit;

			if (unit == null) 
				return null;
 
			if (this.Database == null)
			{
				Debug.WriteLine("warning loading reflist for " + obj.GetType().ToString() + "."  + fldname);
				return NewObjectList();
			}

			string sql = this.Database.SQLName(field) + " = " + obj.Id;
			string asof = AsOfWhere;
			if (asof != string.Empty)
				sql = sql + " and " + asof;
			return LoadListWhere(sql, null, LoadModes.Lazy);

		}

		internal void DeleteListSQL()
		{
			throw new Exception("The method or operation is not implemented.");
		}
		#endregion

		#region SQL MAP
		/// <summary>
		/// Built by the Database setter from the unit; with history, UpdateParamSQL and
		/// DeleteParamSQL are the same instance as InsertParamSQL.
		/// </summary>
		public ParameterSQL SelectParamSQL;
		public ParameterSQL InsertParamSQL;
		public ParameterSQL UpdateParamSQL;
		public ParameterSQL DeleteParamSQL;
		public ParameterSQL DeleteAllParamSQL;

		public ParameterSQL SelectIdParamSQL;
		public ParameterSQL UpdateExpiryParamSQL;

		#endregion

		#region History
		public short[] FieldMap;

		private string _AsOfWhere;
		/// <summary>
		/// Computed once from the unit for this workspace and cached until ClearCache.
		/// </summary>
		public string AsOfWhere
		{ 
			get
			{
				if (_AsOfWhere == null) 
					_AsOfWhere = _Unit.AsOfWhere(this.Workspace, null);

				return _AsOfWhere;
			}
		}
		public bool HasHistory = false;

		/// <summary>
		/// Filters on the id when one is given and on the expiry date, with from inclusive and to
		/// exclusive; the DateTimeMin and DateTimeMax bounds add no condition. Rows load Raw, so
		/// each version becomes its own unmapped object. Returns null for units without an expiry
		/// field.
		/// </summary>
		public IList GetALBELORHistory(object idobj, DateTime from, DateTime to)
		{
			string where = string.Empty;

			if (idobj != null)
				where = Database.SQLName(_Unit.IDField) + "=" + idobj.ToString();

			Field expiryfield = _Unit.ExpiryDateField;
			if (expiryfield == null) 
				return null;

			string fname = Database.SQLName(expiryfield);

			if (from != Common.DateTimeMin)
			{
				if (where != string.Empty)
					where += " and ";
				where = where + fname + ">=" + Database.SQLDate(from);
			}

			if (to != Common.DateTimeMax)
			{
				if (where != string.Empty)
					where += " and ";
				where = where + fname + "<" + Database.SQLDate(to);
			}

			return LoadListWhere(where, LoadModes.Raw);
		}

		public IList GetALBELORHistory(DateTime from, DateTime to)
		{
			return GetALBELORHistory(null, from, to);
		}

		#endregion

		#region set properties after datamapper creation
		internal void InitProperties()
		{
			_HasVersion = _Unit.VersionField != null;
		}
		#endregion

		#region Init data mapper - transfer ids to object 
		/// <summary>
		/// Gives each created object that has no id the next number after _LatestId and maps it;
		/// e.g. with _LatestId at 3, two such objects get 4 and 5.
		/// </summary>
		internal void InitObjectIDs(IList list)
		{
			lock (_ObjectMap)
			{
				foreach (IDataObject obj in list)
				{
					if (obj.Id == null && obj.IsCreated)
					{
						obj.Id = ++_LatestId;
						_ObjectMap.Add(obj.Id, obj);
					}
				}
			}
		}
		#endregion

		#region AVField Support 

		public void WriteFieldObject(IDataObject obj, short fieldId, object fieldObject)
		{
			// Writes only when the workspace streams changes. A referenced data object is written
			// as its int id, null as 0, and any other value is cast to int.
			if (!_Workspace.StreamChanges) 
				return;

			if (fieldObject is IDataObject) 
			{
				if (obj.Id == null) throw new Exception("cannot write object without id");
				_Workspace.WriteField(this.Unit, obj.Id, fieldId, (int) ((IDataObject) fieldObject).Id);
			} 
			else 
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, fieldObject != null ? (int) fieldObject : 0);
		}

		/// <summary>
		/// These overloads write without checking StreamChanges.
		/// </summary>
		public void WriteFieldValue(IDataObject obj, short fieldId, string val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		public void WriteFieldValue(IDataObject obj, short fieldId, int val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		public void WriteFieldValue(IDataObject obj, short fieldId, long val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		public void WriteFieldValue(IDataObject obj, short fieldId, decimal val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		public void WriteFieldValue(IDataObject obj, short fieldId, double val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		public void WriteFieldValue(IDataObject obj, short fieldId, float val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		public void WriteFieldValue(IDataObject obj, short fieldId, bool val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		public void WriteFieldValue(IDataObject obj, short fieldId, DateTime val)
		{
			_Workspace.WriteField(this.Unit, obj.Id, fieldId, val);
		}

		/// <summary>
		/// Hook for subclasses to read one field's value from the binary reader into the object;
		/// the base does nothing.
		/// </summary>
		public virtual void ReadField(IDataObject obj, short idField, BinaryReader reader)
		{
		}

		public virtual void NullField(IDataObject obj, short idField)
		{
		}
		#endregion
	}
}
