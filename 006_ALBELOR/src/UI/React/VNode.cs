/*
 * A virtual DOM node holds an element's type, children, text, style, input settings and event
 * handlers. The fluent With methods set a field and return the node so calls can be chained. The
 * input-related ones (variant, mode, rule, auto-capitalization) pass down through the children
 * when the node is not an Input. Tracked constructors take a sequential NodeID from a static
 * counter, which lets BreakOn and ProcessBreakOn record stack traces when chosen IDs are created
 * again. Convert and ConvertObject turn text typed into a field into typed values, and
 * HandleTextChanged sends changed input text to the Setter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ALBELOR.Sys;
using ALBELOR.UI.Manager;
using System.Collections;

#nullable enable

namespace ALBELOR.UI.React
{
	public class VNode
	{
		public Rect Rect;
		public string? CustomStyle;
		public string? CustomAttributes;
		public string? CustomTag;
		public NodeAnimation Animation;
		public VNode[]? Children;
		public object? Key;
		public object? Meta;
		public object? DOMParentKey;

		public VNodeType NodeType;

		internal InputVariants InputVariant;
		internal string? Placeholder;
		internal AutoCapitalization AutoCapitalize;
		public FocusModes FocusMode;

		public enum InputVariants
		{
			None     = 0,
			Multiline,
			Password,
			EMail,
			Url,
			Tel,
			Date,
			Number
		}

		public string? Tooltip;

		public enum AutoCapitalization
		{
			Default    = 0,
			Off        = 1,
			/// <summary>
			/// None is an alias of Off (1) and Sentences is an alias of On (2), so each pair shares
			/// one value.
			/// </summary>
			None       = Off,
			On         = 2,
			Sentences  = On,
			Words      = 3,
			Characters = 4,
		}

		public enum FocusModes
		{
			None = 0,
			Self,
			Child,
			Primary
		}

		public JSFunc? RegisterJS;
		public Func< string >? RunJS;

		public string? Text;
		public string? Data;
		public string? Rule;
		public string? Value;
		public object? Object;
		/// <summary>
		/// The field is typed object so it can hold any of four delegate shapes: Action,
		/// Func&lt;CommandAction&gt;, Action&lt;KeyInfo&gt; or Func&lt;KeyInfo, CommandAction&gt;,
		/// one for each WithOnClick and WithExtendedClick overload.
		/// </summary>
		public object? OnClick;
		public Action<KeyInfo>? OnKey;
		public Action? OnDoubleClick;
		public InputMode InputMode;
		public Func<bool>? OnFocusIn;
		public Func<bool>? OnFocusOut;
		public Action<string?>? OnData;
		public string? Id;

		internal int Version;
		/// <summary>
		/// The counter is shared by every node and is advanced in Track. ResetID sets it back to 0,
		/// so the next tracked node gets ID 1 again.
		/// </summary>
		private static int LastNodeID = 0;
		/// <summary>
		/// These are the IDs still awaited. Track removes each one when it is hit and sets the
		/// field to null once the set is empty.
		/// </summary>
		private static HashSet<int>? BreakOnIDs;
		/// <summary>
		/// This is a one-shot flag: it is cleared at the first armed ID that is hit, so the
		/// debugger stops only once.
		/// </summary>
		private static bool BreakIntoDebugger = false;
		internal int NodeID;
		public Style? Style;
		static List<NodeTrace>? TraceList;


		internal Func<WantedEvent, bool>? ListenOnEvent;
		internal JSFunc? OnKeyFilter;

		public Action<string?>? Setter;
		public PropertyConverter? Converter;
		/// <summary>
		/// The default combines AutoPlay and Controls, which gives the value 3.
		/// </summary>
		public VideoFlags VideoFlag = VideoFlags.AutoPlay | VideoFlags.Controls;
		public int Index;
		public DragInfo? Drag;
		public Action<DragContext, DragAction, VNode>? OnDrag;
		public Func<object> OnContent;

		/// <summary>
		/// The base node does nothing here; subclasses that carry state components supply the
		/// behaviour.
		/// </summary>
		protected internal virtual void InstantiateOrReuseStateComponentOnVNode( VNode previousNode ){}

		/// <summary>
		/// Make it easier to construct Text nodes
		/// </summary>
		/// <param name="text"></param>
		public static implicit operator VNode?( string? text )
		{
			// A null string becomes a null child rather than an empty text node.
			if ( text is null )
				return null;
			return new VNode( VNodeType.RawText ) { Text = text };
		}

		/// <summary>
		/// Make it easier to construct Text nodes
		/// </summary>
		/// <param name="text"></param>
		public static implicit operator VNode?( InternationalString? text )
		{
			if ( text is null )
				return null;
			return new VNode( VNodeType.RawText ) { Text = text };
		}

		public VNode WithOnFocusIn( Func<bool> onFocusIn )
		{
			OnFocusIn = onFocusIn;
			return this;
		}

		public VNode WithOnFocusOut( Func<bool> onFocusOut )
		{
			OnFocusOut = onFocusOut;
			return this;
		}

		public VNode WithOnContent( Func< object > content )
		{
			OnContent = content;
			return this;
		}


		public VNode WithOnData( Action<string?> action )
		{
			OnData = action;
			return this;
		}

		public string? DebugInfo;
		public NodeRect DOMRect;
		internal VNode? Successor;

		public override string ToString()
		{
			// The dollar sign before Text is printed literally, so a text node with no children
			// shows as "RawText[] $hi".
			return $"{NodeType}[{Children?.Length}] ${Text}";
		}

		public VNode WithRegisterJS( JSFunc jsfunc )
		{
			RegisterJS = jsfunc;
			return this;
		}

		public VNode WithRunJS( Func< string> code )
		{
			RunJS = code;
			return this;
		}

		public string? ClassName => Style?.ToString();

		public VNode WithOnClick( Action action )
		{
			OnClick = action;
			return this;
		}

		public VNode WithOnClick( Func<CommandAction> action )
		{
			OnClick = action;
			return this;
		}

		public VNode WithExtendedClick( Action<KeyInfo> action )
		{
			OnClick = action;
			return this;
		}

		public VNode WithExtendedClick( Func<KeyInfo, CommandAction> action )
		{
			OnClick = action;
			return this;
		}

		public VNode WithId( string id )
		{
			Id = id;
			return this;
		}

		internal static void ResetID()
		{
			LastNodeID = 0;
		}

		/// <summary>
		/// An empty path does nothing. Otherwise every ID along the path is armed, and the debugger
		/// flag applies to the first armed ID that is reached. IDs match later nodes that come from
		/// the same counter values, for example after ResetID.
		/// </summary>
		internal static void BreakOn( VNode[] nodePath, bool breakIntoDebugger )
		{
			var node = nodePath.LastOrDefault();
			if ( node is null )
				return;

			BreakOnIDs       = new HashSet< int >( nodePath.Select( n => n.NodeID ) );
			BreakIntoDebugger = breakIntoDebugger;
			Trace.WriteLine( $"goto node #{node.NodeID} break:{breakIntoDebugger}" );
		}

		public VNode WithOnKey( Action<KeyInfo>? onKey )
		{
			OnKey = onKey;
			return this;
		}

		public VNode WithMeta( object? meta )
		{
			Meta = meta;
			return this;
		}

		public VNode WithKey( object? key )
		{
			Key = key;
			return this;
		}

		public VNode WithChildKey()
		{
			// The key is null when there are no children or the first child is null.
			Key = Children?.FirstOrDefault()?.Key;
			return this;
		}

		public VNode WithDOMParentKey( object? key )
		{
			DOMParentKey = key;
			return this;
		}

		public VNode WithPassword()
		{
			return WithInputVariant( InputVariants.Password );
		}

		/// <summary>
		/// An Input node stores the variant on itself. Any other node passes it to every non-null
		/// child recursively, so a Div that wraps an Input sets the variant on that Input. A
		/// non-Input node with no children ignores the call. WithInputMode, WithRule and
		/// WithAutoCapitalize follow the same pattern.
		/// </summary>
		public VNode WithInputVariant( InputVariants variant )
		{
			if ( NodeType == VNodeType.Input )
				InputVariant = variant;
			else
			{
				if ( Children != null )
				{
					foreach ( var node in Children )
						node?.WithInputVariant( variant );
				}
			}

			return this;
		}

		public VNode WithNotify()
		{
			return WithInputMode( InputMode.Notify );
		}

		public VNode WithInputMode( InputMode mode )
		{
			if ( NodeType == VNodeType.Input )
				InputMode = mode;
			else
			{
				if ( Children != null )
				{
					foreach ( var node in Children )
						node?.WithInputMode( mode );
				}
			}

			return this;
		}

		public VNode WithData( string? data )
		{
			Data = data;
			return this;
		}

		public VNode WithRule( string rule )
		{
			if ( NodeType == VNodeType.Input )
				Rule = rule;
			else
			{
				if ( Children != null )
				{
					foreach ( var node in Children )
						node?.WithRule( rule );
				}
			}

			return this;
		}

		/// <summary>
		/// Unlike the input setters above, this does not recurse; it only sets the value on this
		/// node.
		/// </summary>
		public VNode WithPlaceholder( string placeholder )
		{
			Placeholder = placeholder;
			return this;
		}

		public VNode WithAutoCapitalize( AutoCapitalization autoCapitalize )
		{
			if ( NodeType == VNodeType.Input )
			{
				AutoCapitalize = autoCapitalize;
			}
			else
			{
				if ( Children != null )
				{
					foreach ( var node in Children )
						node?.WithAutoCapitalize( autoCapitalize );
				}
			}

			return this;
		}

		public VNode WithMultiline()
		{
			return WithInputVariant( InputVariants.Multiline );
		}

		public VNode WithInputTel()
		{
			return WithInputVariant( InputVariants.Tel );
		}

		public VNode WithInputEmail()
		{
			return WithInputVariant( InputVariants.EMail );
		}

		public VNode WithInputNumber()
		{
			return WithInputVariant( InputVariants.Number );
		}

		public VNode WithInputUrl()
		{
			return WithInputVariant( InputVariants.Url );
		}

		public VNode WithInputDate()
		{
			return WithInputVariant( InputVariants.Date );
		}

		public VNode WithFocusToChild()
		{
			FocusMode = FocusModes.Child;
			return this;
		}

		public VNode WithFocusToSelf()
		{
			FocusMode = FocusModes.Self;
			return this;
		}

		public VNode WithFocusToPrimary()
		{
			FocusMode = FocusModes.Primary;
			return this;
		}

		public VNode WithCustomStyle( string? customStyle )
		{
			CustomStyle = customStyle;
			return this;
		}

		public VNode AndStyle( Style? style )
		{
			// The new style is combined with the existing one through Style's & operator instead
			// of replacing it.
			Style &= style;
			return this;
		}

		public VNode WithCustomAttributes( string? customAttributes )
		{
			CustomAttributes = customAttributes;
			return this;
		}

		public VNode WithCustomTag( string? customTag )
		{
			CustomTag = customTag;
			return this;
		}

		public VNode WithDebugInfo( string? debugInfo )
		{
			DebugInfo = debugInfo;
			return this;
		}

		/// <summary>
		/// Yields a pre-order depth-first walk, node before children, and skips null entries.
		/// </summary>
		static IEnumerable< VNode > WalkNodesWithSelectMany( VNode? node )
		{
			if ( node != null )
			{
				yield return node;
				foreach ( var child in node.Children?.SelectMany( WalkNodesWithSelectMany ) ?? [] )
					yield return child;
			}
		}

		/// <summary>
		/// Calls the action first on the target and then on each ancestor in turn, ending at the
		/// starting node. Returns whether the target was found under the starting node. Nodes are
		/// matched by reference.
		/// </summary>
		static bool WalkPathToNode( VNode node, VNode target, Action< VNode > action )
		{
			if ( node == target )
			{
				action( target );
				return true;
			}

			if ( node.Children != null )
			{
				foreach ( var child in node.Children )
				{
					if ( child != null && WalkPathToNode( child, target, action ) )
					{
						action( node );
						return true;
					}
				}
			}

			return false;
		}

		public static void ProcessBreakOn()
		{
			if ( TraceList != null )
			{
				// Keeps only the traces that no other trace contains, according to
				// NodeTrace.Contains.
				var longestTraces = TraceList.Where( t => TraceList.Any( o => o != t && o.Contains( t ) ) == false ).ToArray();

				// Each remaining trace is mapped to the first trace with equal entries, and
				// Distinct then drops the repeats. Two traces A and B with identical entries both
				// map to A, which leaves one unique trace.
				var uniqueTraces = longestTraces.Select( t => longestTraces.First( e => NodeTrace.ArraysEquals( e.Entries, t.Entries ) ) ).Distinct().ToArray();
				Trace.WriteLine( $"{TraceList.Count} traces, {uniqueTraces.Length} unique" );

				var n = 0;
				foreach ( var unique in uniqueTraces )
				{
					Trace.WriteLine( "#" + ++n );
					foreach ( var entry in unique.Entries )
						Trace.WriteLine( entry );
				}
			}

			// Clearing both fields ends the tracking even if some armed IDs were never hit.
			TraceList  = null;
			BreakOnIDs = null;
		}

		void Track()
		{
			// The pre-increment makes the first ID 1, so 0 means the node was never tracked.
			NodeID = ++LastNodeID;
			if ( BreakOnIDs != null && BreakOnIDs.Contains( NodeID ) )
			{
				BreakOnIDs.Remove( NodeID );
				if ( !BreakOnIDs.Any() )
					BreakOnIDs = null;
				RegisterStackTrace();
				if ( BreakIntoDebugger )
				{
					BreakIntoDebugger = false;
					Debugger.Break();
				}
			}
		}

		private static void RegisterStackTrace()
		{
			if ( TraceList is null )
				TraceList = new List< NodeTrace >();
			TraceList.Add( new NodeTrace() );
		}

		[Flags]
		public enum VideoFlags
		{
			None     = 0,
			AutoPlay = 1 << 0,
			Controls = 1 << 1
		}

		/// <summary>
		/// This constructor skips Track, so nodes built through it, such as those from Create, keep
		/// NodeID 0 and are never matched by BreakOn.
		/// </summary>
		protected VNode() { }

		public VNode ListenOn( Func<WantedEvent, bool>? wantedEvent )
		{
			ListenOnEvent = wantedEvent;
			return this;
		}

		public VNode WithOnKeyFilter( JSFunc? filter )
		{
			OnKeyFilter = filter;
			return this;
		}

		public VNode WithAnimation( NodeAnimation animation )
		{
			Animation = animation;
			return this;
		}

		public VNode WithTooltip( string? tooltip )
		{
			Tooltip = tooltip;
			return this;
		}

		public VNode(VNodeType nodeType)
		{
			Track();
			NodeType = nodeType;
		}
		internal VNode(IEnumerable< VNode >? children)
		{
			Track();
			// An array is stored as it is and stays shared with the caller. Any other sequence is
			// copied by ToArray, and null leaves Children null.
			if ( children is VNode[] childrenA )
				Children = childrenA;
			else if ( children != null )
				Children = children.ToArray();
		}


		public bool IsString => Text is not null;
		internal virtual bool IsStateComponent => false;

		/// <summary>
		/// A node can be clicked if it is an Input or has a click, double-click or content handler.
		/// </summary>
		public bool CanBeClickTarget => NodeType == VNodeType.Input 
		                                || OnClick is not null 
		                                || OnDoubleClick is not null 
		                                || OnContent is not null
			;


		internal static VNode Create(VNodeType nodeType)
		{
			var node = new VNode{ NodeType = nodeType };
			return node;
		}

		/// <summary>
		/// An empty string is treated as null. Non-null text goes to the matching conversion: a
		/// string passes through, a DateTime uses ParseWithoutSeparator, an enum is parsed ignoring
		/// case ("red" gives Red), a Guid uses its constructor, and anything else uses ChangeType
		/// ("42" gives the int 42). A failure is logged and returns PropertyConverter.Error.
		/// </summary>
		public static object? Convert( string? valText, Type valType )
		{
			object? val = null;
			if ( valText == string.Empty )
				valText = null;

			if ( valText is not null )
			{
				try
				{
					if ( valType == typeof( string ) )
						val = valText;
					else if ( valType == typeof( DateTime ) )
						val = DateTimeConverter.ParseWithoutSeparator( valText );
					else if ( valType.IsEnum )
						val = Enum.Parse( valType, valText, true );
					else if ( valType == typeof( Guid ) )
						val = new Guid( valText );
					else
						val = System.Convert.ChangeType( valText, valType );
				}
				catch ( Exception exception )
				{
					Trace.WriteLine( $"{nameof( PropertyConverter )} convert error to {valType.Name} for {valText}: {exception}" );
					val = PropertyConverter.Error;
				}
			}
			else
			{
				// When there is no text, numeric types, DateTime and Guid get zero or their
				// default. Any other value type gets Error, and reference types stay null.
				if ( valType == typeof( int ) )
					val = 0;
				else if ( valType == typeof( byte ) )
					val = (byte) 0;
				else if ( valType == typeof( short ) )
					val = (short) 0;
				else if ( valType == typeof( float ) )
					val = 0f;
				else if ( valType == typeof( double ) )
					val = (double) 0;
				else if ( valType == typeof( decimal ) )
					val = 0.0m;
				else if ( valType == typeof( DateTime ) )
					val = default( DateTime );
				else if ( valType == typeof( Guid ) )
					val = default( Guid );
				else if ( valType.IsValueType )
				{
					Trace.WriteLine( $"unknown null value for type {valType}" );
					val = PropertyConverter.Error;
				}
			}

			return val;
		}

		object? ConvertObject( object? val, object? orgValue, Type valType )
		{
			// A Converter, if set, takes over entirely and receives the value cast to string.
			if ( Converter != null )
				return Converter.ConvertFromString( (string) val );

			object? obj = null;
			if ( val as string == string.Empty )
				val = null;

			if ( val is not null )
			{
				try
				{
					var isString = val is string;
					// A DateTime string is parsed first, so the check that follows accepts the
					// parsed value unchanged.
					if ( isString && valType == typeof( DateTime ) )
						val = DateTimeConverter.ParseWithoutSeparator( (string) val );
					
					if ( valType.IsAssignableFrom( val.GetType() ) )
						obj = val;
					else if ( isString && valType.IsEnum )
						obj = Enum.Parse( valType, (string) val, true );
					else if ( valType == typeof( LocalizableString ) )
						obj = ( (LocalizableString) orgValue ).SetValue( Local.CurrentLanguage, (string) val );
					else if ( isString && valType == typeof( Guid ) )
						obj = new Guid( (string) val );
					else
						obj = System.Convert.ChangeType( val, valType );
				}
				catch ( Exception exception )
				{
					Trace.WriteLine( $"{nameof( PropertyConverter )} convert error to {valType.Name} for {val}: {exception}" );
					obj = PropertyConverter.Error;
				}
			}
			else
			{
				if ( valType == typeof( int ) )
					obj = 0;
				else if ( valType == typeof( byte ) )
					obj = (byte) 0;
				else if ( valType == typeof( short ) )
					obj = (short) 0;
				else if ( valType == typeof( float ) )
					obj = 0f;
				else if ( valType == typeof( double ) )
					obj = (double) 0;
				else if ( valType == typeof( decimal ) )
					obj = 0.0m;
				else if ( valType == typeof( DateTime ) )
					obj = default( DateTime );
				else if ( valType == typeof( Guid ) )
					obj = default( Guid );
				else if ( valType == typeof( LocalizableString ) )
					obj = ( (LocalizableString) orgValue ).SetValue( Local.CurrentLanguage, null);
				else if ( valType.IsValueType )
				{
					Trace.WriteLine( $"unknown null value for type {valType}" );
					obj = PropertyConverter.Error;
				}
			}

			return obj;
		}

		internal void HandleTextChanged( ALBELOR.UI.Manager.Command cmd )
		{
			// Only Input nodes whose text actually changed are handled. Setter failures are
			// logged, not rethrown, and a refresh is still requested unless the input mode has the
			// NoRefresh flag.
			if ( Text != cmd.Text && NodeType == VNodeType.Input ) 
			{
				try
				{
					WriteProperty( cmd.Text );
				}
				catch ( Exception exception )
				{
					Trace.WriteLine( $"error accepting text [{cmd.Text}] on node {cmd.IdElement}: {exception.Message}" );
				}

				if ( !InputMode.HasFlag( InputMode.NoRefresh ) )
					cmd.Refresh = true;
			}
			else
				Trace.WriteLine( $"ignore text [{cmd.Text}] on node {cmd.IdElement}" );
		}

		/// <summary>
		/// Returns false when there is no Setter. If the setter throws, the error is wrapped with
		/// the text that was rejected.
		/// </summary>
		internal bool WriteProperty( string? valText )
		{
			var success = false;
			if ( Setter != null )
			{
				try
				{
					Setter( valText );
					success = true;
				}
				catch ( Exception exception )
				{
					throw new Exception("error executing setter for text:" + valText + Environment.NewLine + exception.ToString());
				}
			}

			return success;
		}

		internal virtual Type? ComponentStateType => null;

		/// <summary>
		/// Searches pre-order and returns the first match, which can be this node itself, or null
		/// if nothing matches.
		/// </summary>
		private VNode? FindInTree( Predicate< VNode > condition )
		{
			if ( condition( this ) ) 
				return this;
			
			if (Children != null) 
			{
				foreach ( var child in Children ) 
				{
					if ( child is null )
						continue;
					var childTrue = child.FindInTree( condition );
					if (childTrue != null) return childTrue;
				}
			}
			return null;
		}

		/// <summary>
		/// In Child mode the method prefers a node marked Primary in the subtree, then the first
		/// node that can be clicked, which may be this node. Otherwise it returns this node when it
		/// can be clicked, and null when it cannot.
		/// </summary>
		public VNode? GetSelfOrChildClickTarget()
		{
			if ( FocusMode == FocusModes.Child )
			{
				var primaryFocus = FindInTree(c => c.FocusMode == FocusModes.Primary )
				                   ?? FindInTree(c => c.CanBeClickTarget); 
				if ( primaryFocus is not null )
					return primaryFocus;
			}

			if ( !CanBeClickTarget )
				return null;
			return this;
		}

		/// <summary>
		/// Returns the chain from root to node, for example [root, div, input], or null when the
		/// node is not in the tree. Each level puts its own node at the front of the chain found
		/// below it.
		/// </summary>
		public static IEnumerable< VNode >? GetPathFromRoot( VNode root, VNode node )
		{
			if ( root == node )
				return new VNode[] { node };
			if ( root.Children != null )
				foreach ( var child in root.Children )
				{
					if ( child == null )
						continue;
					var path = GetPathFromRoot( child, node );
					if ( path != null )
						return path.Prepend( root ).ToArray();
				}

			return null;
		}
	}

}
