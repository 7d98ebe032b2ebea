/*
 * Supplies the IMimeContent implementations that HttpResponse.AddMimeContent consumes. MimeContent
 * carries its bytes in memory. SimpleFileStream, VideoFileStream and ZipFileStream return null
 * Bytes and open a new read stream on each Stream access; AddMimeContent takes that stream for
 * range handling, and HttpResponse.StreamTo disposes it after copying. SlowFileStream is a
 * FileStream whose reads are throttled by a delay and a size cap.
 */
using System;
using System.IO;

namespace ALBELOR.Net;

public class MimeContent : IMimeContent
{
    public bool ShowInBrowser { get; set; }

    /// <summary>
    /// Fixed to the same date as HttpResponse.ExpiresUnlimited.
    /// </summary>
    public DateTime Expires { get; } = new(2100, 1, 1);

    public MimeContent(byte[] bytes, string mimetype, string saveasname)
    {
        Bytes = bytes;
        SaveAsName = saveasname;
        MimeType = mimetype;
    }

    /// <summary>
    /// The MIME type is looked up from the save-as name.
    /// </summary>
    public MimeContent(byte[] bytes, string saveasname) : this(bytes, MimeTypeMapper.GetMimeType(saveasname), saveasname) 
    { }

    public string MimeType { get; }

    public byte[] Bytes { get; }

    public string SaveAsName { get; }

    public bool SetContentDisposition { get; set; }

    /// <summary>
    /// A shared instance with no bytes; SetContentDisposition stays false.
    /// </summary>
    public static MimeContent Empty = new(Array.Empty<byte>(), HttpResponse.Header.ContentTypeApplicationOctetStream, "empty");
}

public class VideoFileStream : SimpleFileStream
{
    public VideoFileStream(string path, string saveasname) : base(path, saveasname) { }

    /// <summary>
    /// Reports video/mp4 whatever the file name is.
    /// </summary>
    public override string MimeType => "video/mp4";
}

public class SimpleFileStream : IMimeStreamContent
{
    private readonly string _Path;
    private readonly string _SaveAsName;

    public SimpleFileStream(string path, string saveAsName = null)
    {
        _Path = path;
        // Falls back to the file name part of the path.
        _SaveAsName = saveAsName ?? Path.GetFileName(path);
    }

    public virtual string MimeType => MimeTypeMapper.GetMimeType(_SaveAsName);

    public byte[] Bytes => null;

    public DateTime Expires => HttpResponse.ExpiresUnlimited;

    public string SaveAsName => _SaveAsName;

    public bool ShowInBrowser { get; set; }

    /// <summary>
    /// Each read of this property opens a new handle that the caller must dispose. The share flags
    /// let other processes write or delete the file while it is being read.
    /// </summary>
    public Stream Stream => new FileStream(_Path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);

    public bool SetContentDisposition { get; set; }

    public void StreamTo(Stream stream)
    {

    }
}

public class ZipFileStream : IMimeStreamContent
{
    public const string ZipMimeType = "application/zip";

    private readonly string _Path;
    private readonly string _SaveAsName;

    public ZipFileStream(string path, string saveasname)
    {
        _Path = path;
        _SaveAsName = saveasname;
    }

    public string MimeType => ZipMimeType;

    public byte[] Bytes => null;

    public DateTime Expires => HttpResponse.ExpiresUnlimited;

    public string SaveAsName => _SaveAsName;

    public bool ShowInBrowser { get; set; }

    /// <summary>
    /// Opens a new read handle on each access.
    /// </summary>
    public Stream Stream => File.OpenRead(_Path);

    public bool SetContentDisposition { get; set; }

    public void StreamTo(Stream stream)
    {

    }
}

public class SlowFileStream : FileStream
{
    public SlowFileStream(string path) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read)
    {
    }

    /// <summary>
    /// Each read sleeps 50 ms and returns at most 65536 bytes, which limits throughput to about 1.3
    /// MB per second.
    /// </summary>
    public override int Read(byte[] array, int offset, int count)
    {
        count = Delay(count);
        return base.Read(array, offset, count);
    }

    public override IAsyncResult BeginRead(byte[] array, int offset, int numBytes, AsyncCallback userCallback, object stateObject)
    {
        numBytes = Delay(numBytes);
        return base.BeginRead(array, offset, numBytes, userCallback, stateObject);
    }

    /// <summary>
    /// Shared by Read and BeginRead: blocks the calling thread, then returns the count capped at
    /// 65536.
    /// </summary>
    private static int Delay(int numBytes)
    {
        System.Threading.Thread.Sleep(50);
        const int maxFilestreaming = 65536;
        if (numBytes > maxFilestreaming) numBytes = maxFilestreaming;
        return numBytes;
    }
}
