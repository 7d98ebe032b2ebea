/*
 * Base implementation of a mapped data object, holding its id, lifecycle state, owning mapper and
 * version number. The _Set methods drive the state machine, Constructed to Created and Loaded to
 * Changed or Deleted: they take the workspace writer lock, save an archived clone as the original,
 * and add the object to the workspace data set so it is committed later. Cloning, history and user
 * stamping all go through the mapper and its workspace, and each step returns quietly when no
 * mapper or workspace is attached.
 */
using System;
using System.Collections;
using System.Text;

using ALBELOR.Sys;

namespace ALBELOR.Data
{
	public class DataObject : IDataObject, IValidateable
	{
		public DataObject()
		{
		}

		/// <summary>
		/// New objects start as Created, the only state in which the Id setter accepts a new value.
		/// </summary>
		public DataObjectStates _State = DataObjectStates.Created;

		protected DataMapper _Mapper = null;
		public Type ALBELORType
		{
			get
			{
				return GetType();
			}
		}

		public DataObjectStates ALBELORState
		{
			get
			{
				return _State;
			}
			set
			{
				_State = value;
			}
		}

		public DataMapper ALBELORMapper
		{
			get
			{
				return _Mapper;
			}
			set
			{
				_Mapper = value;
			}
		}


		public void _SetLoaded()
		{
			_State = DataObjectStates.Loaded;
		}

		public bool IsLoaded
		{  
			get { return _State == DataObjectStates.Loaded; }
		}

		public bool IsChanged
		{  
			get { return _State == DataObjectStates.Changed; }
		}

		public bool IsCreated
		{  
			get { return _State == DataObjectStates.Created; }
		}

		public bool IsDeleted
		{  
			get { return _State == DataObjectStates.Deleted; }
		}

		public bool IsDirty
		{  
			// Treats the state as bit flags: the object is dirty when its state shares a bit with
			// Changed, Created, Deleted or RawCreated. Cached list loads do not overwrite dirty
			// objects.
			get { return ((int) _State & (
				(int) DataObjectStates.Changed +
				(int) DataObjectStates.Created+
				(int) DataObjectStates.Deleted +
				(int) DataObjectStates.RawCreated 
				)) > 0; }
		}

		/// <summary>
		/// A created object falls back to Constructed and a changed one to Loaded; other states
		/// stay, and the saved original is left untouched.
		/// </summary>
		public void Revert()
		{
			if (IsCreated)
				_State = DataObjectStates.Constructed;
			else 
				if (IsChanged)
					_State = DataObjectStates.Loaded;
		}

		public object _Id = null;


		public object Id
		{  
			get { return _Id; }
			set 
			{
				// Equal values count as the same, even in different boxes.
				if (object.Equals(_Id, value))
					return;
				// Once an object is loaded, its id is fixed; a value must also be a boxed int, so
				// e.g. 5L is rejected.
				if (! IsCreated)
					throw new Exception("Id can only be forced on newly created objects");

				if (! (value is Int32)) 
					throw new Exception("id has to be an integer!");

				_Id = value;
			}

		}

		IDataObject _ALBELOROriginal;

		public IDataObject ALBELOROriginal
		{
			get
			{
				return _ALBELOROriginal;
			}
			set
			{
				_ALBELOROriginal = value;
			}

		}

		#region History
		public IList ALBELORHistory
		{
			get
			{
				return GetALBELORHistory(Common.DateTimeMin, Common.DateTimeMax);
			}
		}

		public IList GetALBELORHistory(DateTime from, DateTime to)
		{
			return _Mapper.GetALBELORHistory(Id, from, to);
		}
		#endregion

		#region Versioning

		public int _ALBELORVersion = 1;
		public int ALBELORVersion
		{
			get
			{
				return _ALBELORVersion;
			}
			set
			{
				_ALBELORVersion = value;
			}
		}

		#endregion

		#region Clone 
		/// <summary>
		/// Copy a object to another without changing state and mapper
		/// but changes the statemachine!
		/// </summary>
		/// <param name="obj"></param>
		public virtual void CopyTo(IDataObject obj)
		{
			// Throws if obj is not a DataObject; subclasses extend this to copy their own fields,
			// while the target's state and mapper stay as they were.
			DataObject e = obj as DataObject;
			e._Id = _Id;
			e._ALBELORVersion = _ALBELORVersion;
		}

		/// <summary>
		/// Equal ids are not enough: both objects must also share the same runtime type.
		/// </summary>
		public bool ObjectIdIsEqual(object obj)
		{
			IDataObject elm = obj as IDataObject;
			if (elm == null)
				return false;
			else if (!object.Equals(_Id, elm.Id))
				return false;
			else if (elm.GetType() != GetType())
				return false;
			else
				return true;
		}

		public IDataObject Clone()
		{
			// The clone comes from the mapper's parameterless NewObject, so it is not added to the
			// identity map.
			IDataObject clone = _Mapper.NewObject();
			CopyTo(clone);
			return clone;
		}
		#endregion

		/// <summary>
		/// A loaded object saves an archived copy of its old values before becoming Changed, and a
		/// constructed one becomes Created; both join the workspace data set. Other states are
		/// kept, but the user stamp is always refreshed.
		/// </summary>
		public void _SetChanged()
		{
			AcquireWorkspaceWriterLock();

			if (_State == DataObjectStates.Loaded) 
			{
				SaveOriginal();
				AddToWorkspaceDataSet();
				_State = DataObjectStates.Changed;
			}
			else if (_State == DataObjectStates.Constructed) 
			{
				_State = DataObjectStates.Created;
				AddToWorkspaceDataSet();
			}
			SetCurrentUser();
		}

