/*
 * An ArrayList that raises Changed after Add, Clear, an indexer set, Remove and RemoveAt; members
 * not overridden here, such as Insert, raise no event.
 */
using System;
using System.Collections;

namespace ALBELOR.UI.Manager
{
	public class NotifierList : System.Collections.ArrayList
	{
		public delegate void ChangedEventHandler(object sender, EventArgs e);

        public event ChangedEventHandler Changed;

        protected virtual void OnChanged(EventArgs e)
        {
            if (Changed != null)
                Changed(this, e);
        }

		public override int Add(object value)
		{
			int Index=base.Add(value);

			// The event fires after the item is stored, so handlers already see the new item.
			OnChanged(EventArgs.Empty);

			return Index;
		}

		public override void Clear()
		{
			base.Clear();
			OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Only the setter is overridden, and reads use the base getter.
		/// </summary>
		public override object this[int index]
		{
			set
			{
				base[index]=value;
				OnChanged(EventArgs.Empty);
			}
		}

		public override void Remove(object obj)
		{
			// removes through RemoveAt, which raises Changed once
			int index = IndexOf(obj);
			if (index >= 0)
				RemoveAt(index);
		}

		public override void RemoveAt(int index)
		{
			base.RemoveAt(index);
			// An invalid index throws from the base call before Changed is raised, so failed
			// removals notify no one.
			OnChanged(EventArgs.Empty);
		}
	}
}
