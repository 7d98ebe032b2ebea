/*
 * Pairs a node with an integer position, as used for the focus and anchor of
 * UIContext.SetSelection. Being a record struct, it compares by both members.
 */
using System;

#nullable enable

namespace ALBELOR.UI.React
{
	public record struct VNodePos : IEquatable< VNodePos >
	{
		public VNodePos( VNode Node , int Pos = 0 )
		{
			this.Node = Node;
			this.Pos = Pos;
		}

		public VNode Node { get; set; }

		public int Pos { get; set; }

		public readonly void Deconstruct( out VNode Node, out int Pos )
		{
			Node = this.Node;
			Pos = this.Pos;
		}
	}
}
