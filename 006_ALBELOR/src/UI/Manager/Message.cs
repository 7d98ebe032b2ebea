/*
 * Builds named client messages as key/value dictionaries and writes them out as JSON objects. The
 * one-argument constructor puts the message name under the "name" key, and each factory method
 * then adds its arguments as further entries. When an entry's value is itself a Message or another
 * IJSONizable, it is encoded in place, giving nested objects. Encode writes ints, floats, decimals
 * and bools as bare JSON values and strings as escaped quoted text. Anything else becomes an empty
 * string plus a trace warning. Names gathers the name strings most factories use.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Globalization;

using ALBELOR.UI.Web;
using ALBELOR.Sys;

namespace ALBELOR.UI.Manager
{
    /// <summary>
    /// A plain List&lt;Message&gt; with no members of its own.
    /// </summary>
    public class MessageList : List<Message>
    { }
    //---------------------------------------------------------------------------
    public class Message : ListDictionary, IJSONizable
    {
        /// <summary>
        /// Holds only constants and is abstract, so it works as a table of names and is never
        /// instantiated.
        /// </summary>
        public abstract class Names
        {
            public const string SetFocusTo            = "setfocusto";
            public const string SetSelection          = "setselection";
            public const string ResetInput            = "resetinput";
            public const string SetVar                = "setvar";
            public const string PingInterval          = "pinginterval";
            public const string PollTimeout           = "polltimeout";
            public const string CommandTimeout        = "commandtimeout";
            public const string Terminate             = "terminate";
            public const string AutoRefresh           = "autorefresh";
            public const string KeepAlive             = "keepalive";
            public const string Command               = "command";
            public const string OpenUrl               = "openurl";
            public const string GotoUrl               = "gotourl";
            public const string GetFromUrl            = "getfromurl";
            public const string SystemMessage         = "systemmessage";
            public const string TerminateAndUpdate    = "terminateandupdate";
            public const string Ready                 = "ready";
            public const string LaunchCamera          = "launchcamera";
            public const string SetHash               = "sethash";
            public const string History               = "history";
            public const string NFCTagWrite           = "nfctagwrite";

            public const string BTDiscover            = "btdiscover";
            public const string BTConnect             = "btconnect";
            public const string BTDisconnect          = "btdisconnect";

            public const string SetHTML               = "sethtml";
            public const string UpdateDOM             = "updatedom";
            public const string SetStyle              = "setstyle";
            public const string LoadStyleSheet        = "loadstylesheet";
            public const string SetCSS                = "setcss";
            public const string SetFontCSS            = "setfontcss";
            public const string PlayInfo              = "playinfo";
            public const string PostForm              = "postform";
            public const string Animate               = "animate";

            public const string SetREM                = "setrem";
        }
        //-------------------------------------------------------------------
        protected const string namekey = "name";
        protected const string idkey   = "id";
        //-------------------------------------------------------------------
        public bool Immediate = false;

        /// <summary>
        /// Values passed as the typ argument of SetHTML; the element overload of SetHTML uses the
        /// path form.
        /// </summary>
        public const string SetHTMLContainer = "appcontainer";
        public const string SetHTMLPath = "path";
        public const string SetHTMLId = "id";
        public HTMLElement Element;
        //-------------------------------------------------------------------
        public static Message SetSelection(string focusNode, int focusOffset,
                                           string anchorNode, int anchorOffset)
        {
            // Offsets are added as ints, so Encode writes them as bare JSON numbers, and the node
            // names are written as strings.
            var msg = new Message(Names.SetSelection);
            msg.Add("focusNode", focusNode);
            msg.Add("focusOffset", focusOffset);
            msg.Add("anchorNode", anchorNode);
            msg.Add("anchorOffset", anchorOffset);
            return msg;
        }

        public static Message SetFocusTo(React.Style style = null, string target = null, string section = null, React.FocusFlags flags = React.FocusFlags.None)
        {
            // Returns null instead of an empty message when no style, target or section is given,
            // so callers must check the result.
            if (style == null && target == null && section == null) return null;
            Message msg = new Message(Names.SetFocusTo);
            // Turns the style's text into a class selector: a style printing as "a b" becomes
            // ".a.b".
            if (style != null) msg.Add("style", "."+style.ToString().Replace(" ", "."));
            if (target != null) msg.Add("target", target);
            if (section != null) msg.Add("section", section);
            // Flags are sent as a decimal string, not a JSON number, and only when at least one
            // flag is set.
            if (flags != 0) msg.Add("flags", ((int) flags).ToString());
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message SetVar(string var, string val)
        {
            Message msg = new Message(Names.SetVar);
            msg.Add("varname", var);
            msg.Add("value", val);
            return msg;
        }
        //---------------------------------------------
        public static Message PingInterval(int time)
        {
            // The time is stored as an int, so it is written as a bare number, as it is in
            // PollTimeout, CommandTimeout and KeepAlive.
            Message msg = new Message(Names.PingInterval);
            msg.Add("time", time);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message PollTimeout(int time)
        {
            Message msg = new Message(Names.PollTimeout);
            msg.Add("time", time);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message CommandTimeout(int time)
        {
            Message msg = new Message(Names.CommandTimeout);
            msg.Add("time", time);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message Terminate()
        {
            return new Message(Names.Terminate);
        }
        //---------------------------------------------------------------------------
        public static Message AutoRefresh()
        {
            return new Message(Names.AutoRefresh);
        }
        //---------------------------------------------------------------------------
        public static Message Pull()
        {
            // Uses a literal name that has no constant in Names.
            return new Message("pull");
        }
        //---------------------------------------------------------------------------
        public static Message KeepAlive(int time)
        {
            Message msg = new Message(Names.KeepAlive);
            msg.Add("time", time);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message Command(Command cmd)
        {
            Message msg = new Message(Names.Command);
            // The command object is stored as is; Encode nests it as an object only if it is
            // IJSONizable, and otherwise writes an empty string and a warning.
            msg.Add("cmd", cmd);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message OpenUrl(string url, string saveAsName)
        {
            var msg = new Message(Names.OpenUrl);
            msg.Add("url", url);
            // The file key is left out entirely when no save name is given.
            if (saveAsName != null) msg.Add("file", saveAsName);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message GotoUrl(string url)
        {
            Message msg = new Message(Names.GotoUrl);
            msg.Add("url", url);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message GetFromUrl(int tid, string url)
        {
            Message msg = new Message(Names.GetFromUrl);
            // The transfer id is sent as a string, unlike the int time values of the other
            // factories.
            msg.Add("tid", tid.ToString());
            msg.Add("url", url);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message SetHash(string hash)
        {
            Message msg = new Message(Names.SetHash);
            msg.Add("hash", hash);
            return msg;
        }
        //---------------------------------------------------------------------------
        public static Message History(string dir)
        {
            Message msg = new Message(Names.History);
            msg.Add("dir", dir);
            return msg;
        }
        public static Message HistoryForward()
        {
            // Forward and back are the two fixed dir values these helpers produce.
            return History("forward");
        }
        public static Message HistoryBack()
        {
            return History("back");
        }
        //---------------------------------------------------------------------------
        public string Name
        {
            // A message built with the empty constructor has no name entry and gives null; a
            // non-string value under the key fails the cast.
            get { return (string)this[namekey]; }
        }
        //---------------------------------------------------------------------------
        public string Id
        {
            get { return (string)this[idkey]; }
        }
        //---------------------------------------------------------------------------
        //-------------------------------------------------------------------
        public Message()
        { }
        /// <summary>
        /// ListDictionary keeps insertion order, so the name is the first key Encode writes; adding
        /// an existing key again throws ArgumentException.
        /// </summary>
        public Message(string name)
        {
            Add(namekey, name);
        }
        //-------------------------------------------------------------------
        void IJSONizable.Encode(StringBuilder sb)
        {
            // Example: PingInterval(5) encodes as { "name":"pinginterval","time":5 }, with a comma
            // and no space between pairs.
            sb.Append("{ ");
            bool first = true;
            foreach (DictionaryEntry de in this)
            {
                if (first)
                    first = false;
                else
                    sb.Append(',');

                sb.Append('"');
                // Keys are cast to string, so an entry with a non-string key throws here.
                sb.Append(JSON.Escape((string)de.Key));
                sb.Append('"');
                sb.Append(':');


                var v = de.Value;
                if (v is int)
                {
                    sb.Append(v.ToString());
                }
                else if (v is float )
                {
                    var f = (float)v;
                    // Invariant culture keeps the decimal separator a dot whatever the current
                    // culture is, so 1.5f is written as 1.5.
                    sb.Append(f.ToString(CultureInfo.InvariantCulture));
                }
                else if (v is decimal)
                {
                    var dec = (decimal) v;
                    sb.Append(dec.ToString(CultureInfo.InvariantCulture));
                }
                else if (v is bool )
                {
                    // bool.ToString gives True or False, and lowering turns it into the JSON
                    // literals true and false.
                    sb.Append(v.ToString().ToLower());
                }
                else
                {
                    // Nested messages and other IJSONizable values are written raw in place, so
                    // they become nested objects rather than strings.
                    if (v is IJSONizable z)
                    {
                        z.Encode(sb);
                    }
                    else
                    {
                        // A null value and an unsupported type both come out as "", not as JSON
                        // null.
                        sb.Append('"');
                        if (v is string s)
                        {
                            sb.Append(JSON.Escape(s));
                        }
                        else if (v != null)
                        {
                            System.Diagnostics.Trace.WriteLine("WARNING: cannot jsonize object " + Tools.ObjType(v) + ":" + Tools.ObjString(v));
                        }

                        sb.Append('"');
                    }
                }
            }
            sb.Append(" }");
        }
        //-------------------------------------------------------------------
        internal virtual string Dump(int maxlevel)
        {
            // Writes the name, then each key:value pair through Tools.ObjString, so the name also
            // appears again among the pairs.
            StringBuilder sb = new StringBuilder();
            sb.Append(Name);
            foreach (string key in Keys)
            {
                object o = this[key];
                sb.Append(' ');
                sb.Append(key);
                sb.Append(':');
                sb.Append(Tools.ObjString(o));
            }
            return sb.ToString();

        }
        //---------------------------------------------
        internal static Message LaunchCamera(string id)
        {
            var msg = new Message(Names.LaunchCamera);
            // The id is an ordinary string entry and is written as a quoted JSON string.
            msg.Add("id", id);
            return msg;
        }

        internal static Message NFCTagWrite(string text)
        {
            var msg = new Message(Names.NFCTagWrite);
            msg.Add("text", text);
            return msg;
        }
        //---------------------------------------------
        internal static Message BTDiscover()
        {
            return new Message(Names.BTDiscover);
        }

        internal static Message BTConnect(string address)
        {
            var msg = new Message(Names.BTConnect);
            // The address goes under the id key, so the Id property returns it; BTDisconnect does
            // the same.
            msg.Add("id", address);
            return msg;
        }

        internal static Message BTDisconnect(string address)
        {
            var msg = new Message(Names.BTDisconnect);
            msg.Add("id", address);
            return msg;
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Create message with datastructure containing arguments.
        /// </summary>
        internal static Message MessageWithArgs(string msgName, string action, List<Tuple<string,object>> args)
        {
            // Arguments go into a nameless inner message so they encode as a nested object under
            // args; MessageWithArgs("x","a",[("n",1)]) gives { "name":"x","id":"a","args":{ "n":1
            // } }, and a repeated argument name throws from Add.
            Message args_msg = new Message();

            foreach (var pair in args)
                args_msg.Add(pair.Item1, pair.Item2);

            Message intmsg = new Message(msgName);
            intmsg.Add("id", action);
            intmsg.Add("args", args_msg);
            return intmsg;
        }

        internal static Message LoadJS(string url)
        {
            // loadjs and runjs use literal names with no Names constant.
            var msg = new Message("loadjs");
            msg.Add("url", url);
            return msg;
        }

        internal static Message RunJS(string code)
        {
            var msg = new Message("runjs");
            msg.Add("code", code);
            return msg;
        }

        public static Message PostForm(string html)
        {
            var msg = new Message(Names.PostForm);
            msg.Add("html", html);
            return msg;
        }

        public static Message Animate(string data)
        {
            var msg = new Message(Names.Animate);
            msg.Add("data", data);
            return msg;
        }

        //---------------------------------------------
        public static Message SetHTML(string typ, string id, string html)
        {
            // typ tells the receiver how to read id, for example as a path when SetHTMLPath is
            // used.
            var msg = new Message(Names.SetHTML);
            msg.Add("typ", typ);
            msg.Add("id", id);
            msg.Add("html", html);
            return msg;
        }

        //---------------------------------------------
        public static Message UpdateDOM(IJSONizable ops)
        {
            var msg = new Message(Names.UpdateDOM);
            // ops has to encode itself; it is written in place as raw JSON under the ops key.
            msg.Add("ops", ops);
            return msg;
        }

        //---------------------------------------------
        public static Message SetHTML(HTMLElement elem)
        {
            // Sends the element's current InnerHTML addressed by its path.
            return SetHTML(SetHTMLPath, elem.Path, elem.InnerHTML);
        }
        //---------------------------------------------
        public static Message SetREM(float remPixel)
        {
            var msg = new Message(Names.SetREM);
            // The size is sent as text with a px suffix, so 16.5 becomes "16.5px", using a dot in
            // every culture.
            msg.Add("rempixel", remPixel.ToString(CultureInfo.InvariantCulture)+"px");
            return msg;
        }
        //---------------------------------------------
        public static Message LoadStyleSheet(string id, string url)
        {
            var msg = new Message(Names.LoadStyleSheet);
            msg.Add("id", id);
            msg.Add("url", url);
            return msg;
        }

        public static Message SetCSS(string stylecsscode, string id = null)
        {
            var msg = new Message(Names.SetCSS);
            msg.Add("style", stylecsscode);
            // The id entry is added only when one is given.
            if (id != null)
                msg.Add("id", id);
            return msg;
        }
        //---------------------------------------------
        public static Message SetFontCSS(string style)
        {
            var msg = new Message(Names.SetFontCSS);
            msg.Add("style", style);
            return msg;
        }

        //---------------------------------------------
        public static Message PlayInfo(string info)
        {
            var msg = new Message(Names.PlayInfo);
            msg.Add("info", info);
            return msg;
        }

        //-----------------------------------------------------------------------
        public override string ToString()
        {
            // Returns the JSON form, so printing a message shows its encoded payload.
            StringBuilder sb = new StringBuilder();
            ((IJSONizable)this).Encode(sb);
            return sb.ToString();
        }
        //-----------------------------------------------------------------------
        public static Message SetStyle(HTMLElement elem)
        {
            var msg = new Message(Names.SetStyle);
            var path = elem.Path;
            msg.Add("id", path);
            // Without an Original element only the id is sent; with one, each property that
            // differs from it, compared with !=, is added under one of the short keys @, s, d or
            // c.
            var orig = elem.Original;
            if (orig != null)
            {
                if (elem.StyleCSSText != orig.StyleCSSText)
                {
                    msg.Add("@", elem.StyleCSSText);
                }
                if (elem.Source != orig.Source)
                {
                    msg.Add("s", elem.Source);
                }
                if (elem.Drag != orig.Drag)
                {
                    msg.Add("d", elem.Drag);
                }
                if (elem.EffectiveClassText != orig.EffectiveClassText)
                {
                    msg.Add("c", elem.EffectiveClassText);
                }
            }

            return msg;
        }
    }
}
