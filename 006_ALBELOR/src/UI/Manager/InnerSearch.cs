/*
 * Keeps per-owner search state for the UI: whether the search is visible, the searched field, the
 * matched items and their paged view. InnerSearchMap hands out one InnerSearch per key object. It
 * creates the entry on first request, so callers do not need to check whether one exists.
 */
namespace ALBELOR.UI.Manager
{
    public class InnerSearch
    {
        private object _Parent = null;
        public object Parent
        {
            get
            {
                return _Parent;
            }
        }


        private bool _Visible = false;
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;
            }
        }


        private System.Collections.ArrayList _SearchList = new System.Collections.ArrayList();
        public System.Collections.ArrayList SearchList
        {
            get
            {
                return _SearchList;
            }
            set
            {
                _SearchList = value;
            }
        }


        private string _SearchField = null;
        public string SearchField
        {
            get
            {
                return _SearchField;
            }
            set
            {
                _SearchField = value;
            }
        }


        private ResultPageMap _SearchResultPageMap = null;
        public ResultPageMap SearchResultPageMap
        {
            get
            {
                return _SearchResultPageMap;
            }
            set
            {
                _SearchResultPageMap = value;
            }
        }

        /// <summary>
        /// Returned as text for display, and a null SearchList counts as "0".
        /// </summary>
        public string SearchCount
        {
            get
            {
                if (this.SearchList == null)
                    return "0";
                return this.SearchList.Count.ToString();
            }
        }



        /// <summary>
        /// The parent is fixed at construction; InnerSearchMap passes its own lookup key here.
        /// </summary>
        public InnerSearch(object parent) : base()
        {
            _Parent = parent;
        }

    }





    public class InnerSearchMap
    {
        System.Collections.Hashtable _Map;

        public InnerSearch this[object key]
        {
            get
            {
                // A null key yields null instead of creating an entry.
                if (key == null)
                    return null;
                // A missing entry and one explicitly set to null are both replaced here by a fresh
                // InnerSearch, so any non-null key gets a non-null result.
                if (_Map[key] == null)
                    _Map[key] = new InnerSearch(key);

                return _Map[key] as InnerSearch;
            }

            set
            {
                _Map[key] = value;
            }
        }

        public InnerSearchMap() : base()
        {
            _Map = new System.Collections.Hashtable();
        }
    }
}