		private void AcquireWorkspaceWriterLock()
		{
			if (_Mapper == null) 
				return;

			Workspace ws = _Mapper.Workspace;
			if (ws == null)
				return;
			ws.AcquireWriterLock();
		}

		public void _SetDeleted()
		{
			// Every state ends as Deleted; only loaded objects save an original and are added to
			// the data set here.
			AcquireWorkspaceWriterLock();

			if (_State == DataObjectStates.Loaded) 
			{
				SaveOriginal();
				AddToWorkspaceDataSet();
			}

			_State = DataObjectStates.Deleted;
		}

		private void SaveOriginal()
		{
			if (_Mapper == null) 
				return;

			Workspace ws = _Mapper.Workspace;
			if (ws == null) 
				return;

			// External workspaces keep no original, so their history commits have no old version
			// to expire.
			if (! ws.External) 
			{
				ALBELOROriginal = Clone();
				ALBELOROriginal.ALBELORState = DataObjectStates.Archived;
			}
		}

		/// <summary>
		/// When the workspace does not lock on its own, callers bracket their work with this and
		/// UnlockWorkspaceDataset, which enter and exit the data set's monitor; the two calls must
		/// be paired.
		/// </summary>
		public void LockWorkspaceDataset()
		{
			if (Workspace != null && !Workspace.Locking)
			{
				DataSet ds = WorkspaceDataset;
				if (ds != null)
					System.Threading.Monitor.Enter(ds);
			}
		}

		public void UnlockWorkspaceDataset()
		{
			if (Workspace != null && !Workspace.Locking)
			{
				DataSet ds = WorkspaceDataset;
				if (ds != null)
					System.Threading.Monitor.Exit(ds);
			}
		}

		private Workspace Workspace
		{
			get
			{
                if (_Mapper == null)
                    return null;

                return _Mapper.Workspace;
			}
		}

		private DataSet WorkspaceDataset
		{
			get
			{
				Workspace ws = this.Workspace;
				if (ws == null) return null;
				return ws.DataSet;
			}
		}

		private void AddToWorkspaceDataSet()
		{
			DataSet set = WorkspaceDataset;
			if (set == null) return;
			set.Add(this);
		}

		/// <summary>
		/// Applies only to IVersioned objects attached to a workspace. It stamps the workspace user
		/// and, when changes are streamed, the current time with milliseconds cut off, e.g.
		/// 12:30:45.678 becomes 12:30:45.000.
		/// </summary>
		public void SetCurrentUser()
		{
			IVersioned vobj = this as IVersioned;
			if (vobj == null) 
				return;

			if (_Mapper == null) 
				return;

			Workspace ws = _Mapper.Workspace;
			if (ws == null)
				return;

			IUser olduser = vobj.User;
			vobj.User = ws.User;
			
			if (ws.StreamChanges)
			{
				DateTime now = DateTime.Now;
				now = now.AddMilliseconds(- now.Millisecond);
				vobj.Date = now;
			}
		}

		#region Validation/Responsibility
		public virtual void _ResetAllLinks() 
		{
		}

		public virtual void _KillAllLinks()
		{
		}

		public virtual void Validate(IValidation validation)
		{
		}

		/// <summary>
		/// The base compares only ids and lists "Id" when they differ; it returns null when there
		/// is nothing to compare with.
		/// </summary>
		public virtual System.Collections.ArrayList Difference(IDataObject obj)
		{
			if (obj == null) 
				return null;

			ArrayList diffs = new ArrayList();

			if (!object.Equals(this.Id, obj.Id))
				diffs.Add("Id");

			return diffs;
		}

		public virtual IValidateable Responsible 
		{
			get { return this; }
		}
		#endregion

		#region To String Methods
		public override string ToString()
		{
			return this.dump();
		}

		public string dump()
		{
			// Produces "TypeName#Id", with "@version" appended unless the version is 0; e.g. a
			// Person with id 7 at version 2 gives "Person#7@2".
			string ret = GetType().Name + "#" + Id;

			if (this.ALBELORVersion != 0)
				ret = ret + "@" + ALBELORVersion;

			return ret;
		}
		#endregion

		#region external stuff
		public virtual void WriteObject()
		{
		}
		#endregion

		#region XML 
		public virtual void WriteXML(XMLWriter writer)
		{
		}

		public virtual void ReadXML(XMLReader reader)
		{
			// Reads elements until ElementName returns null, passing each name to
			// ReadXMLAttribute.
			for (;;)
			{
				string name = reader.ElementName;

				if (name == null)
					break;
				this.ReadXMLAttribute(reader, name);
			}

		}


		public virtual void ReadXMLAttribute(XMLReader reader, string name)
		{
		}
		#endregion

		#region Fulltext
		public virtual void ALBELORFullText(StringBuilder sb)
		{
		}
		#endregion

		#region Convenience accessors
		public Unit ALBELORUnit 
		{
			get
			{
				if (ALBELORMapper != null)
					return ALBELORMapper._Unit; 
				else
					return null;
			}
		}

		/// <summary>
		/// Falls back to the type name when no mapper is attached.
		/// </summary>
		public virtual string ALBELORAlias
		{
			get
			{
				Unit unit = ALBELORUnit;

				if (unit != null)
					return unit.Alias;
				else
					return ALBELORType.ToString();
			}
		}

		#endregion
	}
}
