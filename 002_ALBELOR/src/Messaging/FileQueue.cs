using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ALBELOR.Sys;
#nullable enable
namespace ALBELOR.Messaging;

/// <summary>
/// File based queue: each message is one json file in queue, written via temp and moved to
/// done/&lt;yyyyMM&gt;/&lt;yyyyMMdd&gt; once handled or acknowledged.
/// </summary>
public class FileQueue : IQueue, IDisposable, IMessageStoreByDate
{
	public readonly string BaseDir;
	public int PollInterval = 1000; // every second
	public bool DebugOutput = true;

	private Dictionary<Type, Func<object, bool>> Handler = new Dictionary<Type, Func<object, bool>>();
	private object LockObject = new object();
	private ISerializer Serializer;
	private readonly string QueueDir;
	private readonly string TempDir;
	private readonly string DoneDir;
	private const string FileExtension = ".json";
	private const string TempFileExtension = ".tmp";
	private bool Running;

	public FileQueue( ISerializer serializer, string baseDir)
	{
		BaseDir = Path.GetFullPath( baseDir);
		QueueDir = CreateDir( "queue");
		TempDir = CreateDir( "temp");
		DoneDir = CreateDir( "done");
		Serializer = serializer;
	}

	private string CreateDir(string name)
	{
		var dir = Path.Combine( BaseDir, name);
		if (!Directory.Exists( dir)) Directory.CreateDirectory( dir);
		return dir;
	}

	/// <summary>
	/// Folders are keyed by the first six digits (year and month), then the first eight (full day)
	/// of the timestamp. Calling this creates the folder, so reading a day with no messages leaves
	/// an empty folder.
	/// </summary>
	string GetDoneDirForDate( DateTime date)
	{
		var dateString = date.ToString( "yyyyMMddHHmm");
		var year = dateString.Substring( 0, 6);
		var day = dateString.Substring( 0, 8);
		var dir = Path.Combine( DoneDir, year, day);
		if (!Directory.Exists( dir)) Directory.CreateDirectory( dir);
		return dir;
	}

	public string GetQueueFilePath(Message message) => Path.Combine( QueueDir, GetFileName( message));
	public string GetFileName(Message message) => message.ID.CompactString() + FileExtension;

	/// <summary>
	/// send a message on this queue
	/// to send something that's not a message, use Send()
	/// </summary>
	public void SendMessage(Message message)
	{
		var queueFilePath = GetQueueFilePath( message);
		var tempFilePath = Path.Combine( TempDir, Path.GetFileName( queueFilePath));
		var json = Serializer.Serialize( message);
		// The file is written in temp and only then moved into queue, so the reader never loads a
		// half written file. File.Move throws if the target exists, so sending the same ID twice
		// fails.
		File.WriteAllText( tempFilePath, json);
		File.Move( tempFilePath, queueFilePath);
	}

	/// <summary>
	/// shortcut to send an object
	/// to send a full message, use SendMessage()
	/// </summary>
	public void Send(object obj) => SendMessage( new Message( obj));


	/// <summary>
	/// subscribe a handler to messages with the data type T
	/// </summary>
	public void Subscribe<T>( Func<T, bool> handler)
	{
		lock( LockObject)
		{
			// A second subscription for the same T throws. Lookup uses the exact runtime type, so
			// handlers for base types or interfaces never match.
			Handler.Add( typeof(T), (obj) => handler( (T)obj));
			// The reader thread is started only by the first subscription. The lock keeps two
			// subscribers from starting two readers.
			if (!Running)
			{
				Running = true;
				Tools.StartBackgroundThread( "ReaderLoop", ReaderLoop);
			}
		}
	}

	Message Load( string filePath)
	{
		if (DebugOutput) Trace.WriteLine( "load " + filePath);
		var json = File.ReadAllText( filePath);
		var msg = Serializer.Deserialize<Message>( json);
		return msg;
	}

