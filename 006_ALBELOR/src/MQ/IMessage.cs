namespace ALBELOR.MQ
{
    /// <summary>
    /// Marks a message; published as IMessage it reaches the subscribers of its runtime type.
    /// </summary>
    public interface IMessage
    {
    }

    /// <summary>
    /// Marks a command, which the bus hands to exactly one handler (Send).
    /// </summary>
    public interface ICommand
    {
    }
}
