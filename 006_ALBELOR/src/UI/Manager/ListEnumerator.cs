/*
 * Walks an IList by index, starting before the first item. MoveNext advances and reports whether
 * the index is still inside the list, and Current reads the list at that index. Skip moves the
 * index by any count without range checks, and EndOfList and Index reflect the jump. Level is
 * always 0 and HasChildren always false, so the list is treated as flat.
 */
using System;
using System.Collections;

namespace ALBELOR.UI.Manager
{
    //---------------------------------------------------------------------------
    public class ListEnumerator : IListEnumerator
    {
        /// <summary>
        /// -1 means before the first item; reading Current before MoveNext passes -1 to the list
        /// indexer.
        /// </summary>
        private int    _Pos = -1;
        private IList  _List;

        /// <summary>
        /// Count handles a null list, but MoveNext, Current and EndOfList read the list directly.
        /// </summary>
        public ListEnumerator(IList list)
        { _List = list; Reset(); }
        //-----------------------------------------------------------------
        public void Reset()
        { _Pos = -1; }
        //-----------------------------------------------------------------
        public void Skip(int count)
        { _Pos += count; }
        //-----------------------------------------------------------------
        public object Current
        { get { return _List[_Pos]; }}
        //-----------------------------------------------------------------
        public bool MoveNext()
        { return (++_Pos < _List.Count); }
        //-----------------------------------------------------------------
        public bool EndOfList
        { get { return _Pos >= _List.Count; }}
        //-----------------------------------------------------------------
        public int Index
        { get { return _Pos; }}
        //-----------------------------------------------------------------
        public int Level
        { get { return 0; }}
        //-----------------------------------------------------------------
        public int Count
        { get { if (_List == null) return 0; return _List.Count; }}
        //-----------------------------------------------------------------
        public bool HasChildren
        { get { return false; }}

        //-----------------------------------------------------------------
    }
}
