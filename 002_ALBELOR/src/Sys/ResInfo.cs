using System;
using System.IO;

#nullable enable

namespace ALBELOR.Sys;

/// <summary>
/// Owns the stream, disposing it with the instance; Length is stored as given.
/// </summary>
public class ResInfo(Stream? stream, string path, long length) : IDisposable {
	public Stream Stream = stream;
	public string Path = path;
	public long Length = length;

	public void Dispose() {
		if (Stream != null) Stream.Dispose();
	}
}
