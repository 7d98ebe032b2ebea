namespace ALBELOR.UI.React
{
    public enum VNodeType
    {
        Div,
        Row,
        RowFlow,
        Flow,
        Col,
        ColFlow,
        Text,
        FlowText,
        RawText,
        RawCode,
        Html,
        InnerHtml,
        OuterHtml,
        Label,
        Input,
        FileUpload,
        Image,
        Video,
        Custom,
        Fragment,
        Component
    }
}
