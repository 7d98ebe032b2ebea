using System.Linq;
using System.Text;
using ALBELOR.CSS;
using ALBELOR.Net;
using ALBELOR.UI.Manager;
using ALBELOR.UI.React;
using CSSDOM = ALBELOR.CSS.DOM;
using React = ALBELOR.UI.React.DOM;

namespace WebUIExample
{
    /// <summary>
    /// The application: one per process; it makes a session for every browser tab and gives the
    /// style sheet the sessions load (/css/default.css).
    /// </summary>
    public class ExampleApp : Application<ExampleApp>
    {
        public ExampleApp(string[] args) : base(args) { }

        public override ISimpleSession CreateSession(SessionStartupInfo info) => new ExampleSession(info);

        /// <summary>
        /// Every path gets the same rules.
        /// </summary>
        public override Rule[] GetCSSRules(string path) => Styles.Rules;

        // runs until Ctrl-C
        public override void OnDone() => WaitForConsole();

        static void Main(string[] args) => new ExampleApp(args).Run();
    }

    [NameSpace("example")]
    public class Styles
    {
        public static Style Page, Title, Field, Button, Source, Target, Info;

        /// <summary>
        /// Runs before Rules or any field is first used, so RegisterStyles always comes first.
        /// </summary>
        static Styles()
        {
            CSSDOM.RegisterStyles<Styles>();
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new rule set.
        /// </summary>
        public static Rule[] Rules => CSSDOM.RuleSet(
            CSSDOM.Def(Page, CSSDOM.Padding("1.5rem"), CSSDOM.FontFamily("sans-serif")),
            CSSDOM.Def(Title, CSSDOM.FontSize("2rem"), CSSDOM.MarginBottom("1rem")),
            CSSDOM.Def(Field, CSSDOM.Width("16rem"), CSSDOM.Padding("0.25rem"), CSSDOM.MarginBottom("0.5rem")),
            CSSDOM.Def(Button, CSSDOM.Display("inline-block"), CSSDOM.Padding("0.5rem 1rem"), CSSDOM.MarginBottom("0.5rem"),
                CSSDOM.BackgroundColor("#3060c0"), CSSDOM.Color("white"), CSSDOM.Cursor("pointer"), CSSDOM.AlignSelf("flex-start")),
            CSSDOM.Def(Source, CSSDOM.Width("8rem"), CSSDOM.Height("4rem"), CSSDOM.BackgroundColor("#80a0ff"), CSSDOM.Cursor("move"),
                CSSDOM.MarginRight("2rem"), CSSDOM.Padding("0.5rem")),
            CSSDOM.Def(Target, CSSDOM.Width("12rem"), CSSDOM.Height("4rem"), CSSDOM.BackgroundColor("#a0e0a0"), CSSDOM.Padding("0.5rem")),
            CSSDOM.Def("." + React.DefaultStyles.DragOver.CSSName, CSSDOM.Outline("3px dashed #208020")),
            CSSDOM.Def(Info, CSSDOM.Color("#404040"), CSSDOM.MarginBottom("1rem")));
    }

    /// <summary>
    /// One browser tab: a greeting, an input for a name, a button that changes the greeting, an
    /// upload, a download and a box to drag onto a target.
    /// </summary>
    public class ExampleSession : Session<ExampleSession>
    {
        /// <summary>
        /// Never null, since the input callback maps null to empty, so the Length checks need no
        /// null test.
        /// </summary>
        string Name = string.Empty;
        string Greeting = "Hello";
        int Clicks;
        string UploadInfo = "No file uploaded yet.";
        string DropInfo = "Drag the blue box onto the green one.";
        readonly FileUploadManager Uploads;

        public ExampleSession(SessionStartupInfo info) : base(info)
        {
            // Runs for each uploaded file; a null Data counts as 0 bytes.
            Uploads = new FileUploadManager(file => UploadInfo = $"Uploaded {file.FileName} ({file.Data?.Length ?? 0} bytes).");
        }

        protected override VNode Render()
        {
            var source = React.Text("Drag me", Styles.Source);
            source.Drag = new DragInfo(DragMode.Source);
            source.Key = "box";
            var target = React.Text("Drop here", Styles.Target);
            target.Drag = new DragInfo(DragMode.Target);
            target.Key = "target";
            // Only the target reacts to drags, so the drop is reported there.
            target.OnDrag = OnDrag;

            return React.Col(Styles.Page, children: new[] {
                React.Text($"{Greeting}, {(Name.Length == 0 ? "world" : Name)}!", Styles.Title),
                React.Input(Name, s => Name = s ?? string.Empty, Styles.Field).WithPlaceholder("Your name"),
                React.Text("Change greeting", Styles.Button, () => Greeting = ++Clicks % 2 == 1 ? "Good day" : "Hello"),
                React.Text($"Clicked {Clicks} times.", Styles.Info),
                React.Upload(Uploads, Styles.Button, "Upload a file"),
                React.Text(UploadInfo, Styles.Info),
                React.Text("Download hello.txt", Styles.Button).WithOnContent(() =>
                    new MimeContent(Encoding.UTF8.GetBytes($"Hello from the example, {(Name.Length == 0 ? "world" : Name)}!\n"), "text/plain", "hello.txt")
                    { SetContentDisposition = true }),
                React.Row(children: new[] { source, target }),
                React.Text(DropInfo, Styles.Info) });
        }

        void OnDrag(DragContext context, DragAction action, VNode node)
        {
            if (action == DragAction.Drop)
                DropInfo = $"Dropped {string.Join(", ", context.SourcesOfType<string>())} on {string.Join(", ", context.TargetsOfType<string>())}.";
        }
    }
}
