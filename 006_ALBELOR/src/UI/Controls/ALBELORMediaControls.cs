/*
 * Defines serializable sound and video control objects that live in a server session and are
 * mirrored on a client, plus the command objects sent between them. Each control is identified by
 * ServerHash, fixed at construction and carried through serialization, so a copy equals and hashes
 * like the original. SendCommand wraps a command in a Command named by the command class's Name
 * constant. It sends it through whichever session the instance holds. VideoPlayerControl turns
 * playback calls into VideoControlCommand values.
 */
using System;
using ALBELOR.UI.Manager;
using ALBELOR.Util;
using System.Drawing;
using ALBELOR.UI.Elements;

namespace ALBELOR.UI.Controls
{
    [Serializable]
    public class SoundControl : IServerObject, IDisposable, ILocateable
    {
        public Color BackColor;
        /// <summary>
        /// Session fields are not serialized, so a deserialized copy starts with no session.
        /// </summary>
        [NonSerialized]
        private Session _ServerSession;
        [NonSerialized]
        private UI.Client.ClientSession _ClientSession;
        public int ServerHash;
        private Rectangle _LocationRect;
        /// <summary>
        /// this field should be used by external classes like AVRecorder to pass references to client5s after unserialzed
        /// </summary>
        [NonSerialized]
        public object ServerUserData;

        /// <summary>
        /// The server session takes precedence when set. With neither session, the command is
        /// dropped silently.
        /// </summary>
        protected void SendCommand(SoundControlCommand command)
        {
            Command cmd = new Command(SoundControlCommand.Name, command);
            if (_ServerSession != null)
                _ServerSession.SendToClient(cmd);
            else if (this._ClientSession != null)
                this._ClientSession.SendCommand(cmd, false);
        }

        /// <summary>
        /// Flag reports this value, which defaults to GetLocation.
        /// </summary>
        public LocateableFlags LocateableFlag = LocateableFlags.GetLocation;

        public SoundControl(Session session)
        {
            this._ServerSession = session;
            this.ServerHash = base.GetHashCode();
        }

        public override int GetHashCode()
        {
            return this.ServerHash;
        }

        public override bool Equals(object obj)
        {
            // Equality rests on ServerHash alone. Any other type falls back to reference equality.
            if (obj is SoundControl)
                return this.ServerHash == ((SoundControl)obj).ServerHash;
            return base.Equals(obj);
        }

        public override string ToString()
        {
            // The result is the runtime type name, a dollar sign and ServerHash.
            return this.GetType().Name + "$" + this.ServerHash.ToString();
        }

        public virtual void Dispose()
        {
            // Only an instance holding a server session asks it to dispose the object. Client
            // copies do nothing here.
            if (this._ServerSession != null)
                this._ServerSession.DisposeServerObject(this);
        }

        #region ILocateable Members

        public virtual Rectangle LocationRect { get { return this._LocationRect; } set { this._LocationRect = value; } }

        /// <summary>
        /// Scrollbase is always Point.Empty and assignments are ignored.
        /// </summary>
        public Point Scrollbase { get { return Point.Empty; } set { } }

        public LocateableFlags Flag { get { return this.LocateableFlag; } }
        #endregion ILocateable Members 
    }

    [Serializable]
    public class SoundControlCommand
    {
        /// <summary>
        /// Owner is the control the command concerns. RefObject names a second control for some
        /// actions, and Position carries the numeric argument.
        /// </summary>
        public SoundControl Owner;
        /// <summary>
        /// This constant becomes the Command name, which is what routes these payloads.
        /// </summary>
        public const string Name = "SoundControlcommand";
        public Actions Action;
        public SoundControl RefObject;
        public double Position;
        public double TotalLength;

        public SoundControlCommand(SoundControl owner)
        {
            this.Owner = owner;
        }

        public enum Actions
        {
            Init,
            Play,
            Record,
            Stop,
            Continue,
            Pause,
            SetSpeed,
            SetPitch,
            SetPosition,
            SetPositionScaled,
            SetPositionScaledRelative,
            SetDecodeForPreview,
            PlayDone,
            StatusUpdate
        };
    }

    [Serializable]
    public class VideoCaptureControl : VideoControl
    {
        private string _DeviceName;

        public string DeviceName { get { return this._DeviceName; } }

        public VideoCaptureControl(Session session, string deviceName)
            : base(session)
        {
            // The capture device name is fixed at construction and exposed read-only.
            this._DeviceName = deviceName;
        }
    }

    [Serializable]
    public class VideoControl : IServerObject, IDisposable, ILocateable
    {
        public Color BackColor;
        [NonSerialized]
        private Session _ServerSession;
        [NonSerialized]
        private UI.Client.ClientSession _ClientSession;
        public int ServerHash;
        private Rectangle _LocationRect;
        /// <summary>
        /// this field should be used by external classes like AVRecorder to pass references to client5s after unserialzed
        /// </summary>
        [NonSerialized]
        public object ServerUserData;

