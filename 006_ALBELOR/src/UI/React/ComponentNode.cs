using System;
using System.Linq.Expressions;

namespace ALBELOR.UI.React
{
    public class ComponentNode<T> : VNode, IComponentNode where T: class
    {
        /// <summary>
        /// Compiled once per T so new state instances skip reflection; T needs a public
        /// parameterless constructor.
        /// </summary>
        public static readonly Func<T> CreateStateInstance = Expression.Lambda<Func<T>>(Expression.New(typeof(T))).Compile();

        Func<T, VNode> RenderFunc;

        public T State;

        //IComponentNode
        void IComponentNode.ResetState()
        {
            if (State is IResettableComponent comp)
                comp.Reset();
        }

        public ComponentNode(Func<T, VNode> render, object key = null): base(VNodeType.Component)
        {
            RenderFunc = render;
            Key = key;
        }

        internal override bool IsStateComponent => true;
        internal override Type ComponentStateType => typeof(T);

        // previousNode is the old node that will be replaced
        protected internal override void InstantiateOrReuseStateComponentOnVNode(VNode previousNode)
        {
            var prevState = (previousNode as ComponentNode<T>)?.State;

            // State is reused only when the previous node has the same T and an equal key;
            // otherwise a fresh instance is created.
            var instance = (prevState == null || !Object.Equals(previousNode.Key, this.Key))
                ? CreateStateInstance()
                : prevState;

            if (instance != prevState)
                this.State = instance; 
            else
            {
                // we need this node in the previous tree to remain the successor to the previous frame.
                // if we don't do that, lifecycle won't work
                previousNode.Successor = this;
                (previousNode as ComponentNode<T>).RenderFunc = null; // garbage collect this

                // and we set our state instance
                this.State = (previousNode as ComponentNode<T>)?.State;
            }

            // Renders on every call, so the single child always reflects the current state.
            var content = this.RenderFunc(this.State);
            Children = new VNode[] { content }; 
        }
    }
}
