/*
 * Keeps a list of Position values and joins each one's Code with "|" into a single string,
 * returning null for an empty list.
 */
namespace ALBELOR.Net.GoogleAPI
{
    using System.Collections.Generic;
    using System.Text;

    public class PositionList : System.Collections.Generic.List<Position>
    {
        #region Public Properties
        public string Code
        {
            get
            {
                if (Count == 0) return null;

                StringBuilder data = new StringBuilder();
                foreach (Position p in this)
                {
                    if (data.Length > 0) data.Append("|");
                    // Each item's own Code text is appended unchanged, so the format of every part
                    // depends on that item's type.
                    data.Append(p.Code);
                }
                return data.ToString();
            }
        }
        #endregion Public Properties
        public PositionList() {}

        public PositionList(IEnumerable<Position> collection) : base(collection) { }

        public PositionList(int capacity) : base(capacity) { }
    }
}