        public void SendCommand(VideoControlCommand command)
        {
            Command cmd = new Command(VideoControlCommand.Name, command);
            // Same routing as the sound control, except a missing session is written to the debug
            // log.
            if (_ServerSession != null)
                _ServerSession.SendToClient(cmd);
            else if (this._ClientSession != null)
                this._ClientSession.SendCommand(cmd, false);
            else
                System.Diagnostics.Debug.WriteLine("videocontrol has no client session info");
        }

        public LocateableFlags LocateableFlag = LocateableFlags.GetLocation;

        public VideoControl(Session session)
        {
            this._ServerSession = session;
            // ServerHash is captured here, before any serialization.
            this.ServerHash = base.GetHashCode();
        }

        public override int GetHashCode()
        {
            return this.ServerHash;
        }

        public override bool Equals(object obj)
        {
            if (obj is VideoControl)
                return this.ServerHash == ((VideoControl)obj).ServerHash;
            // Reference equality is the fallback for objects that are not video controls.
            return base.Equals(obj);
        }

        public override string ToString()
        {
            return this.GetType().Name + "$" + this.ServerHash.ToString();
        }

        public virtual void Dispose()
        {
            // As with the sound control, client copies without a server session do nothing.
            if (this._ServerSession != null)
                this._ServerSession.DisposeServerObject(this);
        }

        #region ILocateable Members

        public virtual Rectangle LocationRect { get { return this._LocationRect; } set { this._LocationRect = value; } }

        public Point Scrollbase { get { return Point.Empty; } set { } }

        public LocateableFlags Flag { get { return this.LocateableFlag; } }

        /// <summary>
        /// A write-only hook for client code to give a deserialized copy its session, so that
        /// SendCommand can reach it.
        /// </summary>
        public UI.Client.ClientSession ClientSession { set { this._ClientSession = value; } }
        #endregion ILocateable Members 
    }

    [Serializable]
    public class VideoControlCommand
    {
        public VideoControl Owner;
        /// <summary>
        /// Lower-case name distinguishes video commands from sound commands when routed.
        /// </summary>
        public const string Name = "videocontrolcommand";
        public Actions Action;
        public VideoControl RefObject;
        public double Position;
        public double TotalLength;

        public VideoControlCommand(VideoControl owner)
        {
            this.Owner = owner;
        }

        public enum Actions
        {
            Init,
            Play,
            Record,
            Stop,
            Continue,
            Pause,
            SetSpeed,
            SetPitch,
            SetPosition,
            SetPositionScaled,
            SetPositionScaledRelative,
            SetDecodeForPreview,
            MarkPosition,
            SetPositionRelativeToMark,
            StatusUpdate,
            SetUpsideDown
        };
    }

    [Serializable]
    public class VideoPlayerControl : VideoControl
    {
        public enum States
        {
            None,
            Playing,
            Finished
        };

        private string _Path;
        public VideoPlayerControl.States State;

        public string Path { get { return this._Path; } }

        public VideoPlayerControl(Session session, string path) : base(session)
        {
            this._Path = path;
            System.Diagnostics.Debug.WriteLine("create new videoplayercontrol " + this.ToString());
        }

        public override string ToString()
        {
            // The media path is appended to the base type$hash text, for logging.
            return base.ToString() + " " + this._Path;
        }

        public void Play()
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.Play });
        }
        public void Continue()
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.Continue });
        }
        public void Pause()
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.Pause });
        }
        public void SetPosition(double position)
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.SetPosition, Position = position });
        }
        public void SetPosition(VideoPlayerControl firstPlayer)
        {
            // This overload sets RefObject to the other player instead of a number, leaving
            // Position at 0.
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.SetPosition, RefObject = firstPlayer});
        }
        public void SetPositionScaled(double position)
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.SetPositionScaled, Position = position });
        }
        public void SetPositionScaledRelative(double position)
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.SetPositionScaledRelative, Position = position });
        }
        public void MarkPosition()
        {
            // MarkPosition and SetPositionRelativeToMark form a pair: the offset in the second is
            // passed with respect to the mark set by the first.
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.MarkPosition });
        }
        public void SetPositionRelativeToMark(double positionOffset)
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.SetPositionRelativeToMark, Position = positionOffset });
        }
        public void SetDecodeForPreview(bool decodeForPreview)
        {
            // The command has no boolean field, so the flag travels in Position as 1 or 0;
            // SetUpsideDown does the same.
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.SetDecodeForPreview, Position = decodeForPreview ? 1 : 0 });
        }
        public void SetUpsideDown(bool upsideDown)
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.SetUpsideDown, Position = upsideDown ? 1 : 0 });
        }
        public void Stop()
        {
            this.SendCommand(new VideoControlCommand(this) { Action = VideoControlCommand.Actions.Stop });
        }
    }
}
