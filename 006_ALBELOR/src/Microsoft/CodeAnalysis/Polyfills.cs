/*
 * Declares internal, sealed attribute types under the Microsoft.CodeAnalysis and
 * System.Runtime.CompilerServices namespaces so these names resolve inside this assembly; each
 * type only keeps its constructor arguments in readonly fields.
 */
using System;

namespace Microsoft.CodeAnalysis {
	sealed class EmbeddedAttribute : Attribute { }
}

namespace System.Runtime.CompilerServices {
	using System;

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
	sealed class NullableAttribute : Attribute {
		public readonly byte[] NullableFlags;

		/// <summary>
		/// The single-byte overload wraps its value in a one-element array, so NullableFlags always
		/// has array form; for example, 1 becomes {1}.
		/// </summary>
		public NullableAttribute(byte a) => NullableFlags = new byte[] {a};

		public NullableAttribute(byte[] a) => NullableFlags = a;
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	sealed class NullableContextAttribute : Attribute {
		public readonly byte Flag;

		public NullableContextAttribute(byte a) => Flag = a;
	}
}
