using System;
using System.Resources;

using ALBELOR.Sys;

namespace ALBELOR.UI.Manager 
{
	/// <summary>
	/// Contract the UI manager uses to resolve, read and write bound values and route commands
	/// through a controller tree.
	/// </summary>
	public interface IController {
		ISession Session { get; set; }
		/// <summary>
		/// Implementations return a sentinel rather than null when a name cannot be resolved; see
		/// Controller.GetValue.
		/// </summary>
		object GetValue(object obj, String name);
		Type GetValueType(object obj, String name);
		object SetValue(object obj, String name, object val);

		bool Closed { get; }

		bool OnCommand(Command cmd);

		void Close();

        /// <summary>
        /// Read-only here; only Controller exposes a setter.
        /// </summary>
        IController Parent { get; }

		void Validate();

        /// <summary>
        /// While non-zero, a pool worker started with that timeout is still running.
        /// </summary>
        int RefreshTimeout { get; set; }
        Languages ContentLanguage { get; }
	}

}

// the compiler makes its own Embedded/Nullable attributes; these stay out of the build
#if OWN_COMPILER_ATTRIBUTES
namespace Microsoft.CodeAnalysis
{

    /// Needed to enable nullable types in C#8 with legacy runtime
    [System.Runtime.CompilerServices.CompilerGenerated]
    [AttributeUsage(AttributeTargets.Module | AttributeTargets.ReturnValue | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.GenericParameter, AllowMultiple = true)]
    internal sealed class EmbeddedAttribute : Attribute { }
}

// Needed to get this working in .net core 3.0 with legacy .net runtime
// see https://github.com/dotnet/roslyn/issues/44061
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    [CompilerGenerated]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type position, in order.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// One byte covering the whole type.
        /// </summary>
        public NullableAttribute(byte a) => NullableFlags = new byte[] { a };

        public NullableAttribute(byte[] a) => NullableFlags = a;
    }

    /// <summary>
    /// Default nullability for members of the annotated scope, so each member does not need its own
    /// attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    [CompilerGenerated]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte a) => Flag = a;
    }
}
#endif
