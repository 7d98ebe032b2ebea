using ALBELOR.UI.React;
using ALBELOR.UI.Web;
using NUnit.Framework;
using React = ALBELOR.UI.React.DOM;

namespace ALBELOR.Tests.UI.WebUI
{
    [TestFixture]
    public class ReconcileTests
    {
        public class Counter
        {
            public int Count;
        }

        /// <summary>
        /// The component sits at index 1 under the given key, so only the key changes between
        /// renders.
        /// </summary>
        static VNode Render(object key) =>
            React.Div(children: new VNode[] { React.Text("head"), new ComponentNode<Counter>(c => React.Text("count " + c.Count), key) });

        [Test]
        public void ReconcileKeepsComponentStateOfSameKey()
        {
            var first = Render("a");
            // Without a previous tree the component gets fresh state.
            Engine.Reconcile(first, null);
            var state = ((ComponentNode<Counter>)first.Children[1]).State;
            state.Count = 5;

            var second = Render("a");
            // The same key "a" carries the state over, and the component renders with Count 5.
            Engine.Reconcile(second, first);
            var next = (ComponentNode<Counter>)second.Children[1];
            Assert.AreSame(state, next.State);
            Assert.AreEqual("count 5", next.Children[0].Text);
            Assert.AreEqual("<div><div>head</div><div>count 5</div></div>", Engine.BuildHtmlElementFromNode(second).InnerHTML);

            var third = Render("b");
            // A new key "b" gets new state, with Count back at 0.
            Engine.Reconcile(third, second);
            Assert.AreNotSame(state, ((ComponentNode<Counter>)third.Children[1]).State);
            Assert.AreEqual("count 0", third.Children[1].Children[0].Text);
        }

        [Test]
        public void ChildrenWithEqualKeysAreMatchedAcrossRenders()
        {
            // boxed numbers: equal keys, different objects
            static VNode List() => React.Div(children: new VNode[] { React.Text("one").WithKey(1), React.Text("two").WithKey(2) });
            var before = Engine.BuildHtmlElementFromNode(List());
            var after = Engine.BuildHtmlElementFromNode(List());
            // Keys are matched by equality, not by reference.
            after.DetectChanges(before);
            Assert.IsFalse(after.Children[0].Children[1].ElementChanged);
            // Successor links the old element to its match in the new tree.
            Assert.AreSame(after.Children[0].Children[1], before.Children[0].Children[1].Successor);
        }

        [Test]
        public void UnknownDOMParentKeyLeavesTheElementInPlace()
        {
            // A DOM parent key that names no element leaves "b" in tree order.
            var adapter = new HTMLAdapter { RenderRoot = () => React.Div(children: new VNode[] { React.Text("a"), React.Text("b").WithDOMParentKey("nosuch") }) };
            adapter.CreateDOM();
            Assert.AreEqual("<div><div>a</div><div>b</div></div>", adapter.DOM.InnerHTML);
        }
    }
}
