/*
 * Replays a recorded session from a log file instead of running an application. Each line of
 * LogPath/logname/logname.txt becomes a MessageBlock, and clicks and keys move a current index
 * through the blocks. For each reply, GetTransformedMessages walks backwards from the current
 * block to just after the previously shown one. It keeps sethtml and setstyle messages that aren't
 * hidden by a newer one already collected, so the client receives the net state. Element ids are
 * paths separated by '*', and CompareMessages compares their prefixes and depths to decide which
 * message hides another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ALBELOR.Drawing;
using ALBELOR.MQ;
using ALBELOR.UI.Scripting;
using ALBELOR.Net;
using ALBELOR.UI.Web;
using System.Diagnostics;

namespace ALBELOR.UI.Manager
{
    internal class Player : BaseSession
    {
        IList<MessageBlock> _MessageBlockList;
        string LogName;
        bool _HasRootSetHTML;
        bool _HasRootSetStyle;

        private const char PathSep = '*';

        protected override void HandleGotoHash(Command cmd, int id)
        {
        }


        /// <summary>
        /// _Index is the block shown now; _LastIndex is the one the previous reply showed, and -1
        /// makes the next reply rebuild from block 0.
        /// </summary>
        int _Index = 0;
        int _LastIndex = -1;
        /// <summary>
        /// Messages for the next reply only; they are cleared once copied into it, and the first
        /// reply carries the sendallkeys variable.
        /// </summary>
        IList ControlMessages = new ArrayList();

        public Player (string logname, Application application)
            : base()
        {
            LogName = logname;
            var path = application.LogPath;
            var playPath = Path.Combine(path, logname);
            var messagePath = Path.Combine(playPath, logname + ".txt");
            _MessageBlockList = LoadMessages(messagePath);
            ControlMessages.Add(Message.SetVar("sendallkeys", "true"));
        }

        /// <summary>
        /// One block per line; lines for which MessageBlock.Load returns null are skipped.
        /// </summary>
        IList<MessageBlock> LoadMessages (string logpath)
        {
            IList<MessageBlock> messageBlockList = new List<MessageBlock>();
            StreamReader reader = new StreamReader(logpath);
            while (reader.Peek() >= 0)
            {
                string line = reader.ReadLine();
                MessageBlock mb = MessageBlock.Load(line);
                if (mb != null)
                    messageBlockList.Add(mb);
            }
            return messageBlockList;
        }

        public override string GetTransformedMessages()
        {
            lock (this)
            {
                IList list = GetCurrentMessageList();
                _LastIndex = _Index;
                string json = "( [ " + RepackList(list) + " ] )";
                return json;
            }
        }

        /// <summary>
        /// Writes comma-separated flat JSON objects, which GetTransformedMessages wraps, so one
        /// message gives ( [ {"name":"sethtml","id":""} ] ). Keys are written as they stand and
        /// every value becomes a string.
        /// </summary>
        string RepackList (IList list)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (HTMLMessage message in list)
            {
                if (first)
                    first = false;
                else
                    sb.Append(",");
                sb.Append("{");
                RepackMessage(sb, message);
                sb.Append("}");
            }
            return sb.ToString();
        }

        void RepackMessage (StringBuilder sb, Message msg)
        {
            bool first = true;
            foreach (DictionaryEntry entry in msg)
            {
                if (first)
                    first = false;
                else
                    sb.Append(",");
                sb.Append("\"");
                sb.Append(entry.Key);
                sb.Append("\":\"");
                // Values are escaped as JSON strings so the output stays well formed.
                sb.Append(JSON.Escape(Convert.ToString(entry.Value)));
                sb.Append("\"");
            }
        }

        private enum CompareMessageResults
        {
            Include,
            Exclude,
            None
        }

        /// <summary>
        /// The index wraps: below 0 or at or past the end it becomes 0. If the index moved back
        /// below _LastIndex, the walk restarts from block 0. Example: shown 3, now 5 walks blocks 5
        /// and 4; shown 5, now 2 walks 2, 1 and 0. Blocks are read newest first, and messages
        /// inside a block last first. Each kept message goes to the front, so the result is in log
        /// order, followed by the control messages and then the play-position message.
        /// </summary>
        IList GetCurrentMessageList()
        {
            IList messageList = new ArrayList(this.ControlMessages);
            this.ControlMessages.Clear();
            if (_Index < 0)
                _Index = 0;
            if (_Index >= this._MessageBlockList.Count)
                _Index = 0;
            if (_LastIndex > _Index)
                _LastIndex = -1;
            _HasRootSetHTML = false;
            _HasRootSetStyle = false;
            for (int i = _Index; i > _LastIndex && i < this._MessageBlockList.Count; i--)
            {
                // Once a root-level sethtml and setstyle have both been seen, older blocks can't
                // change the result.
                if (_HasRootSetStyle && _HasRootSetHTML)
                {
                    break;
                }
                MessageBlock messageBlock = this._MessageBlockList[i];
                IList list = messageBlock.MessageList;
                if (list == null)
                    continue;
                int j = list.Count;
                while (--j >= 0)
                {
                    HTMLMessage message = (HTMLMessage)list[j];
                    AddDiffMessage(messageList, message);
                }
            }
            messageList.Add(HTMLMessage.PlayInfo(PlayInfo));
            return messageList;
        }

        /// <summary>
        /// Position as index/count followed by the block time as HH:mm:ss, e.g. "12/40 …"; "?" when
        /// the index is outside the list.
        /// </summary>
        private string PlayInfo
        {
            get
            {
                if (_Index < 0 || _Index >= _MessageBlockList.Count)
                    return "?";
                else
                    return this._Index + "/" + this._MessageBlockList.Count + " " + this._MessageBlockList[this._Index].Time.ToString("HH:mm:ss");
            }
        }

        /// <summary>
        /// Checks the candidate against every message collected so far. Exclude drops it, Include
        /// stops the checks and keeps it, and None moves on to the next. A message other than
        /// sethtml or setstyle is kept only when the list is still empty at that point, because any
        /// comparison excludes it.
        /// </summary>
        void AddDiffMessage (IList list, Message message)
        {
            string name1 = (string)message["name"];
            string id1 = (string)message["id"];
            string html = (string)message["html"];
            if (id1 == string.Empty)
            {
                if (name1 == "sethtml")
                    _HasRootSetHTML = true;
                if (name1 == "setstyle")
                    _HasRootSetStyle = true;
            }
            foreach (HTMLMessage msg2 in list)
            {
                CompareMessageResults compareResult = CompareMessages (name1, id1, msg2);
                if (compareResult == CompareMessageResults.Exclude)
                    return;
                if (compareResult == CompareMessageResults.Include)
                {
                    break;
                }
            }
            list.Insert(0, message);
        }

        /// <summary>
        /// name1/id1 describe the older candidate and msg2 a newer message already kept. On a
        /// shared path: a sethtml with the same id, or a deeper one, is excluded, while a shallower
        /// one is kept at once. A setstyle is excluded below a sethtml or at the same depth as a
        /// setstyle. Example: candidate sethtml "a*b*c" against kept sethtml "a*b" is on the shared
        /// path with depths 2 and 1, so it is excluded.
        /// </summary>
        CompareMessageResults CompareMessages (string name1, string id1, Message msg2)
        {
            bool msg1IsRoot = name1 == "sethtml";
            bool msg1IsStyle = name1 == "setstyle";
            string id2 = (string)msg2["id"];
            string name2 = (string)msg2["name"];
            bool msg2IsRoot = name2 == "sethtml";
            bool msg2IsStyle = name2 == "setstyle";
            if (!msg1IsRoot && !msg1IsStyle)
                return CompareMessageResults.Exclude;
            if (!msg2IsRoot && !msg2IsStyle)
                return CompareMessageResults.None;
            int len1 = id1.Length;
            int len2 = id2.Length;
            int minLen = len1 > len2 ? len2 : len1;
            // Compares the shared prefix, so ids where one starts with the other at a separator
            // boundary count as being on the same path.
            bool isSubPath = id1.Substring(0, minLen) == id2.Substring(0, minLen)
                && (len1 == len2 || minLen == 0 || (len1 > len2 ? id1 : id2)[minLen] == PathSep);
            if (isSubPath)
            {
                len1 = PathLen(id1);
                len2 = PathLen(id2);
                if (msg1IsRoot && msg2IsRoot)
                {
                    if (id1 == id2)
                        return CompareMessageResults.Exclude;
                    else if (!(len1 > len2))
                        return CompareMessageResults.Include;
                    else
                        return CompareMessageResults.Exclude;
                }
                else if (msg1IsStyle && msg2IsRoot)
                {
                    if (len1 > len2)
                        return CompareMessageResults.Exclude;
                }
                else if (msg1IsStyle && msg2IsStyle)
                {
                    if (len1 == len2)
                        return CompareMessageResults.Exclude;
                }

            }
            return CompareMessageResults.None;
        }

        /// <summary>
        /// Depth as the number of '*' separators: "a*b*c" gives 2 and the root id "" gives 0.
        /// </summary>
        int PathLen(string id)
        {
            int count = 0;
            int i = id.Length;
            while (--i >= 0)
            {
                if (id[i] == PathSep)
                    count++;
            }
            return count;
        }

        public override IMimeContent GetContent(int id)
        {
            return null;
        }

        /// <summary>
        /// Only navigation: click steps forward one block and rightclick steps back one. The index
        /// is not clamped here; GetCurrentMessageList wraps it.
        /// </summary>
        public override void SendCommand(Command cmd)
        {
            Trace.WriteLine("player command: " + cmd.Name);
            switch (cmd.Name)
            {
                case "keydown":
                    HandleKeyDown(cmd.Key);
                    break;
                case "click":
                    _Index++;
                    break;
                case "rightclick":
                    _Index--;
                    break;
            }
        }

        /// <summary>
        /// Space and Right step +1, Back and Left −1, Down and Up ±10, PageDown and PageUp ±100,
        /// and Home goes to 0. Going below 0 or past the last block lands on block 0.
        /// </summary>
        void HandleKeyDown(System.Windows.Forms.Keys keys)
        {
            switch (keys)
            {
                case System.Windows.Forms.Keys.Space:
                case System.Windows.Forms.Keys.Right:
                    _Index++;
                    break;
                case System.Windows.Forms.Keys.Back:
                case System.Windows.Forms.Keys.Left:
                    _Index--;
                    break;
                case System.Windows.Forms.Keys.Down:
                    _Index += 10;
                    break;
                case System.Windows.Forms.Keys.Up:
                    _Index -= 10;
                    break;
                case System.Windows.Forms.Keys.PageDown:
                    _Index += 100;
                    break;
                case System.Windows.Forms.Keys.PageUp:
                    _Index -= 100;
                    break;
                case System.Windows.Forms.Keys.Home:
                    _Index = 0;
                    break;
                case System.Windows.Forms.Keys.End:
                    break;
            }
        }

        public override CacheImage GetImage(int id)
        {
            return null;
        }

        public override string ToString()
        {
            return "player " + LogName + " " + PlayInfo;
        }
    }
}
