/*
 * Collects the outcome of checking objects: objects that passed, failure entries and informational
 * entries, each entry carrying the object, a message, an optional tag and a priority. Pass and
 * Fail keep an object out of both lists at once, with Fail winning over Pass, while entries are
 * deduplicated through ValidationEntry.Equals. Query methods build new Validation instances
 * filtered by object, string tag or priority, and text methods join messages for display.
 * ValidationPriorities serves as a small set of named priority objects compared by reference.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


using ALBELOR.Sys;
using ALBELOR.Data;


namespace ALBELOR.Data
{
		//---------------------- Validation ---------------------------

    public class Validation : IValidation, IDataSource
    {
        /// <summary>
        /// The IDataSource view exposes only the failures.
        /// </summary>
        public IList List { get { return _FailList; } }

        public List<IValidationEntry> FailList { get { return _FailList; } }
        public List<object> PassList { get { return _PassList; } }
		public List<IValidationEntry> InfoList { get { return _InfoList; } }

        /// <summary>
        /// Fail and info lists hold entries compared with Equals, while the pass list holds the
        /// checked objects themselves.
        /// </summary>
        private List<IValidationEntry> _FailList = new List<IValidationEntry>();
        private List<object> _PassList = new List<object>();
		private List<IValidationEntry> _InfoList = new List<IValidationEntry>();

        public Validation()
        {
        }
		public bool HasInfos
		{
			get { return _InfoList.Count > 0;}
		}
        //-------------------- basic methodes --------------------------
		/// <summary>
		/// löscht alle Listen
		/// </summary>
		public void Clear()
		{
			_PassList.Clear();
			_FailList.Clear();
			_InfoList.Clear();
		}

		/// <summary>
		/// löscht die passed, failed und info Einträge des objekts
		/// </summary>
		/// <param name="obj"></param>
		public void Clear(object obj)
		{
			// Each list is iterated over a snapshot because removing from a List<T> while
			// enumerating it throws. Matching uses reference equality, so an equal but distinct
			// object is not cleared.
			List<object> passL = new List<object>(_PassList);
			foreach (object o in passL)
			{
				if(obj == o)_PassList.Remove(o);
			}
			List<IValidationEntry> failL = new List<IValidationEntry>(_FailList);
			foreach (IValidationEntry o in failL)
			{
				if(obj == o.Object)_FailList.Remove(o);
			}
			List<IValidationEntry> infoL = new List<IValidationEntry>(_InfoList);
			foreach (IValidationEntry o in infoL)
			{
				if(obj == o.Object)_InfoList.Remove(o);
			}
		}

        /// <summary>
        /// füge den anzugebenden Wert zur lister der Passed Items
        /// </summary>
        /// <param name="obj">das objekt</param>
        public void Pass(object obj)
        {
			// An object that already failed is not passed and the call only writes a debug
			// message; an object already passed is not added twice.
			if(Failed(obj)) 
			{
				System.Diagnostics.Debug.WriteLine("object " + Tools.ObjString(obj) + " has already failed and cannot be passed in the same run");
			}
			else 
			if(! Passed(obj))
				_PassList.Add(obj);
        }

		/// <summary>
		/// prüfe auf passed
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public bool Passed(object obj)
		{
			// A null object never counts as passed, just as Failed and HasInfo return false for
			// null.
			if(obj == null) return false;
			return _PassList.Contains(obj);
		}
		/// <summary>
		/// fügt obj der Liste der fehlgeschlagenen Objekte
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="msg"></param>
		public void Fail(object obj, string msg)
		{
			ValidationEntry val = new ValidationEntry(obj, msg);
			Fail(val);
		}
		public void Fail(object obj, string msg, object tag)
		{
			ValidationEntry val = new ValidationEntry(obj, msg, tag);
			Fail(val);
		}
		public void Fail(object obj, string msg, object tag, ValidationPriorities priority)
		{
			ValidationEntry val = new ValidationEntry(obj, msg, tag,priority);
			Fail(val);
		}
		public void Fail(IValidationEntry ve)
		{
			// Failing takes precedence: a prior pass for the same object is withdrawn, so through
			// Pass and Fail an object is never both passed and failed.
			if(Passed(ve.Object))
			{
				_PassList.Remove(ve.Object);
				System.Diagnostics.Debug.WriteLine("object " + Tools.ObjString(ve.Object) + " has already passed and will be reset to fail");
			}

			// Contains uses ValidationEntry.Equals, so a second entry with the same object,
			// message and priority is dropped even if its tag differs.
			if(! _FailList.Contains(ve))_FailList.Add(ve);
		}

		public bool Failed(object obj)
		{
			if(obj == null) return false;
			// Failure is looked up by the entry's object with reference equality, not by entry
			// equality.
			foreach (ValidationEntry ve in _FailList)
			{
				if(ve.Object == obj) return true;
			}
			return false;
		}

		public void Info(object obj, string msg)
		{
			ValidationEntry val = new ValidationEntry(obj, msg);
			Info(val);
		}
		public void Info(object obj, string msg, object tag)
		{
			ValidationEntry val = new ValidationEntry(obj, msg, tag);
			Info(val);
		}
		public void Info(object obj, string msg, object tag, ValidationPriorities priority)
		{
			ValidationEntry val = new ValidationEntry(obj, msg, tag, priority);
			Info(val);
		}
		public void Info(IValidationEntry vi)
		{
			// Infos are independent of pass and fail; an object can pass and still carry infos.
			if(! _InfoList.Contains(vi)) _InfoList.Add(vi);
		}
        public bool HasInfo(object obj)
        {
            if (obj == null) return false;
            foreach (ValidationEntry ve in _InfoList)
            {
                if (ve.Object == obj) return true;
            }
            return false;
        }


        /// <summary>
        /// Returns a new Validation holding this object's failures and infos. An object without
        /// failures gets an empty result even if it has infos.
        /// </summary>
        public IValidation ObjectValidation(object obj)
        {
            IValidation val = new Validation();
            if (obj == null) return val;
            if (!Failed(obj)) return val;

            // Entries reach the result through Fail and Info, so the same duplicate rules apply
            // there.
            List<IValidationEntry> failList = FailList.ToList();
            List<IValidationEntry> infoList;
            foreach (IValidationEntry ve in failList)
            {
                if (ve.Object != obj) continue;
                val.Fail(ve);
            }

            infoList = InfoList.ToList();
            foreach (IValidationEntry ve in infoList)
            {
                if (ve.Object != obj) continue;
                val.Info(ve);
            }
            return val;
        }
        public IValidation TagValidation(object obj, string tag)
        {
            IValidation val = new Validation();
            // Only string tags match, compared ignoring case: a tag "Name" matches "NAME", while a
            // non-string tag never matches.
            if (obj == null || tag == null || tag == string.Empty) return val;

            List<IValidationEntry> failList = FailList.ToList();
            List<IValidationEntry> infoList;
            foreach (IValidationEntry ve in failList)
            {
                if (ve.Object != obj) continue;

                if (ve.Tag is string && string.Compare(ve.Tag.ToString(), tag, true) == 0)
                {
                    val.Fail(ve);
                }
            }

            infoList = InfoList.ToList();
            foreach (IValidationEntry ve in infoList)
            {
                if (ve.Object != obj) continue;
                if(ve.Tag is string && string.Compare(ve.Tag.ToString(), tag, true) == 0)
                {
                    val.Info(ve);
                }
            }
            return val;
        }
        public IValidation PrioritiyValidation(ValidationPriorities priority)
        {
            IValidation val = new Validation();
            // Priorities are class instances, so matching uses reference equality with the shared
            // High, Normal and Low objects.
            if (priority == null) return val;

            List<IValidationEntry> failList = FailList.ToList();
            List<IValidationEntry> infoList;
            foreach (IValidationEntry ve in failList)
            {
                if (ve.Priority != priority) continue;

                val.Fail(ve);
            }

            infoList = InfoList.ToList();
            foreach (IValidationEntry ve in infoList)
            {
                if (ve.Priority != priority) continue;
                val.Info(ve);
            }
            return val;
        }


        /// <summary>
        /// Ok depends on failures only; infos and passes do not affect it.
        /// </summary>
        public bool Ok { get { return _FailList.Count == 0; } }
        public bool Error { get { return !Ok; } }

        public string FailText { get { return GetFailText(); } }
        public string InfoText { get { return GetInfoText(); } }

        public string GetFailText()
        {
            return GetFailText(Environment.NewLine, true, true, true);
        }
        /// <summary>
        /// Returns null when there are no failures. The splitter goes in before every entry once
        /// the builder holds text, whether or not that entry's priority is selected: with only high
        /// chosen and entries High A, Low B, High C the result is A, splitter, splitter, C.
        /// </summary>
        public string GetFailText(string splitter, bool high, bool normal,bool low)
        {
            if (FailList == null || FailList.Count == 0) return null;

            StringBuilder sb = new StringBuilder();
            List<IValidationEntry> failList = FailList.ToList();
            foreach (IValidationEntry ve in failList)
            {
                if (sb.Length > 0) sb.Append(splitter);
                if (high && ve.IsHigh) sb.Append(ve.Message);
                if (normal && ve.IsNormal) sb.Append(ve.Message);
                if (low && ve.IsLow) sb.Append(ve.Message);
            }
            return sb.ToString();
        }
        public string GetInfoText()
        {
            return GetInfoText(Environment.NewLine, true, true, true);
        }
        /// <summary>
        /// Unlike GetFailText, an empty info list gives an empty string rather than null.
        /// </summary>
        public string GetInfoText(string splitter, bool high, bool normal, bool low)
        {
            StringBuilder sb = new StringBuilder();
            List<IValidationEntry> infoList = new List<IValidationEntry>(_InfoList); ;
            foreach (ValidationEntry ve in infoList)
            {
                if (sb.Length > 0) sb.Append(splitter);
                if (high && ve.IsHigh) sb.Append(ve.Message);
                if (normal && ve.IsNormal) sb.Append(ve.Message);
                if (low && ve.IsLow) sb.Append(ve.Message);
            }
            return sb.ToString();
        }
        /// <summary>
        /// The predicate is applied to failures and infos; passed objects are kept.
        /// </summary>
        public void RemoveAll(Predicate<IValidationEntry> match)
        {
            FailList.RemoveAll(match);
            InfoList.RemoveAll(match);
        }

        /// <summary>
        /// Each access builds a new filtered Validation; adding to or removing from it leaves this
        /// instance's lists unchanged.
        /// </summary>
        public IValidation High { get { return PrioritiyValidation(ValidationPriorities.High); } }

        public IValidation Normal { get { return PrioritiyValidation(ValidationPriorities.Normal); } }

        public IValidation Low { get { return PrioritiyValidation(ValidationPriorities.Low); } }

        /// <summary>
        /// Appends the other lists as they are, without the duplicate or pass/fail checks that
        /// Pass, Fail and Info apply.
        /// </summary>
        public void Add(IValidation valdition)
        {
            if (valdition == null) return;

            FailList.AddRange(valdition.FailList);
            InfoList.AddRange(valdition.InfoList);
            PassList.AddRange(valdition.PassList);
        }

    }
    /// <summary>
    /// Container für eine Validation. hält die Information über das Zielobjekt, dem Grund
    /// der ungültigkeit und gibt einen attachten tag zurück
    /// </summary>
    public class ValidationEntry : IValidationEntry
    {
        private object _Object;
        private string _Message;
        private object _Tag;
        public object Object { get { return _Object; } set { _Object = value; } }
        /// <summary>
        /// Builds a display label from the type name, or ALBELORAlias for an IDataObject, then a
        /// bracketed non-blank id and the object's ToString, joined through
        /// Model.Tools.ConcatString with a space and ": ".
        /// </summary>
        public string ObjectPrintText 
        { 
            get 
            {
                if (Object == null) return null;
                object obj = Object;
                
                string id = null;
                
                string albelorType = obj.GetType().Name;
                if (obj is IDataObject)
                {
                    IDataObject o = obj as IDataObject;
                    albelorType = o.ALBELORAlias;
                    
                    id = Tools.ObjString (o.Id);
                    if (id != null && id.Trim().Length != 0)
                        id = '[' + id + ']';
                }
                
                
            string text = obj.ToString();

            string str = Model.Tools.ConcatString(albelorType, " ", id );
            str = Model.Tools.ConcatString(str, ": ", text);
                    
                return str;
            } 
        }
        public string Message { get { return _Message; } set { _Message = value; } }
        public object Tag { get { return _Tag; } set { _Tag = value; } }
		public ValidationEntry(object obj, string msg)
		{
			Object = obj;
			Message = msg;
		}
		public ValidationEntry(object obj, string msg, ValidationPriorities priority)
			: this(obj, msg)
		{
			Priority = priority;
		}
		public ValidationEntry(object obj, string msg, object tag)
			: this(obj, msg)
		{
			Tag = tag;
		}
		public ValidationEntry(object obj, string msg, object tag, ValidationPriorities priority)
			: this(obj, msg, tag)
		{
			Priority = priority;
		}


        /// <summary>
        /// Entries are equal when they share the same object reference, message and priority; the
        /// tag is not compared. Anything that is not an entry falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            ValidationEntry ve = obj as ValidationEntry;
            if (ve == null) return base.Equals(obj);

            return ve.Object == Object && ve.Message == Message && ve.Priority == Priority;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

		/// <summary>
		/// Entries default to Normal priority unless a constructor sets another.
		/// </summary>
		private ValidationPriorities _Priority = ValidationPriorities.Normal;
		public ValidationPriorities Priority
		{
			get { return _Priority; }
			set { _Priority = value; }
		}
		public bool IsHigh
		{
			get { return _Priority == ValidationPriorities.High; }
		}
		public bool IsNormal
		{
			get { return _Priority == ValidationPriorities.Normal; }
		}
		public bool IsLow
		{
			get { return _Priority == ValidationPriorities.Low; }
		}
    }
	/// <summary>
	/// Priority values are instances compared by reference; every constructed instance registers
	/// itself in List.
	/// </summary>
	public class ValidationPriorities
	{


		static public List<ValidationPriorities> List;

		static public ValidationPriorities High;
		static public ValidationPriorities Normal;
		static public ValidationPriorities Low;

		/// <summary>
		/// Creating High runs the instance constructor, which creates List because the field has no
		/// initializer; the null check here then finds it set. List begins as High, Normal, Low.
		/// </summary>
		static ValidationPriorities()
		{
			High = new ValidationPriorities("High");
			Normal = new ValidationPriorities("Normal");
			Low = new ValidationPriorities("Low");

			if(List == null)
			{
				List = new List<ValidationPriorities>();
			}
		}
		private string _Name;
		public string Name
		{
			get { return _Name;}
		}

		public ValidationPriorities(string name)
		{
			if(List == null)
			{
				List = new List<ValidationPriorities>();
			}
			
			List.Add(this);
			
			_Name = name;
		}

		/// <summary>
		/// Case-insensitive name lookup over List, so "high" returns High; null, empty and unknown
		/// names return null.
		/// </summary>
		static public ValidationPriorities GetValidationPriority(string priorityname)
		{
			if (string.IsNullOrEmpty(priorityname))
				return null;

			foreach (ValidationPriorities item in List)
			{
				if (item == null) continue;

				if (string.Compare(item.Name, priorityname, true) == 0)
					return item;
			}
			return null;
		}
		public override string ToString()
		{
			return Name;
		}

	}
}
