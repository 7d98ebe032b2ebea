#if NETFRAMEWORK
namespace System.Reflection.Metadata
{
    /// <summary>
    /// .NET Framework lacks the attribute that registers a hot reload handler; hot reload finds it
    /// by its full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class MetadataUpdateHandlerAttribute(Type handlerType) : Attribute
    {
        public Type HandlerType { get; } = handlerType;
    }
}
#endif
