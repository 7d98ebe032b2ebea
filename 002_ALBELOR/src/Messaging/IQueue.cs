using System;
using System.Collections.Generic;
#nullable enable
namespace ALBELOR.Messaging;

/// <summary>
/// Gives access to messages already handled, grouped by their creation date.
/// </summary>
public interface IMessageStoreByDate
{
    IEnumerable<Message> GetMessages(DateTime date);
}


public interface IQueue
{
	/// <summary>
	/// send a full message on this queue
	/// </summary>
	void SendMessage(Message msg);

	/// <summary>
	/// shortcut to send any object as a message
	/// </summary>
	void Send(object obj);

	/// <summary>
	/// subscribe a handler to messages with the data type T
	/// </summary>
	void Subscribe<T>(Func<T, bool> handler);
	/// <summary>
	/// Marks a message returned by Peek as done and removes it from the queue.
	/// </summary>
	void Acknowledge(MessageAck ack);
    void Acknowledge(Message msg);
    Message Peek();
}
