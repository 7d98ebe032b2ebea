using System;
#nullable enable
namespace ALBELOR.Messaging;


/// <summary>
/// Carries only the ID, which is enough to find the message to acknowledge.
/// </summary>
public class MessageAck
{
	public Guid ID;

	public MessageAck(Message msg)
	{
		this.ID = msg.ID;
	}
}

/// <summary>
/// a message for a queue
/// </summary>
public class Message
{
	/// <summary>
	/// just some unique ID for tracking messages
	/// </summary>
	public Guid ID;

	/// <summary>
	/// when was this message created
	/// </summary>
	public DateTime Created;

	/// <summary>
	/// the actual data of the message
	/// of a main format that C# can understand
	/// </summary>
	public object Data;

	public Message(object data)
	{
		// The ID names the queue file, and Created (UTC) picks the done folder and the delivery
		// order.
		ID = Guid.NewGuid();
		Created = DateTime.UtcNow;
		Data = data;
	}

	public override string ToString() => $"message {ID} {Created} {Data.GetType().Name}";
}
