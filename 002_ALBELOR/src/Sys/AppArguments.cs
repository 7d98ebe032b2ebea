/*
 * Splits a program's argument list into a fixed number of leading positional values and a tail of
 * switch-style entries, and answers lookups against both. Arguments arrive either as an array or
 * as one command-line string, and the string constructor tokenizes that string itself; both paths
 * then go through Init. Positional values are read by index. Switches are read by name through a
 * case-insensitive scan that strips a leading slash or dash and splits on a separator. The integer
 * and enum helpers and the multi-name overloads all build on that name lookup, so every query
 * rescans the switch list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace ALBELOR.Sys
{
    public class AppArguments : IArguments
    {
        /// <summary>
        /// Everything after the first fixedcount arguments. Entries keep their prefix and separator
        /// and are parsed only when looked up.
        /// </summary>
        string[] _KeyValArgs;
        string[] _PositionalArgs;

        /// <summary>
        /// The array exactly as passed to Init, before a null array is replaced; CommandLine
        /// rebuilds its text from it.
        /// </summary>
        public string[] RawArguments;

        /// <summary>
        /// Default for the integer helpers that take no explicit default, so through those
        /// overloads a switch set to -1 reads the same as a missing one.
        /// </summary>
        public const int NoInt = -1;
        internal const string WaitForServerUpdaterArgument = "WaitForServer";
        internal const string ExeArgs = "ExeArgs";

        /// <summary>
        /// The first positional argument, or null when fixedcount was zero or no arguments were
        /// given.
        /// </summary>
        public string Command { get { return this[0]; } }

        public AppArguments(string[] args, int fixedcount)
        {
            Init(args, fixedcount);
        }

        public string CommandLine
        {
            get
            {
                // Joins every raw argument with single spaces and quotes those containing spaces,
                // e.g. {"run", "my file"} gives run "my file".
                return string.Join(" ", RawArguments.Select(QuotedArg));
            }
        }

        public static string QuotedArg(string arg)
        {
            // Only the start is checked, so an argument beginning with a quote is left as is even
            // without a closing quote.
            if (!arg.Contains(" ") || arg.StartsWith("\""))
                return arg;

            return "\"" + arg + "\"";
        }

        void Init(string[] args, int fixedcount)
        {
            RawArguments = args;

            // A null array is treated as empty, so the lookups and IsEmpty still work on it.
            if (args == null)
                args = new string[0];

            int len = args.Length;

            // Clamps the positional count: asking for 3 fixed arguments when 2 are given yields 2
            // positional and 0 switch entries, and the copy does not overrun.
            if (fixedcount > len)
                fixedcount = len;

            _PositionalArgs = new string[fixedcount];
            Array.Copy(args, 0, _PositionalArgs, 0, fixedcount);

            // The rest go to the switch list; with 5 arguments and fixedcount 2, indices 2 to 4
            // are copied.
            int kvargscount = (len - fixedcount);

            _KeyValArgs = new string[kvargscount];
            Array.Copy(args, fixedcount, _KeyValArgs, 0, kvargscount);
        }

        public AppArguments(string[] a) : this(a, 0) { }

        public AppArguments(string a) : this(a, 0) { }

        /// <summary>
        /// Tokenizes a command line. Unquoted whitespace ends a token, a quote toggles quoting, and
        /// a closing quote also ends the token, but an opening quote does not. For example abc"d
        /// e"f yields abcd e and f.
        /// </summary>
        public AppArguments(string a, int fixedcount)
        {
            StringBuilder sb = new StringBuilder();
            bool quot = false;
            var list = new List<string>();
            for (int i = 0; i < a.Length; i++)
            {
                var c = a[i];
                if (char.IsWhiteSpace(c) && !quot)
                {
                    sb = WriteArg(sb, list);
                    continue;
                }
                if (c == '\"')
                {
                    // Two quotes in a row are one literal quote, inside or outside a quoted span.
                    // The second quote is skipped and the quoting state is unchanged, so "" on its
                    // own becomes a one-character token, not an empty argument.
                    if (i < (a.Length - 1) && a[i + 1] == '\"')
                    {
                        i++;
                        sb.Append(c);
                        continue;
                    }
                    quot = !quot;
                    if (!quot)
                    {
                        sb = WriteArg(sb, list);
                    }
                    continue;
                }
                sb.Append(c);
            }
            // Flushes the last token, since the loop flushes only on whitespace or a closing
            // quote; text after an unterminated quote ends up here.
            WriteArg(sb, list);
            Init(list.ToArray(),fixedcount);
        }

        /// <summary>
        /// Adds the builder's text as a token and returns a fresh builder; empty builders are
        /// skipped, so runs of whitespace add no empty arguments. Callers must keep the returned
        /// builder.
        /// </summary>
        public static StringBuilder WriteArg(StringBuilder sb, List<string> list)
        {
            if (sb.Length > 0)
            {
                list.Add(sb.ToString());
                sb = new StringBuilder();
            }
            return sb;
        }

        /// <summary>
        /// Rebuilds only the switch part as text. Embedded quotes are backslash-escaped first, then
        /// any entry with a space is wrapped in quotes, so a b"c becomes "a b\"c".
        /// </summary>
        public string QuotedArgs
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var a in _KeyValArgs)
                {
                    var aq = a;
                    if (a.Contains("\""))
                        aq = a.Replace("\"", "\\\"");
                    
                    if (a.Contains(" "))
                        aq = "\"" + aq + "\"";

                    if (sb.Length > 0)
                        sb.Append(" ");

                    sb.Append(aq);
                }
                return sb.ToString();
            }
        }

        public string this[int i]
        {
            get
            {
                // Indexes past the positional count, including those that went to the switch list,
                // give null.
                if (_PositionalArgs.Length > i)
                    return _PositionalArgs[i];
                return null;
            }
        }

        public string this[string argname]
        {
            get
            {
                if (_KeyValArgs == null)
                    return null;
                foreach (string s in _KeyValArgs)
                {
                    string skey = s;
                    // Dropping a leading slash or dash lets /Port=80, -Port:80 and Port=80 all
                    // match the name port.
                    if (skey.Length > 0 && (skey[0] == '/' || skey[0] == '-'))
                        skey = skey.Substring(1);

                    // An entry without a separator yields an empty string rather than null, so a
                    // bare flag still counts for Exists.
                    string sval = String.Empty;

                    // The equals sign is searched before the colon, so for x:y=z the key is x:y
                    // and the value is z.
                    int i = skey.IndexOf("=");
                    if (i < 0)
                        i = skey.IndexOf(":");

                    if (i >= 0)
                    {
                        sval = skey.Substring(i + 1);
                        skey = skey.Substring(0, i);
                    }

                    // The first matching entry wins; entries with an empty key, such as a lone
                    // dash, never match.
                    if(skey.Length > 0 && String.Compare(argname, skey, StringComparison.OrdinalIgnoreCase) == 0)
                        return sval;
                }
                return null;
            }
        }

        public int GetInt(string aname)
        {
            return GetInt(NoInt, aname);
        }

        public bool Exists(string aname)
        {
            return this[aname] != null;
        }

        public int GetInt(params string[] names)
        {
            return GetInt(NoInt, names);
        }

        /// <summary>
        /// Returns the first name that has a non-empty value, so a bare flag is skipped here even
        /// though Exists reports it.
        /// </summary>
        public string this[params string[] names]
        {
            get
            {
                foreach (var name in names)
                {
                    var val = this[name];
                    if (!string.IsNullOrEmpty(val))
                        return val;
                }
                return null;
            }
        }

        public bool Exists(params string[] names)
        {
            foreach (var name in names)
                if (Exists(name))
                    return true;
            return false;
        }

        public int GetInt(int defaultval, string name)
        {
            int i;
            if (Int32.TryParse(this[name], out i))
                return i;
            return defaultval;
        }

        /// <summary>
        /// Returns the first name whose value parses to something other than the default;
        /// unparsable values and values equal to the default move on to the next name.
        /// </summary>
        public int GetInt(int defaultval, params string[] names)
        {
            foreach (var name in names)
            {
                var val = GetInt(defaultval, name);
                if (val != defaultval)
                    return val;
            }
            return defaultval;
        }

        /// <summary>
        /// Parses case-insensitively. A missing switch gives default(T) silently, and an
        /// unrecognized value gives default(T) after a trace line.
        /// </summary>
        public T GetEnum<T>(string name) where T : struct
        {
            var s = this[name];
            T val = default(T);
            if (s != null)
                if(!Enum.TryParse<T>(s, true, out val))
                    Trace.WriteLine("unknown enum value "+s + " for arg " + name);

            return val;
        }

        public bool IsEmpty
        {
            get
            {
                return ((_PositionalArgs.Length == 0) && (_KeyValArgs.Length == 0));
            }
        }
    }
}
