/*
 * Drives a camera through a separate helper process, CanonHost.exe, over a named pipe. Start
 * queues RunPipe on the thread pool and blocks until StartHost has launched the helper and
 * accepted its connection, or has failed. RunPipe then loops reading Int32 message codes and their
 * payloads, raising Error, Picture, Status and WindowHandleChanged. Commands go the other way as
 * bare Int32 codes through SendMessage under LockObject. Reset tears everything down with Close
 * and starts again. It is triggered by a reported host error, a read failure on the current pipe,
 * or a failed TakePicture.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
namespace ALBELOR.Canon
{
    public class Control : IDisposable
    {
        #region boiler plate    

        Process HostProcess;
        NamedPipeServerStream PipeStream;

        const int BufferSize = 0x4000;
        /// <summary>
        /// Serializes pipe writes, setup and teardown. It is also the monitor that Start waits on
        /// and StartHost pulses.
        /// </summary>
        object LockObject = new object();
        /// <summary>
        /// Code of the most recent message read by the receive loop; it is written from the pool
        /// thread.
        /// </summary>
        public Message LastMessage;
        BinaryReader Reader;
        BinaryWriter Writer;
        long _HostWindowHandle;

        public Control()
        {              
        }

        /// <summary>
        /// When true, StartHost sends Open as soon as the helper connects, including after every
        /// Reset.
        /// </summary>
        public bool AutoOpenSession = true;
        /// <summary>
        /// Set only by CameraConnected (true) and CameraDisconnected (false) messages.
        /// </summary>
        public bool CameraReady = false;

        public void Start()
        {
            lock (LockObject)
            {
                // A second Start while the pipe runs returns at once without launching another
                // helper.
                if (!PipeRunning)
                {
                    PipeRunning = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(RunPipe));
                    // Releases the lock while waiting, which lets StartHost's finally block, and
                    // its Open send, take it. Returns once setup has succeeded or failed.
                    System.Threading.Monitor.Wait(LockObject);
                }
            }
        }

        public void Open()
        {
            SendMessage(Message.Open);
        }

        /// <summary>
        /// Cleared by Close; the receive loop checks it before each read.
        /// </summary>
        bool PipeRunning = false;
        public void RunPipe(object a)
        {
            try
            {
                StartHost();
            }
            catch (Exception x)
            {
                var s = "canon control runpipe error: " + x.ToString();
                Debug.WriteLine(s);
                if (Error != null)
                {
                    Error(s);
                }
                // Close clears PipeRunning, so the loop below is skipped and this thread ends
                // after logging that the pipe stopped.
                Close();
            }

            // Kept so the catch below can tell whether a newer pipe has replaced this one.
            var pipe = PipeStream;
            try
            {
                while (PipeRunning)
                {
                    // Each message starts with an Int32 code; its payload, if any, depends on the
                    // code.
                    var message = (Message)Reader.ReadInt32();
                    LastMessage = message;
                    switch (message)
                    {
                        case Message.Error:
                            var text = Reader.ReadString();
                            Debug.WriteLine("canon control error: " + text);
                            if (Error != null)
                            {
                                Error(text);
                            }
                            // Reset runs on this thread and starts a fresh receive loop, so this
                            // one returns instead of reading from the disposed pipe.
                            Reset();
                            return;
                        case Message.Picture:
                            var filename = Reader.ReadString();
                            // The payload is a length-prefixed string, an Int32 byte count, then
                            // that many bytes. For example, a count of 5000 reads 5000 bytes, or
                            // fewer if the stream ends first.
                            var length = Reader.ReadInt32();
                            var bytes = Reader.ReadBytes(length);
                            if (Picture != null)
                            {
                                Picture(new PictureInfo { FileName = filename, Data = bytes});
                            }
                            break;
                        case Message.CameraConnected:
                        case Message.CameraDisconnected:
                        case Message.CameraAdded:
                        case Message.CameraShutdown:
                        case Message.DeviceBusy:
                            // Only these two codes change CameraReady; all five are forwarded to
                            // Status.
                            if (message == Message.CameraConnected || message == Message.CameraDisconnected)
                            {
                                CameraReady = message == Message.CameraConnected;
                            }
                            Debug.WriteLine("canon control status " + message.ToString());
                            if (Status != null)
                            {
                                Status(message); 
                            }
                            break;
                        case Message.WindowHandle:
                            // The setter raises WindowHandleChanged only when the value differs
                            // from the stored one.
                            HostWindowHandle = Reader.ReadInt64();
                            Debug.WriteLine("canon control host sent handle " + HostWindowHandle.ToString());
                            break;
                    };
                }
                Debug.WriteLine("canon control pipe stopped");
            }
            catch (Exception x)
            {
                Debug.WriteLine("canon control receive pipe error: " + x.Message);
                // After Close has cleared PipeRunning, or a newer pipe has replaced this one, a
                // read failure is expected and does not trigger a restart.
                if (PipeRunning && pipe == PipeStream) { Reset(); }
            }
        }

        private void StartHost()
        {
            try
            {
                var token = Guid.NewGuid().ToString();
                // A fresh GUID names the pipe for each launch and is passed to the helper as its
                // only argument. The server allows one instance in byte mode.
                PipeStream = new NamedPipeServerStream(token, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.WriteThrough | PipeOptions.Asynchronous);
                HostProcess = new Process();
                var info = HostProcess.StartInfo;
                info.FileName = "CanonHost.exe";
                info.Arguments = token;
                info.UseShellExecute = false;
                HostProcess.Start();
                // Blocks until the helper connects, or throws if the helper exits first.
                var connecting = PipeStream.BeginWaitForConnection(null, null);
                // Polls every 500 ms. For example, a helper that exits after 1.2 s is noticed on
                // the third check, and the IOException reaches RunPipe's catch.
                while (!connecting.AsyncWaitHandle.WaitOne(500))
                {
                    if (HostProcess.HasExited)
                    {
                        throw new IOException("canon host exited before connecting");
                    }
                }
                PipeStream.EndWaitForConnection(connecting);
                Reader = new BinaryReader(PipeStream);
                Writer = new BinaryWriter(PipeStream);
                // Open goes through SendMessage, which needs LockObject; this works because
                // Start's Monitor.Wait has released it.
                if (AutoOpenSession) { Open(); }
            }
            finally
            {
                lock (LockObject)
                {
                    // Wakes Start in both the success and failure cases, so Start returns once
                    // setup ends either way.
                    Monitor.Pulse(LockObject);
                }
            }
        }

        /// <summary>
        /// These events are raised on the pool thread that runs RunPipe, not on the caller's
        /// thread.
        /// </summary>
        public event Action<string> Error;
        public event Action<PictureInfo> Picture;
        public event Action<Message> Status;
        public event Action<long> WindowHandleChanged;

        #endregion

        public void SwitchTestMode()
        {
            SendMessage(Message.SwitchTestMode);
        }

        public void StartLiveView()
        {
            SendMessage(Message.StartLiveView);
        }

        public void StopLiveView()
        {
            SendMessage(Message.StopLiveView);
        }

        /// <summary>
        /// Unlike the other commands, a failed send here is logged and answered with Reset rather
        /// than thrown to the caller.
        /// </summary>
        public void TakePicture()
        {
            try
            {
                SendMessage(Message.TakePicture);
            }
            catch(Exception x)
            {
                Debug.WriteLine("canon control error: " + x.Message);
                Reset();
            }
        }

        /// <summary>
        /// Writes the code as an Int32 and flushes. It throws if Writer is null, for example before
        /// Start or after Close, or if the pipe is broken.
        /// </summary>
        private void SendMessage(Message msg)
        {
            lock (LockObject)
            {
                Writer.Write((int)msg);
                Writer.Flush();
            }
        }

        /// <summary>
        /// Close then Start: kills the helper, drops the pipe, launches a new helper and blocks
        /// until it connects.
        /// </summary>
        public void Reset()
        {
            Debug.WriteLine("canon control reset");
            Close();
            Start();
        }

        public void Close()
        {
            lock (LockObject)
            {
                if (PipeRunning)
                {
                    PipeRunning = false;
                }
                try
                {
                    // Tells the helper to close before the pipe is dropped. Any failure, such as
                    // having no connected pipe, is only logged so teardown continues.
                    SendMessage(Message.Close);
                }
                catch(Exception x)
                {
                    Debug.WriteLine("canon control send close to host: " + x.Message);
                }
                if (PipeStream != null)
                {
                    try
                    {
                        // With the reader cleared and the stream disposed, the receive loop fails
                        // on its next read. Because PipeRunning is already false, it exits without
                        // calling Reset.
                        Reader = null;
                        Writer = null;
                        PipeStream.Dispose();
                    }
                    catch(Exception x)
                    {
                        Debug.WriteLine("canon control close pipe: " + x.Message);
                    }
                    PipeStream = null;
                }
                if (HostProcess != null)
                {
                    // The helper is treated as exited if the check itself throws, so Kill is then
                    // skipped.
                    var exited = true;
                    try
                    {
                        exited = HostProcess.HasExited;
                    }
                    catch(Exception x)
                    {
                        Debug.WriteLine("canon control exited: " + x.Message);
                    }
                    if (!exited)
                    {
                        try
                        {
                            HostProcess.Kill();
                        }
                        catch(Exception x)
                        {
                            Debug.WriteLine("canon control kill: " + x.Message);
                        }
                    }
                    HostProcess = null;
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Close();
        }

        #endregion

        public long HostWindowHandle
        {
            get
            {
                return _HostWindowHandle;
            }
            private set
            {
                // Repeated identical handles raise no event.
                if (_HostWindowHandle != value)
                {
                    _HostWindowHandle = value;
                    if (WindowHandleChanged != null)
                    {
                        WindowHandleChanged(value);
                    }
                }
            }
        }
    }
}
