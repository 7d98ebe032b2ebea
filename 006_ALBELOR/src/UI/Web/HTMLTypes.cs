using System.Collections.Generic;

namespace ALBELOR.UI.Web
{
    public enum HTMLTag
    {
        None,
        Div,
        Anchor,
        Img,
        Input,
        TextArea,
        Span,
        Label,
        Video,
        DD,
        DT,
        Custom,
        Element
    }

    /// <summary>
    /// How an element lays out its children: the table variants serve adapters without flexbox.
    /// </summary>
    public enum HTMLLayout
    {
        None,
        Row,
        RowFlow,
        Col,
        ColFlow,
        Overlay,
        FlexRow,
        FlexRowFlow,
        FlexCol,
        FlexColFlow,
        TableRow,
        TableRowFlow,
        TableCol,
        TableCellFlow
    }

    /// <summary>
    /// What a drag moves: the element, its children, or the split between its parent's neighbours.
    /// </summary>
    public enum DragModes
    {
        None,
        Self,
        Children,
        Split
    }

    /// <summary>
    /// An element with a position and size in a tree, as drag handling moves it.
    /// </summary>
    public interface IDOMElement
    {
        int Top { get; set; }
        int Left { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        IDOMElement Parent { get; }
        IDOMElement this[int index] { get; }
        IEnumerable<IDOMElement> Children { get; }
    }
}
