/*
 * Holds a list of items together with an optional grouped form of it, and records which of the two
 * the UI should display. Group copies the input and stores the copy in List. It then hands the
 * copy, the InnerGroupMap and GroupType to MultiLevelGrouper. Display switches to the grouped form
 * only when the map has group entries and the grouper returns a non-empty result; otherwise it
 * stays in list mode.
 */
using System;
using System.Collections.Generic;

namespace ALBELOR.UI.Manager
{
    public class InnerGroupComplex
    {
        private System.Collections.ArrayList _GroupList = new System.Collections.ArrayList();
        public System.Collections.ArrayList GroupList
        {
            get
            {
                return _GroupList;
            }
        }

        private System.Collections.ArrayList _List = new System.Collections.ArrayList();
        public System.Collections.ArrayList List
        {
            get
            {
                return _List;
            }
        }

        
        /// <summary>
        /// Starts in list mode; ShowList and ShowGroup are both read from this one value.
        /// </summary>
        private InnerGroupAnzeige _Anzeige = InnerGroupAnzeige.List;
        public InnerGroupAnzeige Anzeige
        {
            get
            {
                return _Anzeige;
            }
            set
            {
                _Anzeige = value;
            }
        }

        public bool ShowList
        {
            get
            {
                return this.Anzeige == InnerGroupAnzeige.List;
            }
            set
            {
                this.Anzeige = InnerGroupAnzeige.List;
            }
        }

        public bool ShowGroup
        {
            get
            {
                return this.Anzeige == InnerGroupAnzeige.Group;
            }
            set
            {
                this.Anzeige = InnerGroupAnzeige.Group;
            }
        }

        private InnerGroupMap _Map = new InnerGroupMap();
        public InnerGroupMap Map
        {
            get
            {
                return _Map;
            }
        }


        /// <summary>
        /// Passed unchanged to the grouper; it stays null when the parameterless or map-only
        /// constructor is used.
        /// </summary>
        private Type _GroupType = null;
        public Type GroupType
        {
            get
            {
                return _GroupType;
            }
            set
            {
                _GroupType = value;
            }
        }


        public InnerGroupComplex() : base()
        {
        }


        public InnerGroupComplex(InnerGroupMap map) : base()
        {
            _Map = map;
        }


        public InnerGroupComplex(Type groupType) : base()
        {
            _GroupType = groupType;
        }


        public InnerGroupComplex(InnerGroupMap map, Type groupType) : base()
        {
            _Map = map;
            _GroupType = groupType;
        }


        public void Group(System.Collections.ArrayList inputlist)
        {
            // Reset first so that any early return below leaves the UI showing the plain list.
            this.Anzeige = InnerGroupAnzeige.List;


            // The copy keeps List independent of later changes to the caller's list.
            System.Collections.ArrayList list = new System.Collections.ArrayList(inputlist);
            _List = list;

            if (list == null)
                return;

            // Without group entries there is nothing to group by; GroupList then keeps whatever an
            // earlier call stored, because it is only reassigned below.
            if (this.Map == null || this.Map.GroupList == null || this.Map.GroupList.Count == 0)
                return;


            _GroupList = ALBELOR.Model.Grouper.MultiLevelGrouper.Group(list, this.Map, this.GroupType);
            if (_GroupList == null || _GroupList.Count == 0)
                return;


            // Reached only with a non-empty grouping, so group mode is never selected with an
            // empty GroupList.
            _Anzeige = InnerGroupAnzeige.Group;
        }
    }
}
