/*
 * Gives list access to arbitrary data and tracks a current position in it.
 * GenericIListWrapper.Wrap returns a non-generic IList for any value: the value itself if it
 * already is one, a wrapper around its generic IList<T> interface, or a one-item list holding it.
 * ListManager keeps a list and a position that starts at -1. Setting Position clamps the value
 * into range, and SetPosition raises PositionChanging, which may cancel, before it stores the
 * position and raises PositionChanged.
 */
using System;
using System.Collections;
using ALBELOR.Sys;

namespace ALBELOR.UI.Manager
{
    //---------------------------------------------------------------------------
    public class GenericIListWrapper<T> : IList
    {
        /// <summary>
        /// Maps a concrete type to its wrapper type or to null; the result, null included, is
        /// added, so the interface scan runs only on the first lookup per type.
        /// </summary>
        private static Cache<Type, Type> GenericWrapperMap = new Cache<Type, Type>(null);
        private static Type GenericListType = typeof(System.Collections.Generic.IList<>);
        //---------------------------------------------------------------------------
        public static IList Wrap(object list)
        {
            if (list == null) return null;
            if (list is IList ilist) return ilist;
            Type gwt = GetGenericWrapperType(list.GetType());
            if (gwt != null)
            {
                // Calls the wrapper constructor that takes the IList<T>, with T taken from the
                // interface found.
                return (IList)Activator.CreateInstance(gwt, list);
            }
            // A value with no list interface becomes a one-element list, so single items and lists
            // can be handled alike.
            return new ArrayList { list };
        }
        //---------------------------------------------------------------------------
        private static Type GetGenericWrapperType(Type type)
        {
            Type gwt = null;
            if (!GenericWrapperMap.TryGetValue(type, out gwt))
            {
                Type[] interfaces = type.GetInterfaces();
                foreach (Type i in interfaces)
                {
                    // The first IList<> interface found wins; a type implementing IList<int> gives
                    // GenericIListWrapper<int>.
                    if (i.IsGenericType && i.GetGenericTypeDefinition() == GenericListType)
                    {
                        Type ti = i.GetGenericArguments()[0];
                        gwt = typeof(GenericIListWrapper<>).MakeGenericType(ti);
                        break;
                    }
                }
                GenericWrapperMap.Add(type, gwt);
            }
            return gwt;
        }
        //---------------------------------------------------------------------------
        System.Collections.Generic.IList<T> _List;
        //---------------------------------------------------------------------------
        public GenericIListWrapper(System.Collections.Generic.IList<T> list)
        {
            _List = list;
        }
        //---------------------------------------------------------------------------
        public int Add(object value)
        { throw new Exception("cannot add entries to genericilistwrapper"); }
        public void Clear()
        { _List.Clear(); }
        /// <summary>
        /// Contains, IndexOf and Remove cast the argument to T, so a value not castable to T throws
        /// instead of giving false or -1.
        /// </summary>
        public bool Contains(object value)
        { return _List.Contains((T)value); }
        public int IndexOf(object value)
        { return _List.IndexOf((T)value); }
        public void Insert(int index, object value)
        { _List.Insert(index, (T)value); }
        public bool IsFixedSize
        { get { return false; }}
        public bool IsReadOnly
        { get { return _List.IsReadOnly; }}
        public void Remove(object value)
        { _List.Remove((T)value); }
        public void RemoveAt(int index)
        { _List.RemoveAt(index); }
        public object this[int index]
        { get { return _List[index]; } set { _List[index] = (T)value; }}
        /// <summary>
        /// The target array must be a T[]; any other array type fails the cast.
        /// </summary>
        public void CopyTo(Array array, int index)
        { _List.CopyTo((T[])array, index); }
        public int Count
        { get { return _List.Count; }}
        public bool IsSynchronized
        { get { return false; }}
        public object SyncRoot
        { get { return null; }}
        public IEnumerator GetEnumerator()
        { return _List.GetEnumerator(); }
    }
    //---------------------------------------------------------------------------
    public class ListManager
    {
        /// <summary>
        /// -1 means there is no current item, so Current returns null until a position is set.
        /// </summary>
        private int _Position = -1;
        private IList _List;
        //---------------------------------------------------------------------------
        public virtual IList List
        {
            get { return _List; }
            set { _List = value; }
        }
        //---------------------------------------------------------------------------
        public ListManager()
        {
        }
        //---------------------------------------------------------------------------
        public ListManager(object Data)
            : this()
        {
            // Non-list data becomes a one-element array, so Count is 1 and Current at position 0
            // is the data itself.
            if (Data is System.Collections.IList)
                List = (System.Collections.IList)Data;
            else
                List = new object[] { Data };
        }
        //---------------------------------------------------------------------------
        public virtual IListEnumerator GetEnumerator()
        {
            return new ListEnumerator(_List);
        }
        //---------------------------------------------------------------------------
        public virtual object this[int i]
        {
            get { return _List[i]; }
        }
        //---------------------------------------------------------------------------
        public int Count
        {
            // Count is read-only in effect: a null list counts as 0, and assigning throws.
            get { if (_List == null) return 0; return _List.Count; }
            set { throw new System.Exception("cannot set listmanager count"); }
        }
        //---------------------------------------------------------------------------
        public object Current
        {
            get
            {
                // Any position outside the list, including -1, gives null rather than throwing.
                if (_List == null) return null;
                if (_Position < 0 || _Position >= Count) return null;
                return this[_Position];
            }
            set
            {
                // Only an item found in the list moves the position, and a repeated item moves to
                // its first match; an unknown item leaves the position unchanged.
                int pos = _List.IndexOf(value);
                if (pos >= 0) SetPosition(pos);
            }
        }
        //---------------------------------------------------------------------------
        public int Position
        {
            get { return _Position; }
            set
            {
                if (_List == null) return;
                // Clamps into range: with 3 items, 7 becomes 2 and -5 becomes 0; with 0 items, any
                // value first becomes -1 and then 0.
                if (value >= Count) value = Count - 1;
                if (value < 0) value = 0;
                SetPosition(value);
            }
        }
        //---------------------------------------------------------------------------
        public event PositionChangedDelegate PositionChanged;
        public event PositionChangingDelegate PositionChanging;
        //---------------------------------------------------------------------------
        private void SetPosition(int pos)
        {
            // Setting the same position raises no events.
            if (_Position == pos) return;

            PositionChangeEventArgs pcea = new PositionChangeEventArgs(_Position, pos);

            if (PositionChanging != null)
                PositionChanging(this, pcea);

            // A PositionChanging handler can set Cancel to keep the old position, in which case
            // PositionChanged is not raised.
            if (pcea.Cancel) return;

            _Position = pos;

            if (PositionChanged != null)
                PositionChanged(this, pcea);
        }

        internal bool Contains(object obj)
        {
            // Contains and IndexOf go through the virtual List property, while the indexer, Count
            // and GetEnumerator read the field directly.
            return List.Contains(obj);
        }

        internal int IndexOf(object obj)
        {
            return List.IndexOf(obj);
        }
    }
    //--------------------------------------------------------------------------------
    public class PositionChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Set by a PositionChanging handler to stop the change; OldPosition and NewPosition are
        /// fixed when the event args are created.
        /// </summary>
        public bool Cancel;
        public int OldPosition;
        public int NewPosition;

        public PositionChangeEventArgs(int opos, int npos)
        {
            OldPosition = opos;
            NewPosition = npos;
        }
    }
}
