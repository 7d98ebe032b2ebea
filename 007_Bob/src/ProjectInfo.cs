using NuGet.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Bob
{
    public class ProjectInfo
    {
        // links
        public RepositoryInfo Repository;
        public PackageInfo Package;
        public string FilePath;


        // values
        public readonly string PackageName;
        /// <summary>
        /// True only when a PackageId element exists.
        /// </summary>
        public readonly bool ExplicitPackage; // modern
        public readonly bool IsPackable; // sometimes missing in older projects, even older projects tend to be packable..

        public readonly bool IsPublishable;
        public readonly bool IsContainer;

        /// <summary>
        /// Filled on first access to PackageReferences and never rebuilt, so reference elements
        /// added to the XML afterwards are not seen.
        /// </summary>
        private PackageReference[] _PackageReferences;
        private readonly XmlDocument XmlDoc;

        public readonly bool IncompatibleProjectFormat;

        // 0xEF, 0xBB, 0xBF
        static readonly string _byteOrderMarkUtf8 = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

        public static readonly string[] ProjectSuffixes = new[] { ".csproj", ".proj" };
        static string DefaultCopyright = typeof(ProjectInfo).Assembly.GetCustomAttribute<System.Reflection.AssemblyCopyrightAttribute>().Copyright;

        const string Backslash = @"\";

        private string[] _RuntimeIdentifiers;
        private string[] _TargetFrameworks;

        /// <summary>
        /// Holds one null element, so a missing RuntimeIdentifiers or TargetFrameworks yields a
        /// single null entry. Build treats null as leaving out --runtime or --framework.
        /// </summary>
        private static readonly string[] EmptyNodeTextArray = new string[1];

        public bool BuildsNugetPackage => IsPackable || ExplicitPackage;

        public PackageReference[] PackageReferences => _PackageReferences ??= GetPackageReferences().ToArray();


        /// <summary>
        /// Starts at the parent of dir, not at dir itself. For /a/b/c and subDir .git it checks
        /// /a/b, then /a, then /, and returns null past the root.
        /// </summary>
        public static string GetDirectoryInTreeUpwards(string dir, string subDir)
        {
            while (true)
            {
                dir = Path.GetDirectoryName(dir);
                if (dir == null || Directory.Exists(Path.Combine(dir, subDir)))
                    return dir;
            }
        }

        /// <summary>
        /// Same upward walk starting at the parent, but returns the full path of the first matching
        /// file, or null.
        /// </summary>
        private static string GetFileInTreeUpwards(string dir, string name)
        {
            while (true)
            {
                dir = Path.GetDirectoryName(dir);
                if (dir == null)
                    return dir;
                string file = Path.Combine(dir, name);
                if (File.Exists(file))
                    return file;
            }
        }


        public override string ToString() => $"{Repository} {PackageName} {FilePath} [{PackageReferences.Length}]";

        /// <summary>
        /// Case-insensitive, so App.CSPROJ counts.
        /// </summary>
        public static bool IsProjectFile(string path) => ProjectSuffixes.Any(s => path.EndsWith(s, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// AssemblyName can be missing?
        /// </summary>
        public bool IsCSharpProject => FilePath.EndsWith(".csproj", StringComparison.InvariantCultureIgnoreCase);


        public ProjectInfo(RepositoryInfo repository, string path, string xml = null)
        {           
            Repository = repository;
            // Separators are normalized so FilePath combines cleanly with baseDir in Build and
            // Write.
            FilePath = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            XmlDoc = new XmlDocument() { PreserveWhitespace = true };
            // A leading byte order mark is removed before parsing, so text passed in by callers
            // starts with the root markup.
            xml ??= File.ReadAllText(path);
            if ( xml.StartsWith(_byteOrderMarkUtf8, StringComparison.Ordinal))
                xml = xml.Remove(0, _byteOrderMarkUtf8.Length);
            try
            {
                XmlDoc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"error loading {path}: {ex}");
                IncompatibleProjectFormat = true;
                return;
            }
            // XPath names here carry no namespace. A project whose elements sit in a default XML
            // namespace, or one with no PropertyGroup at all, finds none and is flagged.
            IncompatibleProjectFormat = GetFirstPropertyGroupNode() == null;

            IsPackable = GetNodeBool("IsPackable");
            IsContainer = GetNodeBool("IsContainer");
            // A container project always counts as publishable.
            IsPublishable = GetNodeBool("IsPublishable") || IsContainer;
            string fileInfoName = Path.GetFileNameWithoutExtension(path);
            string assemblyName = GetNodeText("AssemblyName");
            string packageName = GetNodeText("PackageId");
            // PackageId wins, then AssemblyName, then the file name. Foo.csproj with only
            // AssemblyName Bar gives Bar, with ExplicitPackage false.
            PackageName = packageName ?? assemblyName ?? fileInfoName;
            ExplicitPackage = packageName != null;
        }
        /// <summary>
        /// Any value except "false" in any case counts as true, e.g. "yes".
        /// </summary>
        bool GetNodeBool(string prop) => !string.Equals(GetNodeText(prop) ?? "false", "false", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// sadly you can have more than one PropertyGroup, but they will be merged for the outcome
        /// can also be in ItemGroups, don't know about merging rules
        /// </summary>
        public void AddProperty(string propName, string val)
        {
            // Appends to the first PropertyGroup, so the project needs one;
            // IncompatibleProjectFormat tells whether it has one.
            XmlElement newChild = XmlDoc.CreateElement(propName);
            newChild.InnerText = val;
            XmlNode parent = GetFirstPropertyGroupNode();
            parent.AppendChild(newChild);
        }

        /// <summary>
        /// returns property value as string
        /// </summary>
        private string GetNodeText(string elementName) => XmlDoc.SelectSingleNode("//" + elementName)?.InnerText;

        /// <summary>
        /// read/write copyright from project file
        /// </summary>
        public string Copyright
        {
            get => GetCopyrightNode()?.InnerText;
            set
            {
                var node = GetCopyrightNode();
                if ( node == null)
                {
                    XmlNode into = GetFirstPropertyGroupNode();
                    if (into == null)
                        throw new Exception("no props in " + FilePath + " - old style format project?");
                    node = XmlDoc.CreateElement("Copyright");
                    into.AppendChild(node);
                }
                node.InnerText = value;
            }
        }

        public XmlNode GetCopyrightNode() => XmlDoc.SelectSingleNode("//Copyright");

        private XmlNode GetFirstPropertyGroupNode() => XmlDoc.SelectSingleNode("//PropertyGroup");

        /// <summary>
        /// Only elements that carry both Include and Version attributes are returned. A version
        /// given as a child element is skipped.
        /// </summary>
        private IEnumerable<PackageReference> GetPackageReferences() => XmlDoc.SelectNodes("//PackageReference[@Include and @Version]")
            .Cast<XmlNode>().Select(n => new PackageReference(n));

        /// <summary>
        /// The file is truncated and rewritten as UTF-8 without a BOM and without an XML
        /// declaration. Path.Combine returns FilePath unchanged when it is already absolute.
        /// </summary>
        public void Write(string baseDir)
        {
            string fileName = Path.Combine(baseDir, FilePath);
            using var file = new StreamWriter(fileName);
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                XmlDoc.WriteTo(writer);
            }
        }

        /// <summary>
        /// Quotes only when the text contains a space. A trailing backslash is doubled so it does
        /// not escape the closing quote: C:\My Dir\ becomes "C:\My Dir\\".
        /// </summary>
        public static string QuoteArg(string s) => 
            s.Contains(' ') ? "\"" + s + ( s.EndsWith(Backslash) ? Backslash : null ) + "\"" : s;
 
        /// <summary>
        /// Strips baseDir and one separator. Both /repo and /repo/ turn /repo/src/a.cs into
        /// src/a.cs.
        /// </summary>
        private static string GetRelativePath(string baseDir, string fullPath) =>
            fullPath.StartsWith(baseDir) ? fullPath[(baseDir.Length + (baseDir.EndsWith(Path.DirectorySeparatorChar) ? 0 : 1))..] : throw new Exception(fullPath + " has to start with " + baseDir);

        /// <summary>
        /// build a repo project- updates copyright to current year
        /// </summary>
        public bool Build(string baseDir, string outputDir = null, string version = null, string copyright = null,
            string runtimeIdentifier = null, // win10-x64
            string targetFramework = null, // net5.0
            string logFile = null
            )
        {
            copyright = GetUpdatedCopyright(copyright);

            if (outputDir != null && !Directory.Exists(outputDir))
                Directory.CreateDirectory(outputDir);

            bool isContainer = false;
            string buildAction = BuildAction;
            string containerDir = outputDir;
            string projectPath = Path.Combine(baseDir, FilePath);

            // Null and blank entries are filtered out at the end. pack gets no self-contained
            // option, publish with a runtime identifier gets --self-contained, and every other
            // case gets --no-self-contained. For example, build with win10-x64 gives
            // --no-self-contained.
            string[] args = new string[]
            {
                buildAction,
                QuoteArg(projectPath),
                "-p:DebugType=embedded",
                "--nologo",
                "-clp:ErrorsOnly", // hide other messages
                version != null ? "-p:Version=" + version : null,
                copyright != null ? "-p:Copyright=" + QuoteArg(copyright) : null,
                // nobuildinfo here, because directory will be passed to container build
                outputDir != null ? "-o " + QuoteArg(outputDir) : null,
                runtimeIdentifier != null ? "--runtime " + runtimeIdentifier : null,
                targetFramework != null ? "--framework " + targetFramework : null,
                buildAction == "pack" ? null : (runtimeIdentifier != null && buildAction == "publish" && !isContainer)  ? "--self-contained" : "--no-self-contained",
                logFile != null ? "-flp:LogFile=" + QuoteArg(logFile)+";Append" : null
            }.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

            try
            {
                Builder.RunProcess( $"build of {projectPath} {runtimeIdentifier} {targetFramework}", "dotnet", args );
            }
            catch (Exception ex)
            {
                // Build failures are recorded on the repository (none in a local build) and
                // reported as false rather than thrown.
                Repository?.Error = ex.Message;
                // The failure message has already been stored on the repository when there is one.
                return false;
            }

            if (isContainer)
            {
                string name = PackageName;
                string tag = name.ToLower() + ":" + version;
                if (outputDir == containerDir)
                    throw new Exception(outputDir + " has to end in bin for container builds");
                Builder.BuildContainer(containerDir, tag, name, null);
            }
            return true;
        }

        private string GetUpdatedCopyright(string copyright)
        {
            // Only a last '-'-separated part that parses as a year of 2000 or later is replaced by
            // the current UTC year. Foo 2015-2020 keeps 2015, while Foo 2015 has no dash, so the
            // whole text fails to parse and stays unchanged.
            copyright ??= Copyright ?? DefaultCopyright;
            string[] years = copyright.Split('-');
            if (int.TryParse(years.Last(), out int latestYear) && latestYear >= 2000)
            {
                years[^1] = DateTime.UtcNow.Year.ToString();
                copyright = string.Join('-', years);
            }

            return copyright;
        }

        /// <summary>
        /// what does this project do? maybe projectDir is enough toe check what it may be
        /// </summary>
        private string BuildAction
        {
            // Only .csproj files can get pack or publish, and pack wins over publish; .proj files
            // always build.
            get
            {
                // should be pack not at Repo.level, but on 'self level', in case the developer sets this - if it builds a .exe and creates a nuget package nobody is having fun
                return IsCSharpProject && BuildsNugetPackage ? "pack" :
                       IsCSharpProject && IsPublishable ? "publish" :
                       "build";
            }
        }

        /// <summary>
        /// check '*.Container' projects for 'RuntimeIdentifiers'
        /// </summary>
        public IEnumerable<string> RuntimeIdentifiers => _RuntimeIdentifiers ??= GetNodeTexts("RuntimeIdentifiers");

        /// <summary>
        /// check '*.Container' projects for 'TargetFrameworks'
        /// </summary>
        public IEnumerable<string> TargetFrameworks => _TargetFrameworks ??= GetNodeTexts("TargetFrameworks");

        private string[] GetNodeTexts(string id)
        {
            string text = GetNodeText(id);
            // A value like net6.0;net8.0 gives two entries, while a missing or empty value gives
            // the single null entry.
            return string.IsNullOrEmpty(text) ? EmptyNodeTextArray : text.Split(";");
        }
    }
}