	/// <summary>
	/// A file that can't be read or parsed yields null and stays in queue, so it is tried again on
	/// every poll.
	/// </summary>
	Message? TryLoad( string filePath)
	{
		try
		{
			return Load( filePath);
		} catch(Exception ex)
		{
			Trace.WriteLine( "error loading " + filePath + ": " + ex.ToString());
			return null;
		}
	}

	public IEnumerable<Message> GetMessages(DateTime date) => GetMessagesFromFolder( GetDoneDirForDate( date));
	IEnumerable<Message> GetMessagesFromFolder(string dir) => Directory.GetFiles( dir).Select( TryLoad).OfType<Message>();

	/// <summary>
	/// reads the queue directory and tries to find a handler for the JSON messages and deserialized objects
	/// </summary>
	void ReaderLoop()
	{
		while (Running)
		{
			try
			{
				// load all the messages in the queue that we find
				var fileEvents = Directory.GetFiles( QueueDir)
					.Select( path => new { Path = path, Message = TryLoad( path) })
					.Where( e => e.Message != null)
					// ensure order from oldest to newest
					.OrderBy(e=>e.Message!.Created)
					.ToArray();
				// for each message
				foreach(var e in fileEvents)
				{
					var m = e.Message!;
					var data = m.Data;
					// If the handler returns false, the file stays and is offered again on the
					// next poll, oldest first.
					if (Handle( data))
					{
						// move the handled message to the done folder
						var movedFilePath = Path.Combine( GetDoneDirForDate( m.Created), Path.GetFileName( e.Path));
						if (DebugOutput) Trace.WriteLine( "move " + e.Path + " => " + movedFilePath);
						File.Move( e.Path, movedFilePath);
					}
				}
			} catch(Exception ex)
			{
				Trace.WriteLine( "error handling messages from " + BaseDir +": "+ex.ToString());
			}
			Thread.Sleep( PollInterval);
		}
		// Wakes Dispose, which waits on the lock until the loop has exited.
		lock( LockObject)
			Monitor.Pulse( LockObject);
	}

	bool Handle(object data)
	{
		var type = data.GetType();
		// Types without a handler count as handled and go to done, so they are not retried.
		if (!Handler.TryGetValue( type, out var handler)) return true; // no handler registered => acknowledge!
		return handler( data);
	}

	#region IDisposable

	bool disposedValue;
	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				// tell reader to stop
				lock (LockObject)
				{
					if (Running)
					{
						Running = false;

						// wait for reader to stop
						Monitor.Wait( LockObject);
					}
				}
			}

			disposedValue = true;
		}
	}

	public void Dispose()
	{
		// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
		Dispose(disposing: true);
	}
	#endregion

	/// <summary>
	/// Blocks until the queue holds a message. The cached list is reloaded only when empty, so
	/// repeated calls return the same oldest message until it is acknowledged.
	/// </summary>
	public Message Peek()
	{
		while ((WaitingMessages?.Count ?? 0) == 0)
		{
			WaitingMessages = GetMessagesFromFolder( QueueDir)
				.OrderBy( m => m.Created)
				.ToList();
			if (WaitingMessages.Count == 0) Thread.Sleep( PeekInterval);
		}
		return WaitingMessages[ 0];
	}
	public void Acknowledge(Message message)
	{
		if (message == null) return;
		var queueFilePath = GetQueueFilePath( message);
		var destFilePath = Path.Combine( GetDoneDirForDate( message.Created), Path.GetFileName( queueFilePath));
		if (DebugOutput) Trace.WriteLine( "move " + queueFilePath + " => " + destFilePath);
		File.Move( queueFilePath, destFilePath);
		// Removal uses reference equality, so only the instance returned by Peek leaves the cache.
		WaitingMessages?.Remove( message);
	}

	public void Acknowledge(MessageAck ack)
	{
		// Only messages cached by Peek can be found. An unknown ID gives null, which the overload
		// above ignores.
		var msg = WaitingMessages.FirstOrDefault( m => m.ID == ack.ID);
		Acknowledge( msg);
	}

	List<Message> WaitingMessages;

	public int PeekInterval = 1000;
}
