using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALBELOR.UI.Manager;
using NUnit.Framework;

namespace ALBELOR.Tests.UI.WebUI
{
    [TestFixture]
    public class ListManagerTests
    {
        [Test]
        public void ListManagerMovesAndPagingSplits()
        {
            var items = Enumerable.Range(1, 25).ToList();
            var manager = new ListManager(GenericIListWrapper<int>.Wrap(items));
            var changes = new List<string>();
            // Any move to position 3 is cancelled.
            manager.PositionChanging += (s, e) => e.Cancel = e.NewPosition == 3;
            manager.PositionChanged += (s, e) => changes.Add(e.OldPosition + ">" + e.NewPosition);

            // 99 is clamped to the last index, 24, starting from position -1.
            manager.Position = 99;
            // Setting Current to the item 3 moves to its index 2.
            manager.Current = 3;
            // This move is cancelled, so no event is raised and Current stays 3.
            manager.Position = 3;
            var enumerated = new List<int>();
            // Enumeration yields all items whatever the position.
            var en = manager.GetEnumerator();
            while (en.MoveNext())
                enumerated.Add((int)en.Current);

            Assert.AreEqual(new[] { "-1>24", "24>2" }, changes);
            Assert.AreEqual(3, manager.Current);
            CollectionAssert.AreEqual(items, enumerated);

            // 25 items at 10 per page give three pages, the last one holding 5.
            var map = new ResultPageMap(new ArrayList(items), 10);
            Assert.AreEqual(new[] { "[ 1 - 10 ]", "[ 11 - 20 ]", "[ 21 - 25 ]" }, map.PageList.Cast<ResultPage>().Select(p => p.ToString()));
            Assert.AreEqual(3, map.LastPage.PageNr);
            Assert.IsTrue(map.FirstPage.IsCurrentPage);
        }
    }
}
