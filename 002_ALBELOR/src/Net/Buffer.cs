/*
 * Keeps a byte array with a sliding window of valid content, given by an offset and a length, so
 * data can be appended after the window and consumed from its front. ReadLine, ReadText and
 * ReadBinary copy bytes out of the window and then call Forward, which moves the offset up. When
 * the length reaches zero, the Length setter resets the offset to 0, so an emptied buffer is
 * reused from the start. Search methods return positions relative to the offset, the form Forward
 * and ReadBinary expect. Collapse, Expand and the Size setter move the content back to index 0.
 */
using System.Text;

namespace ALBELOR.Net;

public class Buffer
{
    byte[] _Bytes;
    int _Offset;
    int _Length;

    public const string NewLine = "\r\n";
    public const string NewLineUnix = "\n";

    public byte[] Bytes => _Bytes;

    /// <summary>
    /// Returns a fresh copy of only the content window; a zero length gives an empty array.
    /// </summary>
    public byte[] Content
    {
        get
        {
            var bytes = new byte[_Length];
            if (_Length > 0)
                Array.Copy(_Bytes, _Offset, bytes, 0, _Length);
            return bytes;
        }
    }

    public byte this[int idx] => _Bytes[_Offset + idx];

    public int Size
    {
        set
        {
            // Setting the current size returns early, so the content is not moved to index 0 in
            // that case; a larger size copies the window to the start of a new array.
            if (Size == value)
                return;
            if (_Length > value)
                throw new Exception($"cannot shrink buffer to {value} cause there is {_Length} bytes inside");
            byte[] bytes = new byte[value];
            if (_Length > 0)
                Array.Copy(_Bytes, _Offset, bytes, 0, _Length);
            _Offset = 0;
            _Bytes = bytes;
        }
        get => _Bytes.Length;
    }

    /// <summary>
    /// Capacity after _Offset
    /// </summary>
    public int Capacity => Size - _Offset;

    public int Offset => _Offset;
    public int AppendOffset => _Offset + _Length;
    public int Length
    {
        get { return _Length; }
        set
        {
            _Length = value;
            if (_Length == 0)
            {
                _Offset = 0;
            }
        }
    }

    /// <summary>
    /// Room left after the content, e.g. Size 1024, offset 100 and length 200 leave 724 bytes to
    /// append into.
    /// </summary>
    public int Free => Size - AppendOffset;

    public Buffer(int size)
    {
        _Bytes = new byte[size];
        _Offset = 0;
        _Length = 0;
    }

    public void Expand(int size)
    {
        if (size < _Bytes.Length)
            return;
        var bytes = new byte[size];
        if (_Length > 0)
            Array.Copy(_Bytes, _Offset, bytes, 0, _Length);
        _Bytes = bytes;
        _Offset = 0;
    }

    /// <summary>
    /// Searches the whole content for CRLF first and falls back to a bare LF only when no CRLF
    /// exists. The line excludes the terminator, e.g. "ab\r\ncd" returns "ab" and leaves offset 4,
    /// length 2. Without any terminator it returns null and consumes nothing.
    /// </summary>
    public string ReadLine()
    {
        var search = NewLineBytes;
        var idx = this.IndexOf(search);
        if (idx < 0)
        {
            search = NewLineUnixBytes;
            idx = this.IndexOf(search);
        }
        if (idx < 0)
            return null;
        var line = Encoding.UTF8.GetString(_Bytes, _Offset, idx);
        Forward(idx + search.Length);
        return line;
    }

    public void Forward(int count)
    {
        _Offset += count;
        Length -= count;
    }

    public string ReadText(int count)
    {
        if (count > _Length)
            count = _Length;
        var line = Encoding.UTF8.GetString(_Bytes, _Offset, count);
        Forward(count);
        return line;
    }

    public string Text => Encoding.UTF8.GetString(_Bytes, _Offset, _Length);

    /// <summary>
    /// With after set, a found match yields the position just past it; -1 is returned unchanged.
    /// </summary>
    public int IndexOfUtf8(string text, bool after = false)
    {
        byte[] search = Encoding.UTF8.GetBytes(text);
        var idx = IndexOf(search);
        if (idx >= 0 && after)
            return idx + search.Length;
        return idx;
    }

    public int RevIndexOfUtf8(string text)
    {
        byte[] search = Encoding.UTF8.GetBytes(text);
        return RevIndexOf(search);
    }

    public int IndexOf(byte[] search)
    {
        var firstByte = search[0];
        int lastCheck = _Offset + _Length - search.Length;
        for (var idx = _Offset; idx <= lastCheck; ++idx)
        {
            if (_Bytes[idx] == firstByte)
                if (IsEqual(idx, search))
                {
                    return idx - _Offset;
                }
        }
        return -1;
    }

    public int RevIndexOf(byte[] search)
    {
        var firstByte = search[0];
        int lastCheck = _Offset + _Length - search.Length;
        for (var idx = lastCheck; idx >= _Offset; --idx)
        {
            if (_Bytes[idx] == firstByte)
                if (IsEqual(idx, search))
                {
                    return idx - _Offset;
                }
        }
        return -1;
    }

    private bool IsEqual(int idx, byte[] compare)
    {
        // Guards the array end; IndexOf's lastCheck already keeps every candidate match inside the
        // content window.
        if (idx + compare.Length > _Bytes.Length)
            return false;
        for (var i = 0; i < compare.Length; ++i)
            if (_Bytes[idx + i] != compare[i])
                return false;
        return true;
    }

    internal byte[] ReadBinary(int len)
    {
        if (len > _Length)
            return null;
        var bytes = new byte[len];
        Array.Copy(_Bytes, _Offset, bytes, 0, len);
        Forward(len);
        return bytes;
    }

    /// <summary>
    /// Copies only as much as fits into the destination's free tail and consumes exactly that many
    /// bytes here, so the rest stays for a later call.
    /// </summary>
    internal void ReadBinary(Buffer destination)
    {
        var len = this._Length;
        var free = destination.Free;
        if (len > free)
            len = free;
        if (len > 0)
        {
            Array.Copy(_Bytes, _Offset, destination._Bytes, destination.AppendOffset, len);
            destination._Length += len;
        }
        Forward(len);
    }

    public int PeekByte()
    {
        if (_Length <= 0)
            return -1;
        return _Bytes[_Offset];
    }

    /// <summary>
    /// Moves the content to the start of the array, raising Free by the old offset without
    /// reallocating.
    /// </summary>
    public void Collapse()
    {
        if (_Offset > 0 && _Length > 0)
            Array.Copy(_Bytes, _Offset, _Bytes, 0, _Length);
        _Offset = 0;
    }

    public override string ToString()
    {
        return $"{_Offset}:{_Length}:{Text}";
    }

    public readonly static byte[] NewLineBytes = new byte[] { 13, 10 };
    public readonly static byte[] NewLineUnixBytes = new byte[] { 10 };
}
