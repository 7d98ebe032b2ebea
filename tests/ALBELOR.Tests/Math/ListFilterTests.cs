using System.Collections;
using ALBELOR.Math;
using NUnit.Framework;

namespace ALBELOR.Tests.Math
{
    public class ListFilterTests
    {
        public class Person
        {
            public string Name { get; set; }
            public int Age;
            public Person Boss { get; set; }
        }

        /// <summary>
        /// Filters by a Like without wildcards (whole text only) or a property path read through
        /// Latebound, and sorts by two keys, the second breaking the tie of the first.
        /// </summary>
        [Test]
        public void ListIsFilteredAndSortedByPropertyExpressions()
        {
            var zed = new Person { Name = "Zed" };
            var list = new ArrayList
            {
                new Person { Name = "Carl", Age = 40, Boss = zed },
                new Person { Name = "Bob", Age = 35, Boss = zed },
                new Person { Name = "Anna-Marianna", Age = 20 },
                new Person { Name = "Anna", Age = 35 },
            };
            var item = new Expression("item", Function.Variable);
            Expression Field(string path) => new Expression(path, new Property(), item);

            var where = Expression.Like(Field("Name"), "ANNA") | (Field("Boss.Name") == "Zed");
            var order = Expression.ExprList(new ArrayList { Field("Age"), Field("Name") });

            var result = new ListFilter(item, where, order).Exec(list);

            CollectionAssert.AreEqual(new[] { "Anna", "Bob", "Carl" }, result.Cast<Person>().Select(p => p.Name));
            Assert.AreEqual(4, list.Count);
        }
    }
}
