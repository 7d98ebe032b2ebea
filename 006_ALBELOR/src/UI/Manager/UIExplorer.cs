/*
 * Backs a file browser view over one directory. It lists the drives, the subdirectories (headed by
 * a ".." entry) and the files of InitialDirectory, optionally narrowed by a file dialog style
 * filter string. Each entry is wrapped in a PathImage that carries its shell icons and size text.
 * Every list is built lazily on first read and then cached. Setting InitialDirectory through the
 * property, the constructor or SetPath clears all these caches, and choosing another filter name
 * clears the file lists. Icons come from the Windows shell through SHGetFileInfo and are kept in a
 * static dictionary per icon size and file extension, shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;


namespace ALBELOR.UI.Manager
{
    public class UIExplorer
    {
        /// <summary>
        /// Flags for SHGetFileInfo: SHGFI_ICON asks for an icon handle in hIcon, and adding
        /// SHGFI_SMALLICON selects the small size; the large size is the default, so its flag is
        /// zero.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100;     // get icon
        private const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
        private const uint SHGFI_SMALLICON = 0x000000001;    // get small icon


        [DllImport("shell32.dll")]
        private static extern IntPtr SHGetFileInfo(string pszPath,
                            uint dwFileAttributes,
                            ref SHFILEINFO psfi,
                            uint cbSizeFileInfo,
                            uint uFlags);


        /// <summary>
        /// Mirrors the Win32 SHFILEINFO structure that SHGetFileInfo fills; the fixed string
        /// lengths set its marshalled size, which is passed to the call.
        /// </summary>
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };


        #region public

        private string _InitialDirectory = null;
        public string InitialDirectory
        {
            // An unset directory reads as an empty string here, while InitialDirectoryInfo checks
            // the field itself and returns null for it.
            get
            {
                if (_InitialDirectory != null)
                    return _InitialDirectory;
                else
                    return "";
            }
            set
            {
                _InitialDirectory = value;

                // Every cached list is dropped and rebuilt on the next read, including the drive
                // list.
                _DriveList = null;
                _DirectoryList = null;
                _ImageDirectoryList = null;
                _FileList = null;
                _ImageFileList = null;
            }


        }


        /// <summary>
        /// Builds a new DirectoryInfo on each read, or returns null when no path is set or the path
        /// is not an existing directory; the list properties treat null as an empty listing.
        /// </summary>
        public System.IO.DirectoryInfo InitialDirectoryInfo
        {
            get
            {
                if (_InitialDirectory == null)
                    return null;
                else if (!Directory.Exists(this.InitialDirectory))
                    return null;
                else
                {
                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(this.InitialDirectory);
                    return dirInfo;
                }

            }
        }





        private System.Collections.ArrayList _DirectoryList = null;
        public System.Collections.ArrayList DirectoryList
        {
            get
            {
                // A null cache means not yet built; an empty ArrayList is a valid cached result
                // and is not rebuilt.
                if (_DirectoryList == null)
                {
                    if (this.InitialDirectoryInfo == null)
                    {
                        // Without a valid directory the list is empty and has no ".." entry.
                        _DirectoryList = new System.Collections.ArrayList();
                    }
                    else
                    {
                        try
                        {
                            _DirectoryList = new System.Collections.ArrayList(this.InitialDirectoryInfo.GetDirectories());
                            // The ".." string sits at index 0 ahead of the DirectoryInfo entries,
                            // so readers get a mixed list of one string followed by directories.
                            _DirectoryList.Insert(0, "..");
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine("UIExplorer.DirectoryList.get\n" + ex.ToString());
                            // When listing fails, for example because access is denied, the list
                            // keeps ".." as its only entry.
                            _DirectoryList = new System.Collections.ArrayList();
                            _DirectoryList.Insert(0, "..");
                        }
                    }// end else if.
                }
                return _DirectoryList;
            }

        }


        private System.Collections.ArrayList _ImageDirectoryList = null;
        public System.Collections.ArrayList ImageDirectoryList
        {
            get
            {
                if (_ImageDirectoryList == null)
                {
                    _ImageDirectoryList = new System.Collections.ArrayList();

                    // Reads DirectoryList and builds it if needed. The ".." string becomes a
                    // PathImage with the blank default icons, and entries of any other type are
                    // skipped.
                    foreach (object dir in this.DirectoryList)
                    {
                        if (dir is System.IO.DirectoryInfo)
                        {
                            PathImage pathMap = new PathImage(dir as System.IO.DirectoryInfo);
                            _ImageDirectoryList.Add(pathMap);
                        }
                        else if (dir is string)
                        {
                            PathImage pathMap = new PathImage(dir as string);
                            _ImageDirectoryList.Add(pathMap);
                        }
                    }
                }

                return _ImageDirectoryList;
            }
        }



        private string _Filter = null;
        public string Filter
        {
            get
            {
                if (_Filter != null)
                    return _Filter;
                else
                    return "";
            }
            set
            {
                // A filter alternates display names and patterns separated by '|', as in the
                // example after this property. A value that does not split into an even number of
                // parts yields no names and is stored as null, which reads back as an empty
                // string.
                if (value != _Filter)
                {
                    if (GetFilterList(value, GetMode.Name).Count == 0)
                        value = null;

                    _Filter = value;
                }
            }
        } //[Beschreibung|*.pdf|Bild|*.TIF;*.JPG|alle Dateien|*.*]

        public string _CurrentFilterName = null;
        public string CurrentFilterName
        {
            get
            {
                return _CurrentFilterName;
            }
            // Only names present in the current filter are accepted; any other value is ignored
            // and the previous selection stays.
            set
            {
                if (this.FilterNameList.Contains(value))
                {
                    _CurrentFilterName = value;
                    _FileList = null;
                    _ImageFileList = null;
                }
            }
        }

        /// <summary>
        /// Returns -1 when no name is selected or the selected name is not in the current filter.
        /// </summary>
        public int CurrentFilterIndex
        {
            get
            {
                return this.FilterNameList.IndexOf(this.CurrentFilterName);
            }
        }

        /// <summary>
        /// Pairs the selected name with its pattern by position. With the example filter, selecting
        /// "Bild" gives index 1 and the pattern "*.TIF;*.JPG".
        /// </summary>
        public string CurrentFilterExtension
        {
            get
            {
                if (this.FilterExtensionList == null)
                    return null;
                if (this.CurrentFilterIndex == -1)
                    return null;
                return this.FilterExtensionList[this.CurrentFilterIndex] as string;
            }
        }

        public System.Collections.ArrayList CurrentFilterExtensionList
        {
            get
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                if (this.CurrentFilterExtension == null)
                    return list;

                // Several patterns for one name are separated by ';', so "*.TIF;*.JPG" yields
                // "*.TIF" and "*.JPG".
                string[] splitted = this.CurrentFilterExtension.Split(new char[] { ';' });

                foreach (string item in splitted)
                    list.Add(item);
                return list;
            }
        }

        public System.Collections.ArrayList FilterList
        {
            get
            {
                return GetFilterList(this.Filter, GetMode.Filter);
            }
        }

        public System.Collections.ArrayList FilterNameList
        {
            get
            {
                return GetFilterList(this.Filter, GetMode.Name);
            }
        }

        public System.Collections.ArrayList FilterExtensionList
        {
            get
            {
                return GetFilterList(this.Filter, GetMode.Extension);
            }
        }



        private System.Collections.ArrayList _FileList = null;
        public System.Collections.ArrayList FileList
        {
            get
            {
                if (_FileList == null)
                {
                    if (this.InitialDirectoryInfo == null)
                    {
                        _FileList = new System.Collections.ArrayList();
                    }
                    else if (String.IsNullOrEmpty(this.CurrentFilterName))
                    {
                        try
                        {
                            _FileList = new System.Collections.ArrayList(this.InitialDirectoryInfo.GetFiles());
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine("UIExplorer.FileList.get\n" + ex.ToString());
                            _FileList = new System.Collections.ArrayList();
                        }
                    }
                    else
                    {
                        try
                        {
                            _FileList = new System.Collections.ArrayList();

                            // Each pattern is queried separately, and the results are appended in
                            // pattern order.
                            foreach (string itemExtension in this.CurrentFilterExtensionList)
                            {
                                System.Collections.ArrayList templist = new System.Collections.ArrayList(this.InitialDirectoryInfo.GetFiles(itemExtension));
                                _FileList.AddRange(templist);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure discards results already gathered from earlier patterns
                            // and leaves the list empty.
                            System.Diagnostics.Debug.WriteLine("UIExplorer.FileList.get\n" + ex.ToString());
                            _FileList = new System.Collections.ArrayList();
                        }
                    }// end else if.   
                }

                return _FileList;
            }
        }


        private System.Collections.ArrayList _ImageFileList = null;
        public System.Collections.ArrayList ImageFileList
        {
            get
            {
                if (_ImageFileList == null)
                {
                    _ImageFileList = new System.Collections.ArrayList();

                    // Wraps entries the same way as ImageDirectoryList; FileList holds FileInfo
                    // objects, and each existing one gets its icons.
                    foreach (object dir in this.FileList)
                    {
                        if (dir is System.IO.FileInfo)
                        {
                            PathImage pathMap = new PathImage(dir as System.IO.FileInfo);
                            _ImageFileList.Add(pathMap);
                        }
                        else if (dir is string)
                        {
                            PathImage pathMap = new PathImage(dir as string);
                            _ImageFileList.Add(pathMap);
                        }
                    }
                }

                return _ImageFileList;
            }
        }


        private System.Collections.ArrayList _DriveList = null;
        public System.Collections.ArrayList DriveList
        {
            get
            {
                // Filled once from the logical drive names and cleared only when InitialDirectory
                // is set.
                if (_DriveList == null)
                    _DriveList = new System.Collections.ArrayList(System.Environment.GetLogicalDrives());

                return _DriveList;
            }
        }

        #endregion


        #region private

        /// <summary>
        /// Shared by all instances and never cleared. Keys combine icon size and extension, so
        /// files with the same extension share one icon image.
        /// </summary>
        private static Dictionary<string, ALBELOR.Imaging.Image> IconDict = new Dictionary<string, ALBELOR.Imaging.Image>();

        /// <summary>
        /// Selects what GetFilterList returns: every part, the names at even positions, or the
        /// patterns at odd positions.
        /// </summary>
        private enum GetMode
        {
            Filter, Name, Extension,
        }






        #endregion


        //CONSTRUCTOR
        #region CONTRUCTOR

        public UIExplorer(string initialdirectory)
        {
            this.InitialDirectory = initialdirectory;
        }

        public void SetPath(string initialdirectory)
        {
            this.InitialDirectory = initialdirectory;
        }

        #endregion





        /// <summary>
        /// Splits the filter at '|' and picks parts by position. For
        /// "Beschreibung|*.pdf|Bild|*.TIF;*.JPG", Name mode returns Beschreibung and Bild, and
        /// Extension mode returns *.pdf and *.TIF;*.JPG. Filter mode returns all four parts. A null
        /// filter or an odd number of parts gives an empty list.
        /// </summary>
        private static System.Collections.ArrayList GetFilterList(string filter, GetMode getmode)
        {
            System.Collections.ArrayList templist = new System.Collections.ArrayList();

            if (filter == null)
                return templist;

            string[] splitted = filter.Split(new char[] { '|' });

            if (splitted == null || splitted.Length % 2 != 0)
                return templist;

            // The toggle starts true for names, so parts 0, 2, 4 are kept, and false for patterns,
            // so parts 1, 3, 5 are kept.
            bool flagIsFilter = getmode == GetMode.Name ? true : false;

            foreach (string item in splitted)
            {
                if (getmode == GetMode.Filter)
                {
                    templist.Add(item);
                    continue;
                }

                if (flagIsFilter)
                    templist.Add(item);

                flagIsFilter = !flagIsFilter;
            }

            return templist;
        }



        /// <summary>
        /// Get handle (Image) of the small icon (16x16) from a file system file with a path.
        /// </summary>
        /// <param name="pathname">File system path to the file.</param>
        public static ALBELOR.Imaging.Image GetSmallIcon(string pathname)
        {
            return GetIcon(pathname, 16, SHGFI_ICON | SHGFI_SMALLICON);
        }


        /// <summary>
        /// Get handle (Image) of the large icon (32x32) from a file system file with a path.
        /// </summary>
        /// <param name="pathname">File system path to the file.</param>
        public static ALBELOR.Imaging.Image GetLargeIcon(string pathname)
        {
            return GetIcon(pathname, 32, SHGFI_ICON);
        }




        /// <summary>
        /// Get handle (Image) of something icon.
        /// </summary>
        /// <param name="pathname">File system path to the file.</param>
        private static ALBELOR.Imaging.Image GetIcon(string pathname, int size, uint flacs)
        {
            // A path that is neither a directory nor a file gets a fresh blank bitmap of the
            // requested size, and nothing is cached for it.
            if (!Directory.Exists(pathname) && !File.Exists(pathname))
                return new ALBELOR.Imaging.Image(new System.Drawing.Bitmap(size, size));


            string extension = System.IO.Path.GetExtension(pathname);

            // For example, a small icon for report.pdf uses the key "16|-|.pdf", and directories
            // without an extension share the key "16|-|".
            string key = size.ToString() + "|-|" + extension;

            if (IconDict.ContainsKey(key))
                return IconDict[key];

            System.Drawing.Bitmap icon = new System.Drawing.Bitmap(size, size);

            // If the call or the conversion below throws, for example because no icon handle was
            // returned, icon stays the blank bitmap. That blank image is then cached under the key
            // like a real icon.
            try
            {
                SHFILEINFO info = new SHFILEINFO();

                IntPtr val = SHGetFileInfo(pathname, 0, ref info, (uint)Marshal.SizeOf(info), flacs);

                icon = System.Drawing.Bitmap.FromHicon(info.hIcon);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine
                (
                    "GetIcon excepted: " + ex.Message + Environment.NewLine
                    + "pathname=" + pathname + Environment.NewLine
                    + "size=" + size.ToString() + Environment.NewLine
                    + "flacs=" + flacs.ToString() + Environment.NewLine
                    + "exception=" + ex.ToString()
                );
            }

            ALBELOR.Imaging.Image image = new ALBELOR.Imaging.Image(icon);
            image.IsJPG = false;
            // Reached only after the ContainsKey check above, so each key is added once.
            IconDict.Add(key, image);

            return image;
        }


        /// <summary>
        /// Wraps one directory, file or plain string entry for display, exposing its kind, its size
        /// and two icons. Icons are loaded in the constructor only for an existing directory or
        /// file; otherwise the blank 32 and 16 pixel bitmaps remain.
        /// </summary>
        public class PathImage
        {
            public object _PathObject = null;
            public object PathObject
            {
                get
                {
                    return _PathObject;
                }
            }

            public bool HasDirectoryInfo
            {
                get
                {
                    return _PathObject is System.IO.DirectoryInfo;
                }
            }

            public System.IO.DirectoryInfo DirectoryInfo
            {
                get
                {
                    return _PathObject as System.IO.DirectoryInfo;
                }
            }




            public bool HasFileInfo
            {
                get
                {
                    return _PathObject is System.IO.FileInfo;
                }
            }

            public System.IO.FileInfo FileInfo
            {
                get
                {
                    return _PathObject as System.IO.FileInfo;
                }
            }

            /// <summary>
            /// Zero for directories and strings, which carry no length here.
            /// </summary>
            public long LengthByte
            {
                get
                {
                    if (!this.HasFileInfo)
                        return 0;

                    return this.FileInfo.Length;
                }
            }


            /// <summary>
            /// Divides the byte count in decimal by 1024, 1024² or 1024³ for the KB, MB and GB
            /// values, so 1536 bytes give 1.5 KB.
            /// </summary>
            public decimal LengthKByte
            {
                get
                {
                    if (!this.HasFileInfo)
                        return Decimal.Zero;

                    return LengthByte / ((decimal)1024);
                }
            }

            public decimal LengthMByte
            {
                get
                {
                    if (!this.HasFileInfo)
                        return Decimal.Zero;

                    return LengthByte / ((decimal)1048576);
                }
            }




            public decimal LengthGByte
            {
                get
                {
                    if (!this.HasFileInfo)
                        return Decimal.Zero;

                    return LengthByte / ((decimal)1073741824);
                }
            }




            /// <summary>
            /// Picks the largest unit the size reaches, in 1024-based steps with up to two
            /// decimals. So 1536 bytes give "1.5 KB", 3145728 give "3 MB" and 512 give "512 Bytes".
            /// Entries that are not files, and empty files, read "0 Bytes".
            /// </summary>
            public string LengthText
            {
                get
                {
                    if (!this.HasFileInfo)
                        return "0 Bytes";


                    long lengthByte = this.LengthByte;

                    if (lengthByte >= 1073741824)
                    {
                        decimal val = decimal.Divide(lengthByte, new decimal(1073741824));
                        return String.Format("{0:##.##} GB", val);
                    }
                    else if (lengthByte >= 1048576)
                    {
                        decimal val = decimal.Divide(lengthByte, new decimal(1048576));
                        return String.Format("{0:##.##} MB", val);
                    }
                    else if (lengthByte >= 1024)
                    {
                        decimal val = decimal.Divide(lengthByte, new decimal(1024));
                        return String.Format("{0:##.##} KB", val); 
                    }
                    else if (lengthByte > 0 & lengthByte < 1024)
                    {
                        decimal val = lengthByte;
                        return String.Format("{0:##.##} Bytes", val); 
                    }

                    return "0 Bytes";

                }
            }






            private ALBELOR.Imaging.Image _LargeImage = new ALBELOR.Imaging.Image(new System.Drawing.Bitmap(32, 32));
            public ALBELOR.Imaging.Image SmallImage
            {
                get
                {
                    return _SmallImage;
                }
            }


            private ALBELOR.Imaging.Image _SmallImage = new ALBELOR.Imaging.Image(new System.Drawing.Bitmap(16, 16));
            public ALBELOR.Imaging.Image LargeImage
            {
                get
                {
                    return _LargeImage;
                }
            }




            #region Constructor

            public PathImage(System.IO.DirectoryInfo directoryInfo) : base()
            {
                _PathObject = directoryInfo;

                // A missing or nonexistent directory keeps the blank default images.
                if (directoryInfo == null || !directoryInfo.Exists)
                    return;

                _LargeImage = UIExplorer.GetLargeIcon(directoryInfo.FullName);
                _SmallImage = UIExplorer.GetSmallIcon(directoryInfo.FullName);
            }

            /// <summary>
            /// A plain string such as ".." gets no icons and no length.
            /// </summary>
            public PathImage(string pathObject) : base()
            {
                _PathObject = pathObject;
            }

            public PathImage(System.IO.FileInfo fileInfo) : base()
            {
                _PathObject = fileInfo;

                // A missing or nonexistent file keeps the blank default images and reports a zero
                // length.
                if (fileInfo == null || !fileInfo.Exists)
                    return;

                _LargeImage = UIExplorer.GetLargeIcon(fileInfo.FullName);
                _SmallImage = UIExplorer.GetSmallIcon(fileInfo.FullName);
            }


            #endregion


        } //end class.


    } //end class.





}
