/*
 * Persists an object model as an append-only binary log of change records kept in a data
 * directory. Opening picks the .adf or .zip file with the greatest name, reads its model XML
 * header, builds old-to-new code tables through a Migration and replays the records into the
 * mappers a subclass registers in Init. Unless the workspace is read-only, it then starts a new
 * timestamped .adf that begins with the current model XML, followed by the full state. After that,
 * the static WriteField* methods and ListOperation append records (field code, object id, value)
 * to an in-memory buffer under Lock, and a background thread bound to the current file flushes
 * that buffer. Older .adf files are zipped on a background thread, and Close blocks until that
 * work ends.
 */
using ALBELOR.Sys;
using ALBELOR.Sys.Cache;
using ALBELOR.Sys.Local;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;

namespace ALBELOR.Persist
{
    /// <summary>
    /// Holds the current Model, the mapper tables indexed by model code, the load-time mapping
    /// tables and the write buffer. Every writer and the flush thread synchronize on the public
    /// Lock object.
    /// </summary>
    public class Workspace
    {
        // shorthand call from within PersistableObject's access methods
        public static void ListOperation(IPersistent owner, int field, int index, IPersistent item, bool withCode)
        {
            var ws = owner.Workspace; // accuired here because loading from within read doesn't have a workspace yet
            // A null workspace, such as an object not yet attached, records nothing.
            if (ws != null)
            {
                lock (ws.Lock)
                {
                    var w = ws.BufferWriter;
                    // BufferWriter is null until a data stream exists and again after Close, so in
                    // read-only mode or after closing the operation is dropped.
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(owner.ID);
                        // A negative index and a null item mean that part of the record is
                        // omitted, giving the layout: field, owner ID, optional index, optional
                        // item.
                        if (index >= 0) w.Write(index);
                        if (item != null)
                        {
                            // With withCode the item writes its own reference through
                            // WriteObjectReference; otherwise only its bare ID follows.
                            if (withCode)
                                item.WriteObjectReference(w);
                            else
                                w.Write(item.ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keyed by CLR type and filled only through AddMapper while Init runs; the code-indexed
        /// arrays below are derived from it.
        /// </summary>
        private Dictionary<Type, IMapper> _Mappers = null;

        /// <summary>
        /// Indexed by model code: the class code and every code slot of each of its properties all
        /// point to that class's mapper.
        /// </summary>
        private IMapper[] MappersByCode = null;

        /// <summary>
        /// Indexed by property code; for properties whose DataType is itself a model class it holds
        /// the mapper of the referenced class, and otherwise the slot is null.
        /// </summary>
        private IMapper[] MappersForReferences = null;

        /// <summary>
        /// Parallel to MappersByCode: each property code slot holds the Property it belongs to.
        /// </summary>
        internal Property[] PropertiesByCode = null;

        /// <summary>
        /// Dictionary.Add throws on a second registration for the same type, and _Mappers exists
        /// only once InitInternal has created it, so registration belongs inside Init.
        /// </summary>
        protected void AddMapper(Type type, IMapper mapper)
        {
            _Mappers.Add(type, mapper);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered type, and InvalidCastException if the
        /// registered mapper is not a Mapper of that exact type.
        /// </summary>
        public Mapper<ObjectType> GetMapper<ObjectType>() where ObjectType : class
        {
            return (Mapper<ObjectType>)_Mappers[typeof(ObjectType)];
        }

        public IMapper GetMapper(Type type)
        {
            return _Mappers[type];
        }

        /// <summary>
        /// Resolves the type through the Model indexer; InitInternal relies on this to find the
        /// class code of each registered mapper.
        /// </summary>
        public Class GetClass(Type type)
        {
            return this.Model[type];
        }

        /// <summary>
        /// Looks up by class code, so it returns whatever mapper InitInternal stored at that slot,
        /// possibly null.
        /// </summary>
        public IMapper GetMapper(Class cls)
        {
            return MappersByCode[cls.Code];
        }

        /// <summary>
        /// Subclasses register their mappers here with AddMapper; it runs inside InitInternal after
        /// the tables are allocated and before they are filled.
        /// </summary>
        protected virtual void Init()
        {
        }

        /// <summary>
        /// Rebuilds every mapper table from scratch for the current Model, so it runs again on each
        /// Model assignment, and Init with it.
        /// </summary>
        private void InitInternal()
        {
            // Class and property codes are used directly as array indexes, so every code must be
            // below TotalCount.
            int countClassesAndFields = this.Model.TotalCount;

            _Mappers = new Dictionary<Type, IMapper>();
            MappersByCode = new IMapper[countClassesAndFields];
            MappersForReferences = new IMapper[countClassesAndFields];
            PropertiesByCode = new Property[countClassesAndFields];

            // Must run before the loops below, because they only walk mappers already registered
            // in _Mappers.
            Init();

            // mappersByCode with all fields
            foreach (KeyValuePair<Type, IMapper> kvp in _Mappers)
            {
                // GetClass supplies the class code; a registered type missing from the Model makes
                // the indexer result null and the next line throws.
                Class cls = GetClass(kvp.Key);
                IMapper mapper = kvp.Value;
                MappersByCode[cls.Code] = mapper;
                // A property occupies CodeCount consecutive codes starting at its Code; for
                // example Code 7 with CodeCount 3 fills slots 7, 8 and 9 with the owning class's
                // mapper and this property.
                foreach (Property p in cls.Properties)
                {
                    int c = p.Code;
                    for (int i = 0; i < p.CodeCount; i++)
                    {
                        MappersByCode[c] = mapper;
                        PropertiesByCode[c] = p;
                        c++;
                    }
                }
            }

            // mapping of class & props
            foreach (Class cls in this.Model.Classes)
            {
                foreach (Property p in cls.Properties)
                {
                    var type = p.DataType;
                    // A non-null result means the property refers to another model class.
                    var refCls = this.Model[type];
                    if (refCls != null)
                    {
                        // Copies the referenced class's mapper from MappersByCode, so this second
                        // pass must follow the first; a referenced class without a registered
                        // mapper leaves the slot null, and ReadFieldObject then returns null.
                        for (int i = 0; i< p.CodeCount; i++) MappersForReferences[p.Code + i] = MappersByCode[refCls.Code];
                    }
                }
            }
        }

        /// <summary>
        /// Replacing the model through the setter discards the existing mapper tables and rebuilds
        /// them via InitInternal.
        /// </summary>
        public void LoadModel(string xml)
        {
            this.Model = Model.FromXml(xml);
        }

        private Model _Model;
        public Model Model
        {
            get
            {
                return _Model;
            }
            // Every assignment, including the one in the constructor, recreates _Mappers and calls
            // Init again.
            set
            {
                _Model = value;
                // make all mappers
                InitInternal();
            }
        }

        /// <summary>
        /// Maps classes, properties and models between the file's model and the current one during
        /// loading; Open creates a default instance if none was given.
        /// </summary>
        private Migration _Migration;

        /// <summary>
        /// Guards BufferWriter, MemoryBuffer, _DataStream and CompressRunning, and serves as the
        /// monitor for the flush thread and for Close waiting on compression.
        /// </summary>
        public object Lock = new object();

        /// <summary>
        /// Open throws while this is set; Close clears it, so a closed workspace can be opened
        /// again.
        /// </summary>
        private bool IsOpen = false;

        /// <summary>
        /// Liste der Objekte dieser Klasse.
        /// </summary>
        public IEnumerable<ObjectType> List<ObjectType>() where ObjectType : class
        {
            // Throws KeyNotFoundException if no mapper was registered for ObjectType.
            Mapper<ObjectType> mapper = GetMapper<ObjectType>();
            return mapper.List();
        }

        /// <summary>
        /// Exposed read-only through ModelVersion; only subclasses can assign it.
        /// </summary>
        protected int _ModelVersion = 0;
        public int ModelVersion
        {
            get { return _ModelVersion; }
        }

        #region Loading

        // dump data instead of loading it

        private bool Dump = false;

        

        /// <summary>
        /// Set before the compression thread starts and cleared in CompressFiles' finally block;
        /// Close waits on Lock until it is false.
        /// </summary>
        private bool CompressRunning = false;
        private bool AutoCompress = true;
        /// <summary>
        /// The model parsed from the header of the file being loaded; BuildEnumMapping,
        /// BuildFieldMapping and the Migration compare it with Model.
        /// </summary>
        private Model ReadModel;

        /// <summary>
        /// Indexed by the file's field codes, with slot 0 holding "?", and built only when
        /// DebugOutput or Dump is set; LoadData reads them only while dumping.
        /// </summary>
        private List<string> _ClassNames, _FieldNames, _FieldTypeNames;
        /// <summary>
        /// Translates file codes to current codes; LoadData treats a positive entry as a current
        /// class or property code and any other entry as zero or a negated TypeCodes value.
        /// </summary>
        private int[] ReadFieldMapping;
        private TextWriter DumpWriter;

        /// <summary>
        /// Joins a short class name and an id in dump lines and object references, for example
        /// "Order#12".
        /// </summary>
        public const string IDSeparator = "#";

        /// <summary>
        /// EscapeChar introduces \t, \n, \r or a literal escape or control character; ControlChar
        /// plus ControlOffset encodes other characters below space, so '\x01' becomes "^A" since 1
        /// + 64 is 'A'.
        /// </summary>
        private const char EscapeChar = '\\';
        private const char ControlChar = '^';
        private const char ControlOffset = '@';

        /// <summary>
        /// The model and mapper tables are built before Open because loading replays records into
        /// the mappers.
        /// </summary>
        public Workspace(string dataDirectory, Migration migration = null, bool readOnly = false, TextWriter dump = null, bool autoOpen = true, bool autoCompress = true)
        {
            _DataDirectory = dataDirectory;
            _Migration = migration;
            if (dump != null)
            {
                DumpWriter = dump;
                Dump = true;
                // Dumping forces read-only, so no new data file is created and no state is written
                // back.
                readOnly = true;
            }
            BuildModelFromTypesAndInit();
            // Assigned before Open because LoadAllData reads it to decide whether to start
            // compression.
            AutoCompress = autoCompress;
            if (autoOpen) Open(readOnly);
        }

        /// <summary>
        /// Loads the newest file and then, unless readOnly, starts a fresh file containing the full
        /// state, so each writable open leaves the newest file self-contained.
        /// </summary>
        public void Open(bool readOnly = false)
        {
            if (IsOpen) throw new Exception("cannot open workspace twice");
            IsOpen = true;

            // Without a Migration, loading would fail in BuildFieldMapping and BuildEnumMapping,
            // which call through it.
            if (_Migration == null) _Migration = new Migration();

            LoadAllData();

            // In read-only mode no DataStream is assigned, so BufferWriter stays null and every
            // WriteField* call is dropped.
            if (!readOnly) CreateNewFileAndWriteAll();
        }

        /// <summary>
        /// Matches the extension case-insensitively on full paths returned by Directory.GetFiles.
        /// </summary>
        private static string[] GetDirectoryFilesWithExtension(string path,string extension)
        {
            string[] fileNames = Directory.GetFiles(path);
            string[] extFileNames = fileNames.Where(f => f.EndsWith(extension, StringComparison.OrdinalIgnoreCase)).ToArray();
            return extFileNames;
        }

        /// <summary>
        /// A null DataDirectory loads nothing; a missing directory is created and, being empty,
        /// also loads nothing.
        /// </summary>
        public void LoadAllData()
        {
            if (DataDirectory == null) return;

            if (!Directory.Exists(DataDirectory))
            {
                Directory.CreateDirectory(DataDirectory);
            }
            else
            {
                string[] adfFiles = GetDirectoryFilesWithExtension(DataDirectory, DataFileExtension);
                string[] zipFiles = GetDirectoryFilesWithExtension(DataDirectory, ZipExtension);
                List<string> _fileNames = adfFiles.Concat(zipFiles).ToList();
                if (_fileNames.Count > 0)
                {
                    // File names are yyyyMMdd-HHmmss timestamps, so the ordinal maximum is the
                    // newest; for the same timestamp ".zip" sorts above ".adf", so a zipped copy
                    // wins over its unzipped original.
                    string latestFile = _fileNames.Max();
                    LoadData(latestFile);
                    if (AutoCompress)
                    {
                        CompressRunning = true;
                        // Compresses every .adf present before loading, including the one just
                        // read; the file that Open creates afterwards is not in this array.
                        Tools.StartBackgroundThread("compressadf", () => CompressFiles(adfFiles));
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same newest-file rule as LoadAllData; returns default(DateTime) when the
        /// directory is missing or holds no .adf or .zip files.
        /// </summary>
        public static DateTime GetLastWriteTimeUtc(string dataDirectory)
        {
            if (!Directory.Exists(dataDirectory)) return default(DateTime);
            string[] adfFiles = GetDirectoryFilesWithExtension(dataDirectory, DataFileExtension);
            string[] zipFiles = GetDirectoryFilesWithExtension(dataDirectory, ZipExtension);
            List<string> _fileNames = adfFiles.Concat(zipFiles).ToList();
            if (_fileNames.Count == 0) return default(DateTime);
            string latestFile = _fileNames.Max();
            return File.GetLastWriteTimeUtc(latestFile);
        }

        /// <summary>
        /// Processes files oldest first by name; a failure on one file is traced and the rest still
        /// run.
        /// </summary>
        private void CompressFiles(IEnumerable<string> files)
        {
            try
            {
                foreach (var file in files.OrderBy(f=>f))
                {
                    try
                    {
                        DateTime startTime = DateTime.UtcNow;
                        string before = GetFileInfo(file);
                        Trace.WriteLine("compress " + before);
                        // Zips the file with level 9 and returns the path of the zip, whose size
                        // is then traced.
                        string zippedFile = Snapshot.ZipFile(file, 9);
                        TimeSpan duration = DateTime.UtcNow - startTime;
                        Trace.WriteLine($"compressed {before} => {GetFileInfo(zippedFile)} in {duration.TotalSeconds}s");
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("error compressing " + file + ": " + ex.Message);
                    }
                }
            }
            finally
            {
                // Clears the flag under Lock and pulses all waiters, so a Close blocked in
                // Monitor.Wait can finish.
                lock (Lock)
                {
                    CompressRunning = false;
                    Monitor.PulseAll(Lock);
                }
            }
        }

        /// <summary>
        /// Formats a path with its byte length, for example "x.adf [1024]".
        /// </summary>
        private static string GetFileInfo(string path)
        {
            long len = new FileInfo(path).Length;
            return path + " [" + len + "]";
        }

        /// <summary>
        /// If creating or filling the new file fails, the workspace is closed, the partial file is
        /// deleted and the original exception is rethrown.
        /// </summary>
        private void CreateNewFileAndWriteAll()
        {
            string path = null;
            try
            {
                path = CreateADF();
                WriteAll();
            }
            catch
            {
                // delete file if data write fails
                try
                {
                    Close();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error closing workspace: " + ex.ToString());
                }
                // path stays null when CreateADF itself threw, so nothing is deleted in that case.
                if (path != null && File.Exists(path)) File.Delete(path);
                throw;
            }
        }

        /// <summary>
        /// Builds ReadFieldMapping by walking ReadModel in code order: slot 0, then each class code
        /// followed by its properties' codes, each property taking CodeCount slots.
        /// </summary>
        private void BuildFieldMapping()
        {
            var mapping = new List<int>();

            // debugging
            if (DebugOutput || Dump)
            {
                _ClassNames = new List<string>();
                _FieldNames = new List<string>();
                _FieldTypeNames = new List<string>();
                _ClassNames.Add("?");
                _FieldNames.Add("?");
                _FieldTypeNames.Add("?");
            }

            // Placeholder for code 0, so that the list index equals the next expected code.
            mapping.Add(0);
            string lastClassName = null;
            foreach (Class cls in ReadModel.Classes)
            {
                // Codes in the file's model must be contiguous: a class at code 1 with properties
                // at 2 (CodeCount 1) and 3 (CodeCount 2) requires the next class to have code 5.
                if (mapping.Count != cls.Code) throw new Exception("class code mismatch " + cls.Code);
                var mappedClass = _Migration.MapClass(cls);
                if (mappedClass == null && !Dump) Trace.WriteLine("delete old class " + cls.Name);
                // A class the Migration drops maps to 0, and so does every class while dumping, so
                // its records are read generically instead of reaching a mapper.
                mapping.Add((mappedClass == null || Dump) ? 0 : mappedClass.Code);
                if (DebugOutput || Dump)
                {
                    // Uses the migrated class name when one exists, so dump output shows current
                    // names.
                    lastClassName = GetShortName((mappedClass ?? cls).Name);
                    Trace.WriteLine(_ClassNames.Count + " " + lastClassName);
                    _ClassNames.Add(lastClassName);
                    _FieldNames.Add(String.Empty);
                    _FieldTypeNames.Add(String.Empty);
                }
                foreach (Property p in cls.Properties)
                {
                    if (mapping.Count != p.Code) throw new Exception("prop code mismatch " + p.Code);
                    var mappedProp = _Migration.MapProperty(p, mappedClass);
                    if (mappedProp == null && !Dump) Trace.WriteLine("delete old prop " + cls.Name + "." + p.Name);
                    for (int i = 0; i < p.CodeCount; i++)
                    {
                        // Dropped properties and all properties in dump mode get the ignore code
                        // for slot i, which LoadData uses to read and discard the value; a mapped
                        // property maps slot i to slot i of the new property.
                        mapping.Add((mappedProp == null || Dump) ? p.GetIgnoreTypeCode(i) : mappedProp.Code + i);
                        if (DebugOutput || Dump)
                        {
                            Property prop = mappedProp ?? p;
                            Trace.WriteLine("\t" + _ClassNames.Count + " " + prop.Name + " [" + prop.DataType + "]");
                            _ClassNames.Add(lastClassName);
                            _FieldNames.Add(prop.Name);
                            _FieldTypeNames.Add(GetShortName(prop.DataType));
                        }
                    }
                }
            }
            ReadFieldMapping = mapping.ToArray();
        }

        /// <summary>
        /// Calls to this method compile only when the FORENSIC symbol is defined; otherwise the
        /// compiler removes them.
        /// </summary>
        [Conditional("FORENSIC")]
        private static void Forensic(string info)
        {
        }

        /// <summary>
        /// Type tags used to read values of fields that are skipped or dumped. List and
        /// IPersistentList also have variants +1 to +5 handled in ReadFieldByType; IPersistentList
        /// at 28 leaves 23 to 27 free for List + 1 to List + 5.
        /// </summary>
        public enum TypeCodes
        {
            None = 0,
            Object = 1,
            Boolean = 2,
            Char = 3,
            Byte = 4,
            SByte = 5,
            Int16 = 6,
            UInt16 = 7,
            Int32 = 8,
            UInt32 = 9,
            Int64 = 10,
            UInt64 = 11,
            Decimal = 12,
            Single = 13,
            Double = 14,
            DateTime = 15,
            TimeSpan = 16,
            Guid = 17,
            String = 18,
            ByteArray = 19,
            LocalizableString = 20,
            IPersistent = 21,
            List = 22,
            IPersistentList = 28,
        }

        /// <summary>
        /// When set, FlushWriteBuffer traces every write with its byte count.
        /// </summary>
        public bool DoLog = false;

        /// <summary>
        /// Replays one data file: a model XML header, then records until the stream ends. A
        /// zero-length file is skipped entirely, including the zombie cleanup at the end.
        /// </summary>
        public void LoadData(string file)
        {
            DateTime startTime = DateTime.UtcNow;
            string fullPath = Path.GetFullPath(file);
            long fileLength = new FileInfo(file).Length;
            if (fileLength <= 0) return;

            Trace.WriteLine($"load data {fullPath} #{fileLength}");

            using (Stream fileStream = OpenFileAsStream(file))
            {
                var reader = new BinaryReader(fileStream);

                // The header is a length-prefixed string, matching the model XML that the
                // DataStream setter writes first into each new file.
                string xml = reader.ReadString();
                ReadModel = Model.FromXml(xml);
                // With auto-update off, the file's model must serialize to exactly the current
                // model's XML unless dumping.
                if (!AutoUpdateModel)
                {
                    string readModelXml = ReadModel.ToXml();
                    string currentModelXml = Model.ToXml();
                    if (readModelXml != currentModelXml && !Dump) throw new Exception("models differ in file and code, autoupdate disabled");
                }
                if (DebugModel)
                {
                    DumpModel(file + ".oldmodel", ReadModel);
                    DumpModel(file + ".newmodel", Model);
                }

                // The Migration receives both models before the enum and field mappings are built,
                // since both call into it.
                _Migration.NewModel = Model;
                _Migration.OldModel = ReadModel;
                BuildEnumMapping();
                BuildFieldMapping();
                var mapping = ReadFieldMapping;

                // progress thread
                var lockObject = new object();
                // The progress thread wakes every 5 seconds or when pulsed; after running turns
                // false it traces one last line and exits.
                bool running = true;
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        lock (lockObject)
                        {
                            while (running)
                            {
                                Monitor.Wait(lockObject, 5000);
                                var durationSecs = (DateTime.UtcNow - startTime).TotalSeconds;
                                // Once loading has ended it reports fileLength, so the final line
                                // shows 100%.
                                long currentPos = running ? fileStream.Position : fileLength;
                                double percent = currentPos * 100.0 / fileLength;
                                // Extrapolates linearly: 30 s elapsed at 25% gives 30 / 25 × 75 =
                                // 90 s remaining.
                                var remainSecs = durationSecs / percent * (100 - percent);
                                // The integer division truncates to whole MiB before dividing by
                                // seconds, so 3,500,000 bytes counts as 3 MiB.
                                var mbs = currentPos / 1048576L / durationSecs;
                                Trace.WriteLine($"workspace {(running ? "loading" : "loaded" )} {currentPos}/{fileLength} {percent:0.0}% {mbs:0.0}MB/s {durationSecs:0.0}s/{remainSecs:0.0}s");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("error displaying load data progress: " + ex.Message);
                    }
                });

                bool withDump = Dump;
                var dumpSB = withDump ? new StringBuilder() : null;

                // dump state
                string lastClassName = null;
                int lastObjectIndex = 0;
                string className = null;
                string lastFieldName = null;
                string lastObjectRef = null;
                try
                {
                    while (true)
                    {
                        // Each record starts with a field or class code; a negative code marks a
                        // cleared or null value, and its absolute value indexes the mapping.
                        int fieldOrMapper = reader.ReadInt32();
                        int field = fieldOrMapper < 0 ? -fieldOrMapper : fieldOrMapper;
                        // A code beyond the mapping throws IndexOutOfRangeException, which is
                        // rewrapped below as a read error with the byte position.
                        int fieldCode = mapping[field];
                        if (fieldCode > 0) // mapper
                        {
                            var mapper = MappersByCode[fieldCode];
                            // The sign is carried over to the translated code, so the mapper still
                            // sees the null marker.
                            mapper.Read(fieldOrMapper < 0 ? -fieldCode : fieldCode, reader);
                        }
                        else // field
                        {
                            // Records not handled by a mapper continue with the object id.
                            int objectIndex = reader.ReadInt32();
                            if (withDump)
                            {
                                className = _ClassNames[field];
                                lastFieldName = _FieldNames[field];
                                // A new object header line starts on a class record or when the
                                // class or id changes; otherwise it is null, so consecutive fields
                                // of one object are listed under a single header.
                                if (fieldCode == 0 || className != lastClassName || objectIndex != lastObjectIndex)
                                {
                                    lastObjectRef = className + IDSeparator + objectIndex;
                                    lastClassName = className;
                                    lastObjectIndex = objectIndex;
                                }
                                else lastObjectRef = null;
                            }
                            if (fieldCode == 0)
                            {
                                // Class records carry a short; the dump shows '+' when it is
                                // positive and '-' otherwise.
                                short stop = reader.ReadInt16();
                                if (withDump)
                                {
                                    dumpSB.Append(stop > 0 ? "+" : "-");
                                    dumpSB.AppendLine(lastObjectRef);
                                }
                            }
                            else if (fieldOrMapper > 0)
                            {
                                // The mapping entry for an ignored field is the negated type code,
                                // so negating it again selects the reader that consumes the
                                // value's bytes.
                                TypeCodes typeCode = (TypeCodes)(-fieldCode);
                                object val = ReadFieldByType(typeCode, reader);
                                if (withDump)
                                {
                                    if (lastObjectRef != null) dumpSB.AppendLine(lastObjectRef);
                                    dumpSB.Append("\t");
                                    dumpSB.Append(lastFieldName);
                                    dumpSB.Append(":\t");
                                    // Object values are raw int ids, shown with the field's type
                                    // name, for example "Order#12".
                                    if (typeCode == TypeCodes.Object)
                                        dumpSB.AppendLine(_FieldTypeNames[field] + IDSeparator + val);
                                    else
                                        dumpSB.AppendLine(GetDumpString(val));
                                }
                            }
                            else if (withDump)
                            {
                                if (lastObjectRef != null) dumpSB.AppendLine(lastObjectRef);
                                dumpSB.Append("\t");
                                dumpSB.AppendLine(lastFieldName);
                            }
                            if (withDump)
                            {
                                // The dump is written out after each record, and the builder is
                                // reused.
                                DumpWriter.Write(dumpSB.ToString());
                                dumpSB.Length = 0;
                            }
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                    Trace.WriteLine("end of stream reached for " + fullPath + " at " + fileStream.Position + "/" + fileLength);
                }
                catch (Exception ex)
                {
                    // Any other failure is rethrown with the byte position and file path, so
                    // corrupt data can be located.
                    long pos = fileStream.Position;
                    throw new Exception("read error @" + pos + " in " + fullPath, ex);
                }
                finally
                {
                    // Stops the progress thread whether loading succeeded or failed.
                    lock (lockObject)
                    {
                        running = false;
                        Monitor.Pulse(lockObject);
                    }
                }
            }

            // Runs after the whole file has been replayed, on every registered mapper, including
            // after an end-of-stream exit.
            foreach (var mapper in this._Mappers.Values) mapper.CleanUpZombies();
        }

        private void DumpModel(string xmlPath, Model model)
        {
            File.WriteAllText(xmlPath, model.ToXml());
            Trace.WriteLine("dumped " + Path.GetFullPath(xmlPath));
        }

        /// <summary>
        /// Translates enum values stored under an old enumeration into current values: by exact
        /// value for ordinary enums, and bit by bit for flags enums.
        /// </summary>
        public class EnumMapping
        {
            private const int BitCount = 32;

            private Enumeration _Enumeration;
            public int[] BitmaskMapping;
            public Dictionary<int, int> ValueMapping;
            public bool HasChanges = false;

            public EnumMapping(Enumeration enumeration)
            {
                _Enumeration = enumeration;
                ValueMapping = new Dictionary<int, int>();
                // Slots 1 to 32 hold the new value for each single bit position of a flags enum;
                // slot 0 receives zero-valued members and the indexer never reads it.
                if(enumeration.Flags) BitmaskMapping = new int[BitCount + 1];
            }

            /// <summary>
            /// For flags it ORs the new value of every set bit, so old 5 (bits 1 and 3) yields
            /// BitmaskMapping[1] | BitmaskMapping[3], and bits without an entry contribute 0;
            /// otherwise an unknown old value throws KeyNotFoundException.
            /// </summary>
            public int this[int oldVal]
            {
                get
                {
                    int r;
                    if (BitmaskMapping != null)
                    {
                        r = 0;
                        int mask = 1;
                        for (int i = 1; i <= BitCount; i++)
                        {
                            int bit = oldVal & mask;
                            if (bit != 0) r |= BitmaskMapping[i];
                            mask <<= 1;
                        }
                    }
                    else
                    {
                        r = ValueMapping[oldVal];
                    }
                    return r;
                }
            }

            /// <summary>
            /// The same old value may be added twice only with the same new value; a conflicting
            /// one throws. HasChanges records whether any value actually moves.
            /// </summary>
            internal void Add(string name, int oldValue, int newValue)
            {
                if (oldValue != newValue) HasChanges = true;
                int existing; 
                if(ValueMapping.TryGetValue(oldValue, out existing))
                {
                    if (existing != newValue) throw new Exception(string.Format("cannot have differing new values for same value for enum {0}.{1} old:{2} existing:{3} new:{4}",_Enumeration.Name,name,oldValue,existing,newValue));
                }
                else ValueMapping.Add(oldValue, newValue);
                if (BitmaskMapping != null)
                {
                    int oldBitIndex = GetBitIndex(oldValue);
                    int newBitIndex = GetBitIndex(newValue);
                    // Composite flag values are not placed in the bit table; a warning appears
                    // only when one side is a single bit and the other is not, for example old 6
                    // and new 4.
                    if (oldBitIndex < 0 || newBitIndex < 0)
                    {
                        if (oldBitIndex != newBitIndex) Trace.WriteLine(String.Format("warning: enum {0}.{1} has inconsistent bitmasks: {2} {3}", _Enumeration.Name, name, oldValue, newValue));
                        return;
                    }
                    BitmaskMapping[oldBitIndex] = newValue;
                }
            }

            // 0 if 0
            // -1 if more than one bit
            // 1...32
            private int GetBitIndex(int oldValue)
            {
                // Finds the lowest set bit and returns its 1-based position only if it is the only
                // bit set: 8 gives 4, while 12 gives -1 because its lowest bit (4) is not the
                // whole value.
                int mask = 1;
                for (int i = 1; i <= BitCount; i++)
                {
                    int bit = oldValue & mask;
                    if (bit != 0)
                    {

                        if (bit == oldValue) return i;
                        return -1;
                    }
                    mask <<= 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Cache for GetShortTypeName, shared by all workspaces.
        /// </summary>
        static Dictionary<Type, string> TypeNames = new Dictionary<Type, string>();

        /// <summary>
        /// Parses text produced by GetDumpString: strings are unescaped, enum names are matched
        /// case-insensitively, Guids are parsed, and everything else goes through Convert with the
        /// invariant culture.
        /// </summary>
        public static object ParseDumpString(string valString, Type valType)
        {
            if (valString == null) return null;
            if (valType == typeof(string)) return Workspace.UnescapeString(valString);
            if (valType.IsEnum) return Enum.Parse(valType, valString, true);
            if (valType == typeof(Guid)) return new Guid(valString);

            return Convert.ChangeType(valString, valType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Produces culture-independent text: escaped strings, localizable content, "Type#ID"
        /// references, trimmed dates, and an empty string for null.
        /// </summary>
        public static string GetDumpString(object val)
        {
            if (val == null) return string.Empty;
            if (val is string) return Workspace.EscapeString((string)val);
            if (val is LocalizableString) return ((LocalizableString)val).GetContent();
            if (val is IPersistent) return GetObjectReference((IPersistent)val);
            if (val is DateTime) return GetDateTimeString((DateTime)val);
            return Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The sortable "s" format drops fractions of a second; a midnight value keeps only its
        /// date part, and default(DateTime) yields null.
        /// </summary>
        public static string GetDateTimeString(DateTime dateTime)
        {
            if (dateTime == default(DateTime)) return null;
            var dts = dateTime.ToString("s");
            if (dts.EndsWith("T00:00:00")) dts = dts.Substring(0, dts.Length - "T00:00:00".Length);
            return dts;
        }

        /// <summary>
        /// Builds "ShortTypeName#ID" from the runtime type, for example "Order#12".
        /// </summary>
        public static string GetObjectReference(IPersistent persistent)
        {
            if (persistent == null) return null;
            Type type = persistent.GetType();
            string typeName = GetShortTypeName(type);
            return typeName + IDSeparator + persistent.ID;
        }

        private static string GetShortTypeName(Type type)
        {
            string shortTypeName;
            if (!TypeNames.TryGetValue(type, out shortTypeName))
            {
                shortTypeName = GetShortName(type.Name);
                TypeNames.Add(type, shortTypeName);
            }
            return shortTypeName;
        }

        /// <summary>
        /// Keeps the text after the last dot, so "A.B.Order" becomes "Order"; a name without a dot
        /// is returned unchanged.
        /// </summary>
        private static string GetShortName(string name)
        {
            int pos = name.LastIndexOf('.');
            if (pos >= 0) name = name.Substring(pos + 1);
            return name;
        }

        /// <summary>
        /// Reverses EscapeString with a one-character state: c holds a pending escape or control
        /// marker. "\\t" becomes a tab, "\\^" becomes '^', "^A" becomes '\x01', and a marker at the
        /// very end is dropped.
        /// </summary>
        public static string UnescapeString(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            char c = '\0';
            foreach (char x in s)
            {
                switch (c)
                {
                    case EscapeChar:
                        switch (x)
                        {
                            case 't': sb.Append('\t'); break;
                            case 'n': sb.Append('\n'); break;
                            case 'r': sb.Append('\r'); break;
                            default: sb.Append(x); break;
                        }
                        c = '\0';
                        continue;
                    case ControlChar:
                        sb.Append((char)(x - ControlOffset));
                        c = '\0';
                        continue;
                }
                switch (x)
                {
                    case EscapeChar:
                    case ControlChar:
                        c = x;
                        break;
                    default:
                        sb.Append(x);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A leading space gets a backslash, which UnescapeString's default branch turns back into
        /// the plain space.
        /// </summary>
        public static string EscapeString(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            var sb = new StringBuilder(s.Length);
            if (s[0] == ' ') sb.Append('\\'); // leading spaces escaped because of ini support
            foreach (char c in s)
            {
                // Tab, newline and return get letter escapes; other characters below space become
                // ControlChar plus the character shifted by ControlOffset.
                if (c < ' ')
                {
                    switch (c)
                    {
                        case '\t': sb.Append("\\t"); break;
                        case '\n': sb.Append("\\n"); break;
                        case '\r': sb.Append("\\r"); break;
                        default: sb.Append(ControlChar); sb.Append((char)(c + ControlOffset)); break;
                    }
                }
                else
                {
                    // Literal escape and control characters are doubled with an escape, so
                    // unescaping cannot mistake them for markers.
                    if (c == EscapeChar || c == ControlChar) sb.Append(EscapeChar);
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Positions the zip stream on its first entry and returns it for reading; only that entry
        /// is read, and an archive with no entries yields null.
        /// </summary>
        private static Stream UnzipFromStream(Stream zipStream)
        {
            var zipFile = new ZipInputStream(zipStream);
            ZipEntry entry = zipFile.GetNextEntry();
            if (entry == null) return null;
            return zipFile;
        }

        /// <summary>
        /// Files whose extension equals ".zip" exactly are read through the zip stream; any other
        /// file is read as raw data.
        /// </summary>
        private static Stream OpenFileAsStream(string file)
        {
            var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (Path.GetExtension(file) != ZipExtension)
                return fileStream;
            return UnzipFromStream(fileStream);
        }

        /// <summary>
        /// Checks every enumeration of the file's model against the current one by name. A missing
        /// enumeration is traced and skipped; a vanished value maps to the first new value with a
        /// warning; and a value that kept its name but changed its number throws.
        /// </summary>
        private void BuildEnumMapping()
        {
            foreach (var oldEnum in ReadModel.Enumerations)
            {
                var enumMapping = new EnumMapping(oldEnum);
                var newEnum = this.Model.Enumerations.FirstOrDefault(e => e.Name == oldEnum.Name);
                if (newEnum == null)
                {
                    Trace.WriteLine("cannot find old enumeration " + oldEnum.Name);
                    continue;
                }
                foreach (var oldEV in oldEnum.Values)
                {
                    bool hadNoMatch = false;
                    var oldName = oldEV.Name;
                    var newEV = newEnum.Values.FirstOrDefault(v => v.Name == oldName);
                    if (newEV == null)
                    {
                        // First throws if the new enumeration has no values at all.
                        newEV = newEnum.Values.First();
                        Trace.WriteLine("warning: cannot find old enum value " + oldEnum.Name + "#" + oldEV.Name + " mapping to " + newEV.Name);
                        hadNoMatch = true;
                    }
                    enumMapping.Add(oldName, oldEV.Value, newEV.Value);
                    if (oldEV.Value != newEV.Value && !hadNoMatch)
                    {
                        string info = "enum values differ for " + oldEnum.Name + "#" + oldName + " old:" + oldEV.Value + " new:" + newEV.Value;
                        Trace.WriteLine(info);
                        throw new Exception(info);
                    }
                }
                if (enumMapping.HasChanges) Trace.WriteLine("new enum mapping");
            }
        }

        #endregion Loading

        /// <summary>
        /// Builds the Model from the concrete workspace type, and assigning it triggers
        /// InitInternal.
        /// </summary>
        private void BuildModelFromTypesAndInit()
        {
            var model = new Model();
            model.LoadForWorkspace(GetType());
            this.Model = model;
        }

        /// <summary>
        /// The finalizer takes Lock and may block until background compression finishes.
        /// </summary>
        ~Workspace()
        {
            Close();
        }

        /// <summary>
        /// Flushes pending changes, closes the writer and the file, marks the workspace closed,
        /// then blocks until compression ends. Clearing _DataStream also makes the flush thread
        /// exit on its next wake.
        /// </summary>
        public void Close()
        {
            lock (Lock)
            {
                Trace.WriteLine($"closing workspace {this}");
                string file = _CurrentDataFilePath;
                if (!IsOpen) return;
                FlushWriteBuffer();
                if (BufferWriter != null)
                {
                    BufferWriter.Close();
                    BufferWriter = null;
                }
                if (_DataStream != null)
                {
                    _DataStream.Close();
                    _DataStream = null;
                    Trace.WriteLine($"close workspace {this}");
                    _CurrentDataFilePath = null;
                }
                IsOpen = false;
                // Monitor.Wait releases Lock while waiting, which lets CompressFiles' finally
                // block take it and pulse.
                while (CompressRunning)
                {
                    Trace.WriteLine($"deferring close of workspace {this} while background compress is still running");
                    Monitor.Wait(Lock);
                }
                Trace.WriteLine($"close workspace successful {this}");
            }
        }

        public override string ToString() => _DataDirectory + " [" + _CurrentDataFilePath + "]";

        public const string DataFileExtension = ".adf";
        public const string ZipExtension = ".zip";
        public const string DataFileExtensionMask = "*.adf";

        /// <summary>
        /// Names the file after the current local time inside the data directory; it throws when no
        /// directory was given.
        /// </summary>
        private string CreateADF()
        {
            if (_DataDirectory == null) throw new Exception("missing data directory for creation of data file");
            var dir = _DataDirectory;
            var ext = DataFileExtension;
            var filePath = GetUniqueDateTimeFilePath(dir, ext);
            return CreateADF(filePath);
        }

        /// <summary>
        /// A fixed-width year-first format, so file names sort in time order, which LoadAllData's
        /// newest-file choice depends on.
        /// </summary>
        public static string GetFileNameFromDate(DateTime date)
        {
            return date.ToString("yyyyMMdd-HHmmss");
        }

        /// <summary>
        /// Names have one-second resolution, so when the name is taken it waits a second and
        /// retries until a free name comes up.
        /// </summary>
        public static string GetUniqueDateTimeFilePath(string dir, string extension)
        {
            string fullPath = null;
            while (true)
            {
                var fileName = GetFileNameFromDate(DateTime.Now) + extension;
                fullPath = Path.Combine(dir, fileName);
                if (!File.Exists(fullPath))
                {
                    break;
                }
                Thread.Sleep(1000);
            }

            return fullPath;
        }

        // io

        private Stream _DataStream = null;

        /// <summary>
        /// One instance runs per data stream and holds Lock except inside Monitor.Wait. It flushes
        /// when the buffer exceeds FlushWriterAmount or on every third wake, and exits once
        /// _DataStream no longer refers to its stream. With the default amount of 0, any buffered
        /// bytes are written at the next wake.
        /// </summary>
        private void WriterFlushThread(Stream currentStream)
        {
            var colWait = 0;
            lock (Lock)
            {
                while (true)
                {
                    if (_DataStream != currentStream)
                    {
                        Trace.WriteLine($"finish writerflushthread {this}");
                        return;
                    }
                    if (colWait >= 3 || MemoryBuffer.Length > FlushWriterAmount)
                    {
                        FlushWriteBuffer();
                        colWait = 0;
                    }
                    Monitor.Wait(Lock, FlushWriterDelay);
                    colWait++;
                }
            }
        }

        /// <summary>
        /// FlushWriterDelay is the wait in milliseconds between wakes of the flush thread;
        /// FlushWriterAmount is the buffer size in bytes above which a wake flushes.
        /// </summary>
        public int FlushWriterDelay = 5 * 1000;
        public int FlushWriterAmount = 0;


        private string _CurrentDataFilePath = null;
        private string _DataDirectory;
        public string DataDirectory { get { return _DataDirectory; } }

        /// <summary>
        /// Writes the buffered bytes to the current file, flushes the file and empties the buffer;
        /// it does nothing when there is no buffer or it is empty.
        /// </summary>
        private void FlushWriteBuffer()
        {
            lock (Lock)
            {
                if (MemoryBuffer == null) return;
                var len = MemoryBuffer.Length;
                if (len <= 0) return;
                if (_DataStream == null) CreateADF();
                if (DoLog) Trace.WriteLine("write " + _CurrentDataFilePath + " " + len + " bytes");
                // GetBuffer returns the underlying array without copying; it can be longer than
                // Length, so only len bytes are written.
                byte[] data = MemoryBuffer.GetBuffer();
                _DataStream.Write(data, 0, (int)len);
                _DataStream.Flush();
                MemoryBuffer.Position = 0;
                MemoryBuffer.SetLength(0);
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file at the path, and FileShare.Read lets other
        /// readers open the file while it is being written.
        /// </summary>
        private string CreateADF(string filePath)
        {
            filePath = Path.GetFullPath(filePath);
            Trace.WriteLine("create workspace file " + filePath);
            DataStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            _CurrentDataFilePath = filePath;
            return filePath;
        }

        /// <summary>
        /// Setting a stream flushes pending bytes to the old stream first, starts a fresh buffer
        /// whose first entry is the current model XML so every file describes itself, and starts a
        /// flush thread bound to the new stream; the previous thread exits when it sees the
        /// mismatch.
        /// </summary>
        internal Stream DataStream
        {
            get
            {
                return _DataStream;
            }
            set
            {
                lock (Lock)
                {
                    FlushWriteBuffer();
                    _DataStream = value;
                    MemoryBuffer = new MemoryStream();
                    BufferWriter = new BinaryWriter(MemoryBuffer);
                    string xml = this.Model.ToXml();
                    BufferWriter.Write(xml);
                    Tools.StartBackgroundThread("WorkspaceWriter", () => { WriterFlushThread(value); });
                }
            }
        }

        /// <summary>
        /// A negative field means a null reference and reads nothing further; an id of 0 also gives
        /// null, as does a property with no reference mapper.
        /// </summary>
        public object ReadFieldObject(int field, BinaryReader reader)
        {
            if (field < 0) return null;
            int refId = reader.ReadInt32();
            if (refId == 0) return null;
            var mapper = MappersForReferences[field];
            if (mapper == null) return null;
            IPersistent obj = mapper.GetOrInstantiate(refId);
            return obj;
        }

        /// <summary>
        /// The class code is translated through ReadFieldMapping, so this works only while a file
        /// is being loaded, after BuildFieldMapping.
        /// </summary>
        public object ReadObjectReference(BinaryReader reader)
        {
            int classCode = reader.ReadInt32();
            if (classCode <= 0) return null; // normally not allowed, used for temporary deletion
            int readClassCode = ReadFieldMapping[classCode];
            int refId = reader.ReadInt32();
            if (refId == 0) return null;
            var mapper = MappersByCode[readClassCode];
            if (mapper == null) return null; // class does not exist anymore
            IPersistent obj = mapper.GetOrInstantiate(refId);
            return obj;
        }

        /// <summary>
        /// Reads a count followed by that many references; references that resolve to null stay in
        /// the list as null items, so the count is preserved.
        /// </summary>
        public PersistentList<T> ReadObjectList<T>(IPersistent owner, int propertyId, BinaryReader reader)
        {
            int count = reader.ReadInt32();
            var list = new PersistentList<T>(owner, propertyId, true, count);
            var l = list._List;
            for (int i = 0; i < count; i++) l.Add((T)ReadObjectReference(reader));
            return list;
        }

        /// <summary>
        /// Progress counter for WriteAll: the totals of finished mappers plus the total of the
        /// mapper currently being written.
        /// </summary>
        public int WriteCurrentCount
        {
            get
            {
                return WriteCompleteCount + (CurrentWriteMapper != null ? CurrentWriteMapper.TotalCount : 0);
            }
        }

        public int WriteTotalCount = 0;
        private int WriteCompleteCount = 0;
        private IMapper CurrentWriteMapper = null;

        public Action<IPersistent, Property> OnChange;
        public Func<IPersistent, bool> OnDelete;
        public Action<IPersistent> OnCreate;

        /// <summary>
        /// Writes the complete state of every registered mapper into the buffer, with
        /// WriteTotalCount as the denominator for progress, then flushes once at the end.
        /// </summary>
        private void WriteAll()
        {
            WriteTotalCount = _Mappers.Sum(kvp => kvp.Value.TotalCount);
            if (DebugOutput) Trace.WriteLine("Write total " + WriteTotalCount);
            foreach (var mapper in _Mappers.Values)
            {
                CurrentWriteMapper = mapper;
                mapper.WriteAll();
                WriteCompleteCount += mapper.TotalCount;
            }
            CurrentWriteMapper = null;
            FlushWriteBuffer();
        }

        public IEnumerable<IMapper> EnumerateMappers()
        {
            return _Mappers.Values;
        }

        public static List<TChild> Link<TChild, TParent>(Expression<Func<TChild, TParent>> x = null)
        {
            return null;
        }

        public static void PropertyPreWriteHook()
        {
        }

        public static void PropertyPostWriteHook()
        {
        }

        /// <summary>
        /// Looks up the mapper by the object's exact runtime type, so a subclass without its own
        /// registration throws.
        /// </summary>
        public void DumpObject(IPersistent obj, TextWriter sw, bool allFields = false)
        {
            var mapper = GetMapper(obj.GetType());
            mapper.Dump(obj, sw, allFields);
        }

        public ObjectType Get<ObjectType>(int id) where ObjectType : class
        {
            Mapper<ObjectType> mapper = GetMapper<ObjectType>();
            return mapper[id];
        }

        /// <summary>
        /// for referencing support files
        /// </summary>
        public ObjectType Construct<ObjectType>(int id) where ObjectType : class
        {
            // Callers pass a positive id; the mapper receives it negated, keeping these objects
            // apart from positive ids.
            if (id <= 0) throw new ArgumentException("id must be a positive integer");
            Mapper<ObjectType> mapper = GetMapper<ObjectType>();
            return mapper.GetOrInstantiate(-id);
        }

        public Snapshot CreateSnapshot()
        {
            // Flushing first makes the recorded position cover every change buffered so far; a
            // workspace without a current data file has no stream to read it from.
            lock (Lock)
            {
                FlushWriteBuffer();
                long pos = _DataStream.Position;
                return new Snapshot(_CurrentDataFilePath, pos);
            }
        }

        /// <summary>
        /// A null list is written as the negated field with only the object id; otherwise the count
        /// follows, then each element's ID, which is the List layout ReadFieldByType consumes.
        /// </summary>
        public static void WriteFieldList<WorkspaceType, ObjectType>(WorkspaceType workspace, int idobject, int field, PersistentList<ObjectType> list)
            where WorkspaceType : Workspace
            where ObjectType : PersistableObject<WorkspaceType, ObjectType>
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(list == null ? -field : field);
                        w.Write(idobject);
                        if (list != null)
                        {
                            var l = list._List;
                            var count = l.Count;
                            w.Write(count);
                            for (int i = 0; i < count; i++) w.Write(l[i].ID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like WriteFieldList, but each element writes its own full object reference, which suits
        /// lists whose elements may belong to different classes.
        /// </summary>
        public static void WriteFieldObjectList<WorkspaceType, ObjectType>(WorkspaceType workspace, int idobject, int field, PersistentList<ObjectType> list)
            where WorkspaceType : Workspace
            where ObjectType : IPersistent
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(list == null ? -field : field);
                        w.Write(idobject);
                        if (list != null)
                        {
                            var l = list._List;
                            var count = l.Count;
                            w.Write(count);
                            for (int i = 0; i < count; i++) l[i].WriteObjectReference(w);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one value in the layout written by the matching WriteField* method and returns it,
        /// so that ignored or dumped fields can be skipped. Every case must consume exactly the
        /// bytes written, or all following records are misread.
        /// </summary>
        public object ReadFieldByType(TypeCodes type, BinaryReader reader)
        {
            switch (type)
            {
                // Object fields store a bare int id, as written by WriteFieldObject.
                case TypeCodes.Object: return reader.ReadInt32();
                case TypeCodes.Boolean: return reader.ReadBoolean();
                case TypeCodes.Char: return reader.ReadChar();
                case TypeCodes.Byte: return reader.ReadByte();
                case TypeCodes.SByte: return reader.ReadSByte();
                case TypeCodes.Int16: return reader.ReadInt16();
                case TypeCodes.UInt16: return reader.ReadUInt16();
                case TypeCodes.Int32: return reader.ReadInt32();
                case TypeCodes.UInt32: return reader.ReadUInt32();
                case TypeCodes.Int64: return reader.ReadInt64();
                case TypeCodes.UInt64: return reader.ReadUInt64();
                case TypeCodes.Decimal: return reader.ReadDecimal();
                case TypeCodes.Single: return reader.ReadSingle();
                case TypeCodes.Double: return reader.ReadDouble();
                // Only ticks are stored, so the DateTimeKind is not restored.
                case TypeCodes.DateTime: return new DateTime(reader.ReadInt64());
                case TypeCodes.TimeSpan: return new TimeSpan(reader.ReadInt64());
                // Exactly 16 bytes with no length prefix, matching Guid.ToByteArray in
                // WriteFieldGuid.
                case TypeCodes.Guid: return new Guid(reader.ReadBytes(16));
                case TypeCodes.String: return reader.ReadString();
                case TypeCodes.ByteArray: return reader.ReadByteArray();
                case TypeCodes.LocalizableString: return reader.ReadLocalizableString();
                case TypeCodes.IPersistent: return ReadObjectReference(reader);
                // A count followed by that many int ids, as WriteFieldList writes them.
                case TypeCodes.List:
                    {
                        var count = reader.ReadInt32();
                        var list = new List<int>(count);
                        while (count-- > 0) list.Add(reader.ReadInt32());
                        return list;
                    }
                // These variants consume fixed numbers of ints: +1 none, +2 two (the second
                // returned), +3 one, +4 two (the second returned), +5 one (null returned).
                case TypeCodes.List + 1: return null;
                case TypeCodes.List + 2:
                    reader.ReadInt32();
                    return reader.ReadInt32();
                case TypeCodes.List + 3: return reader.ReadInt32();
                case TypeCodes.List + 4:
                    reader.ReadInt32();
                    return reader.ReadInt32();
                case TypeCodes.List + 5:
                    reader.ReadInt32();
                    return null;
                // Each element is a pair of ints, matching the class code and id that
                // ReadObjectReference consumes; only the id is kept.
                case TypeCodes.IPersistentList:
                    {
                        var count = reader.ReadInt32();
                        var list = new List<int>(count);
                        while (count-- > 0)
                        {
                            reader.ReadInt32();
                            list.Add(reader.ReadInt32());
                        }
                        return list;
                    }
                // These variants consume fixed numbers of ints: +1 none, +2 three, +3 two, +4
                // three (the last returned in both three-int cases), +5 one with null returned.
                case TypeCodes.IPersistentList + 1: return null;
                case TypeCodes.IPersistentList + 2:
                    reader.ReadInt32();
                    reader.ReadInt32();
                    return reader.ReadInt32();
                case TypeCodes.IPersistentList + 3:
                    reader.ReadInt32();
                    return reader.ReadInt32();
                case TypeCodes.IPersistentList + 4:
                    reader.ReadInt32();
                    reader.ReadInt32();
                    return reader.ReadInt32();
                case TypeCodes.IPersistentList + 5:
                    reader.ReadInt32();
                    return null;
                default: return null;
            }
        }

        /// <summary>
        /// Matches exact types only, so enums, nullable types and classes that implement
        /// IPersistent (other than the interface type itself) fall through to Object unless the
        /// model treats them as lists.
        /// </summary>
        public static TypeCodes GetTypeCode(Type type)
        {
            if (type == typeof(bool)) return TypeCodes.Boolean;
            if (type == typeof(char)) return TypeCodes.Char;
            if (type == typeof(byte)) return TypeCodes.Byte;
            if (type == typeof(sbyte)) return TypeCodes.SByte;
            if (type == typeof(short)) return TypeCodes.Int16;
            if (type == typeof(ushort)) return TypeCodes.UInt16;
            if (type == typeof(int)) return TypeCodes.Int32;
            if (type == typeof(uint)) return TypeCodes.UInt32;
            if (type == typeof(long)) return TypeCodes.Int64;
            if (type == typeof(ulong)) return TypeCodes.UInt64;
            if (type == typeof(decimal)) return TypeCodes.Decimal;
            if (type == typeof(float)) return TypeCodes.Single;
            if (type == typeof(double)) return TypeCodes.Double;
            if (type == typeof(DateTime)) return TypeCodes.DateTime;
            if (type == typeof(TimeSpan)) return TypeCodes.TimeSpan;
            if (type == typeof(Guid)) return TypeCodes.Guid;
            if (type == typeof(string)) return TypeCodes.String;
            if (type == typeof(byte[])) return TypeCodes.ByteArray;
            if (type == typeof(LocalizableString)) return TypeCodes.LocalizableString;
            if (type == typeof(IPersistent)) return TypeCodes.IPersistent;
            // Lists whose element type can vary use IPersistentList, matching the pair-per-element
            // layout; all other lists use List.
            if (Model.IsListType(type)) return Model.IsVariantTypeList(type) ? TypeCodes.IPersistentList : TypeCodes.List;
            return TypeCodes.Object;
        }

        /// <summary>
        /// Stream to write changes that have not yet been written
        /// to disk
        /// </summary>
        internal BinaryWriter BufferWriter = null;
        /// <summary>
        /// Backing store for BufferWriter; it is replaced for each new data stream and drained by
        /// FlushWriteBuffer.
        /// </summary>
        private MemoryStream MemoryBuffer = null;

        /// <summary>
        /// An id of 0 is written as the negated field with no value, which ReadFieldObject turns
        /// back into null.
        /// </summary>
        public static void WriteFieldObject(Workspace workspace, int idobject, int field, int val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        if (val == 0)
                        {
                            w.Write(-field);
                            w.Write(idobject);
                        }
                        else
                        {
                            w.Write(field);
                            w.Write(idobject);
                            w.Write(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The typed writers below share one record layout, field code, object id, then the value
        /// in BinaryWriter encoding; they drop the change when there is no workspace or no buffer
        /// writer.
        /// </summary>
        public static void WriteFieldBoolean(Workspace workspace, int idobject, int field, bool val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        /// <summary>
        /// BinaryWriter encodes the char with its text encoding, which ReadChar decodes on load.
        /// </summary>
        public static void WriteFieldChar(Workspace workspace, int idobject, int field, char val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldByte(Workspace workspace, int idobject, int field, byte val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldSByte(Workspace workspace, int idobject, int field, sbyte val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldInt16(Workspace workspace, int idobject, int field, short val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldUInt16(Workspace workspace, int idobject, int field, ushort val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldInt32(Workspace workspace, int idobject, int field, int val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldUInt32(Workspace workspace, int idobject, int field, uint val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldInt64(Workspace workspace, int idobject, int field, long val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldUInt64(Workspace workspace, int idobject, int field, ulong val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        /// <summary>
        /// A decimal takes 16 bytes, matching ReadDecimal.
        /// </summary>
        public static void WriteFieldDecimal(Workspace workspace, int idobject, int field, decimal val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldSingle(Workspace workspace, int idobject, int field, float val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        public static void WriteFieldDouble(Workspace workspace, int idobject, int field, double val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val);
                    }
                }
            }
        }

        /// <summary>
        /// Stores Ticks only, so a UTC or local Kind is lost on reload.
        /// </summary>
        public static void WriteFieldDateTime(Workspace workspace, int idobject, int field, DateTime val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val.Ticks);
                    }
                }
            }
        }

        public static void WriteFieldTimeSpan(Workspace workspace, int idobject, int field, TimeSpan val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val.Ticks);
                    }
                }
            }
        }

        /// <summary>
        /// Writes 16 raw bytes, which ReadFieldByType reads back with ReadBytes(16).
        /// </summary>
        public static void WriteFieldGuid(Workspace workspace, int idobject, int field, Guid val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        w.Write(field);
                        w.Write(idobject);
                        w.Write(val.ToByteArray());
                    }
                }
            }
        }

        /// <summary>
        /// A null string becomes the negated field with no value; otherwise it is written
        /// length-prefixed, matching ReadString.
        /// </summary>
        public static void WriteFieldString(Workspace workspace, int idobject, int field, string val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        if (val == null)
                        {
                            w.Write(-field);
                            w.Write(idobject);
                        }
                        else
                        {
                            w.Write(field);
                            w.Write(idobject);
                            w.Write(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null array is marked with the negated field, so on load it can be told apart from an
        /// empty array.
        /// </summary>
        public static void WriteFieldByteArray(Workspace workspace, int idobject, int field, byte[] val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        if (val == null)
                        {
                            w.Write(-field);
                            w.Write(idobject);
                        }
                        else
                        {
                            w.Write(field);
                            w.Write(idobject);
                            w.WriteByteArray(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null is recorded as the negated field; otherwise the value is written with
        /// WriteLocalizableString, which ReadLocalizableString reads back.
        /// </summary>
        public static void WriteFieldLocalizableString(Workspace workspace, int idobject, int field, LocalizableString val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        if (val == null)
                        {
                            w.Write(-field);
                            w.Write(idobject);
                        }
                        else
                        {
                            w.Write(field);
                            w.Write(idobject);
                            w.WriteLocalizableString(val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null is recorded as the negated field; otherwise the object writes its own reference,
        /// which ReadObjectReference consumes on load.
        /// </summary>
        public static void WriteFieldIPersistent(Workspace workspace, int idobject, int field, IPersistent val)
        {
            if (workspace != null)
            {
                lock (workspace.Lock)
                {
                    var w = workspace.BufferWriter;
                    if (w != null)
                    {
                        if (val == null)
                        {
                            w.Write(-field);
                            w.Write(idobject);
                        }
                        else
                        {
                            w.Write(field);
                            w.Write(idobject);
                            val.WriteObjectReference(w);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static and shared by every workspace: it turns on the name tables in BuildFieldMapping
        /// and the total count trace in WriteAll.
        /// </summary>
        public static bool DebugOutput = false;
        /// <summary>
        /// When set, loading writes the file's model and the current model as XML next to the data
        /// file for comparison.
        /// </summary>
        public static bool DebugModel = false;
        /// <summary>
        /// When false, loading throws unless the file's model XML equals the current model XML
        /// exactly, except while dumping.
        /// </summary>
        public static bool AutoUpdateModel = true;
    }
}
