// Stand-in for CanonHost.exe: the helper program that ALBELOR.Canon.Control starts as
// "CanonHost.exe <pipe name>". The real one drives a Canon camera through the Canon EDSDK on Windows;
// this one plays a camera that is always there. It joins the named pipe and answers each command
// (an int32 message code) with the messages Control reads:
//   on connect     CameraAdded
//   Open           CameraConnected
//   TakePicture    writes a small JPEG (IMG_0001.JPG, ...) into $CANONHOST_PICTURES (default
//                  <temp>/CanonHost) and sends Picture: file name (string), length (int32), bytes
//                  (before Open it sends DeviceBusy instead)
//   StartLiveView  WindowHandle (int64): a made-up handle of the live view window
//   StopLiveView   WindowHandle 0
//   SwitchTestMode (nothing)
//   Close          ends the program (so does the end of the pipe)
using System.IO.Pipes;
using ALBELOR.Canon;

internal static class Program
{
    // an 8x8 pixel JPEG
    private const string PictureBase64 = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/2wBDARESEhgVGC8aGi9jQjhCY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2NjY2P/wAARCAAIAAgDASIAAhEBAxEB/8QAFQABAQAAAAAAAAAAAAAAAAAAAAT/xAAUEAEAAAAAAAAAAAAAAAAAAAAA/8QAFAEBAAAAAAAAAAAAAAAAAAAABf/EABQRAQAAAAAAAAAAAAAAAAAAAAD/2gAMAwEAAhEDEQA/AJgCop//2Q==";

    private const long LiveViewWindowHandle = 0x1F2E3D;

    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: CanonHost.exe <pipe name>");
            return 2;
        }
        string folder = Environment.GetEnvironmentVariable("CANONHOST_PICTURES");
        if (string.IsNullOrEmpty(folder))
            folder = Path.Combine(Path.GetTempPath(), "CanonHost");
        using var pipe = new NamedPipeClientStream(".", args[0], PipeDirection.InOut);
        pipe.Connect(10000);
        var reader = new BinaryReader(pipe);
        var writer = new BinaryWriter(pipe);
        bool open = false;
        int pictures = 0;
        try
        {
            Send(writer, Message.CameraAdded);
            while (true)
            {
                var message = (Message)reader.ReadInt32();
                switch (message)
                {
                    case Message.Open:
                        open = true;
                        Send(writer, Message.CameraConnected);
                        break;
                    case Message.TakePicture:
                        if (!open)
                        {
                            Send(writer, Message.DeviceBusy);
                            break;
                        }
                        Directory.CreateDirectory(folder);
                        var bytes = Convert.FromBase64String(PictureBase64);
                        var file = Path.Combine(folder, $"IMG_{++pictures:0000}.JPG");
                        File.WriteAllBytes(file, bytes);
                        writer.Write((int)Message.Picture);
                        writer.Write(file);
                        writer.Write(bytes.Length);
                        writer.Write(bytes);
                        writer.Flush();
                        break;
                    case Message.StartLiveView:
                        writer.Write((int)Message.WindowHandle);
                        writer.Write(LiveViewWindowHandle);
                        writer.Flush();
                        break;
                    case Message.StopLiveView:
                        writer.Write((int)Message.WindowHandle);
                        writer.Write(0L);
                        writer.Flush();
                        break;
                    case Message.Close:
                        return 0;
                }
            }
        }
        catch (EndOfStreamException)
        {
        }
        catch (IOException)
        {
        }
        return 0;
    }

    private static void Send(BinaryWriter writer, Message message)
    {
        writer.Write((int)message);
        writer.Flush();
    }
}
