using System;

namespace ALBELOR.UI.React
{
    /// <summary>
    /// Sent to the client with setfocusto as a decimal number.
    /// </summary>
    [Flags]
    public enum FocusFlags
    {
        None = 0,
        NoScroll = 1
    }

    [Flags]
    public enum InputMode
    {
        None = 0,
        /// <summary>
        /// Text from the input is taken without a new render.
        /// </summary>
        NoRefresh = 1,
        /// <summary>
        /// The client reports every change (data-mode "ns").
        /// </summary>
        Notify = 2,
        /// <summary>
        /// The node gets no tab index.
        /// </summary>
        NoTab = 4
    }

    /// <summary>
    /// Events a node can ask for through VNode.ListenOn.
    /// </summary>
    public enum WantedEvent
    {
        OnClick
    }

    /// <summary>
    /// Engine writes each mode but None as its lower-case name into the element's drag attribute.
    /// </summary>
    public enum DragMode
    {
        None = 0,
        Source,
        ActiveSource,
        Target,
        Proxy,
        Frame
    }

    public enum DragAction
    {
        Drag,
        Drop,
        Finish
    }

    /// <summary>
    /// A node whose component state can be reset (HTMLAdapter.ResetComponents).
    /// </summary>
    public interface IComponentNode
    {
        void ResetState();
    }

    /// <summary>
    /// Component state that knows how to go back to its start values.
    /// </summary>
    public interface IResettableComponent
    {
        void Reset();
    }
}
