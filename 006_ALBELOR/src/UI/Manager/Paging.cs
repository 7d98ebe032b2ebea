/*
 * Splits a result list into fixed-size pages for display. The ResultPageMap constructor does all
 * the work: it walks a copy of the list and cuts off maxResults items at a time into ResultPage
 * objects. Those pages carry 1-based page numbers and 1-based start positions. Each page keeps a
 * reference back to its map, so it can tell whether it is the current page. The current page
 * defaults to the first page until a caller sets another.
 */
using System.Text;

namespace ALBELOR.UI.Manager
{
    public class ResultPage
    {
        private ResultPageMap _Map = null;
        /// <summary>
        /// Compares by reference with the map's CurrentPage, which falls back to the first page, so
        /// with nothing selected the first page reports true.
        /// </summary>
        public bool IsCurrentPage
        {
            get
            {
                if (this.Map == null)
                    return false;
                return object.ReferenceEquals(this.Map.CurrentPage, this);
            }
        }

        public ResultPageMap Map
        {
            get
            {
                return _Map;
            }
        }
        private int _PageNr = 0; //1+
        public int PageNr
        {
            get
            {
                return _PageNr;
            }
        }

        private int _Start = 0; //1+

        public int Start
        {
            get
            {
                return _Start;
            }
        }
        /// <summary>
        /// Position of the last item on the page, counted from Start. A page starting at 21 with 5
        /// items gives 21 + 5 - 1 = 25, and an empty page reports End equal to Start.
        /// </summary>
        public int End
        {
            get
            {
                if (this.ResultList == null || this.ResultList.Count == 0)
                    return this.Start;
                return this.Start + this.ResultList.Count - 1;
            }
        }


        private System.Collections.ArrayList _ResultList = new System.Collections.ArrayList();
        public System.Collections.ArrayList ResultList
        {
            get
            {
                return _ResultList;
            }
        }


        public ResultPage(ResultPageMap map, int nr, int start, System.Collections.ArrayList resultlist) : base()
        {
            _Map = map;
            _PageNr = nr;
            _Start = start;
            _ResultList = resultlist;
        }

        /// <summary>
        /// Produces the range label for a page, for example "[ 21 - 25 ]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[ ");
            sb.Append(this.Start.ToString());
            sb.Append(" - ");
            sb.Append(this.End.ToString());
            sb.Append(" ]");

            return sb.ToString();
        }
    }




    public class ResultPageMap
    {
        private System.Collections.ArrayList _PageList = new System.Collections.ArrayList();
        public System.Collections.ArrayList PageList
        {
            get
            {
                return _PageList;
            }
        }

        public bool HasPage
        {
            get
            {
                return this.PageList != null && this.PageList.Count > 0;
            }
        }

        public ResultPage FirstPage
        {
            get
            {
                if (!this.HasPage)
                    return null;
                return this.PageList[0] as ResultPage;
            }
        }


        private System.Collections.ArrayList _ResultList = new System.Collections.ArrayList();
        public System.Collections.ArrayList ResultList
        {
            get
            {
                return _ResultList;
            }
        }





        private ResultPage _CurrentPage = null;
        /// <summary>
        /// Returns null while there are no pages; once pages exist and none was chosen, the first
        /// page is stored here as current.
        /// </summary>
        public ResultPage CurrentPage
        {
            get
            {
                if (_CurrentPage == null)
                    _CurrentPage = this.FirstPage;
                return _CurrentPage;
            }
            set
            {
                _CurrentPage = value;
            }
        }



        public ResultPage LastPage
        {
            get
            {
                if (!this.HasPage)
                    return null;
                return this.PageList[this.PageList.Count - 1] as ResultPage;
            }
        }



        public ResultPageMap(System.Collections.ArrayList resultlist, int maxResults) : base()
        {
            // The map keeps the caller's list itself, while paging works on a copy so the original
            // is not shortened.
            _ResultList = resultlist;

            System.Collections.ArrayList rlist = new System.Collections.ArrayList(resultlist);

            int start = 1;

            // Example with 25 results and maxResults 10: the first branch builds page 1 (items 1
            // to 10) and page 2 (items 11 to 20), leaving 5 items. The second branch then builds
            // page 3 with start 21. An empty input produces no pages.
            while (rlist.Count > 0)
            {
                if (rlist.Count >= maxResults)
                {
                    System.Collections.ArrayList range = rlist.GetRange(0, maxResults);

                    ResultPage page = new ResultPage(this, this.PageList.Count + 1, start, range);
                    this.PageList.Add(page);

                    // Drops the items just paged; when exactly maxResults items were left, this
                    // empties the list and the loop ends without a trailing empty page.
                    rlist = rlist.GetRange(maxResults, rlist.Count - maxResults);
                    start += maxResults;
                }
                else
                {
                    // The final short page takes the remaining list itself rather than a copy of
                    // it.
                    System.Collections.ArrayList range = rlist;

                    ResultPage page = new ResultPage(this, this.PageList.Count + 1, start, range);
                    this.PageList.Add(page);

                    // Emptying rlist ends the loop, and the start value set after it is not read
                    // again.
                    rlist = new System.Collections.ArrayList();
                    start += maxResults;
                }
            }

        } //end constructor
    }//end class.

}
