/*
 * Uses reflection to keep the managed struct and enum declarations that a native library is called
 * with in step with the native headers. GetUsedTypes gathers the value types reachable from one or
 * more library classes and sorts them into a fixed order. DebugStructuresOfLibType turns that list
 * into C code that writes sizeof, offsetof and enum constant values into an int64 array.
 * CheckStructures calls the compiled native function and compares each value against
 * Marshal.SizeOf, Marshal.OffsetOf and the managed enum constants. The two sides pair purely by
 * position, so type order, field order and filtering must match exactly on both paths.
 * CheckStringMethods separately checks that DllImport methods using strings declare an ANSI
 * charset.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

namespace ALBELOR.Sys
{
	public class AlignmentChecks
	{
		public static void Build()
		{
			throw new NotImplementedException("is it still needed?? - no checks will be written upon normal start of aclav.exe");
		}

		/// <summary>
		/// Walks the nested types of each library class plus the return and parameter types of its
		/// public methods, and returns the value types found, sorted with _TypeComparer;
		/// visitedtypes is shared across all classes so each type is listed once.
		/// </summary>
		private static List<Type> GetUsedTypes( params Type[] libtypes )
		{
			List<Type> usedtypes = new List<Type>();
			List<Type> visitedtypes = new List<Type>();
			foreach ( Type libtype in libtypes )
			{
				foreach ( Type t in libtype.GetNestedTypes() )
				{
					CollectTypeInUse( usedtypes, visitedtypes, t );
				}
				foreach ( MethodInfo mi in libtype.GetMethods() )
				{
					// For a void method the return type is System.Void, which CollectTypeInUse
					// drops by name.
					CollectTypeInUse( usedtypes, visitedtypes, mi.ReturnParameter.ParameterType );
					ParameterInfo[] mips = mi.GetParameters();
					foreach ( ParameterInfo pip in mips )
					{
						Type reftype = pip.ParameterType;
						CollectTypeInUse( usedtypes, visitedtypes, reftype );
					}
				}
			}
			// This sort fixes the order of the generated C entries and of the checks that read
			// them back; the two must agree.
			usedtypes.Sort( _TypeComparer );
			return usedtypes;
		}

		private static TypeComparer _TypeComparer = new TypeComparer();

		/// <summary>
		/// Orders types by short name ignoring case with the invariant culture, and uses the full
		/// name only to break ties, so Foo in two namespaces still gets a fixed order.
		/// </summary>
		class TypeComparer : IComparer<Type>
		{
			public int Compare( Type x, Type y )
			{
				int order = CompareString( x.Name, y.Name );
				if ( order == 0 )
					order = CompareString( x.FullName, y.FullName );
				return order;
			}

			private static int CompareString( string a, string b )
			{
				return String.Compare( a, b, true, CultureInfo.InvariantCulture );
			}
		}

		/// <summary>
		/// Marks an enum type; EnumerateEnumOffsets only traces its name.
		/// </summary>
		public class ConstantAttribute : Attribute
		{
		}

		/// <summary>
		/// Drops a type from collection, or a field from the checked field list, unless the type
		/// also carries IncludeAttribute.
		/// </summary>
		public class ExcludeAttribute : Attribute
		{
		}

		/// <summary>
		/// Forces a type into the list even when it is auto layout, compiler generated or excluded;
		/// RealName, when set on a field, gives the native member name used in the generated
		/// offsetof.
		/// </summary>
		public class IncludeAttribute : Attribute
		{
			public string RealName;
			public IncludeAttribute() { }
			public IncludeAttribute( string realName ) { this.RealName = realName; }
		}

		/// <summary>
		/// Returns the ToString of the first constructor argument of the first matching attribute,
		/// or null when there is no match or the matching attribute has no constructor arguments.
		/// </summary>
		static string GetCustomAttributeValue( MemberInfo target, Type attribute )
		{
			var candidates = CustomAttributeData.GetCustomAttributes( target );
			foreach ( var data in candidates )
			{
				Type attr_type = data.Constructor.DeclaringType;
				if ( attr_type.FullName == attribute.FullName )
				{
					foreach ( var arg in data.ConstructorArguments )
						return arg.Value.ToString();
				}
			}
			return null;
		}

		public static bool IsExcluded( MemberInfo target )
		{
			return HasCustomAttribute( target, typeof( ExcludeAttribute ) );
		}

		/// <summary>
		/// Matches by the attribute type's full name through CustomAttributeData, so no attribute
		/// instance is created and a same-named attribute class from another assembly also counts.
		/// </summary>
		static bool HasCustomAttribute( MemberInfo target, Type attribute )
		{
			var candidates = CustomAttributeData.GetCustomAttributes( target );
			foreach ( var data in candidates )
			{
				Type attr_type = data.Constructor.DeclaringType;
				if ( attr_type.FullName == attribute.FullName )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Adds candidate, after stripping pointer and ref markers, when it is a non-primitive
		/// value type other than Void, then recurses into its instance fields. For an enum the only
		/// instance field has a primitive underlying type, so the recursion stops there.
		/// </summary>
		static void CollectTypeInUse( List<Type> usedtypes, List<Type> visitedtypes, Type candidate )
		{
			candidate = ReduceTypeFromPointerOrRefType( candidate );
			if ( !visitedtypes.Contains( candidate ) )
			{
				visitedtypes.Add( candidate );
				// Reference types, primitives and Void are only marked visited; they contribute no
				// sizeof or offsetof entries.
				if ( candidate.IsValueType && !candidate.IsPrimitive && candidate.Name != "Void" )
				{
					// Auto layout types cannot be measured with Marshal.SizeOf, but enums report
					// auto layout too, hence the IsEnum exception.
					if ( (candidate.IsAutoLayout && !candidate.IsEnum)
						|| candidate.Name.StartsWith( "<" ) // dotnet compiler generated
						|| HasCustomAttribute( candidate, typeof( ExcludeAttribute ) )
					)
					{
						if ( !HasCustomAttribute( candidate, typeof( IncludeAttribute ) ) )
							return;
					}
					// The type is added before its fields are walked, so a containing struct sorts
					// by name later anyway, and the visited list stops a self-referencing pointer
					// field from recursing forever.
					usedtypes.Add( candidate );
					FieldInfo[] fis = candidate.GetFields( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
					foreach ( FieldInfo fi in fis )
						CollectTypeInUse( usedtypes, visitedtypes, fi.FieldType );
				}
			}
		}

		/// <summary>
		/// Strips one trailing * or &amp; from the full name per call and recurses, so Ns.Foo**
		/// resolves through Ns.Foo* to Ns.Foo.
		/// </summary>
		static Type ReduceTypeFromPointerOrRefType( Type paramtype )
		{
			string name = paramtype.FullName;
			int length = name.Length;
			int indexplusone = length - 1;
			string lastchar = name.Substring( indexplusone );
			if ( !( lastchar == "*" || lastchar == "&" ) )
				return paramtype;
			name = name.Substring( 0, indexplusone );
			// The name is first looked up in the declaring assembly; Type.GetType with
			// throwOnError true then throws instead of returning null when neither finds it.
			Type targettype = paramtype.Assembly.GetType( name );
			if ( targettype == null )
				targettype = Type.GetType( name, true );
			return ReduceTypeFromPointerOrRefType( targettype );
		}

		/// <summary>
		/// Writes prefixcode followed by a C function named funcname that fills sizeptr with one
		/// value per entry and returns the entry count; when called with NULL it only returns the
		/// count.
		/// </summary>
		public static void DebugStructuresOfLibType( string filename, string funcname, string prefixcode, params Type[] libtypes )
		{
			var usedtypes = GetUsedTypes( libtypes );
			StringBuilder sb = new StringBuilder();
			sb.Append( prefixcode );
			sb.Append( "int " + funcname + "( int64_t* sizeptr )\n{\n    if ( sizeptr != NULL )\n    {\n" );
			int total_count = 0;
			foreach ( var type in usedtypes )
				total_count += EnumerateOffsets( sb, type );
			sb.Append( "    }\n    return " + total_count.ToString() + ";\n}\n" );
			var checkfile = Path.GetFullPath( filename );
			var content = sb.ToString();
			// An unchanged file is left alone, so its timestamp stays as it was.
			if ( File.Exists( checkfile ) )
			{
				var oldcontent = File.ReadAllText( checkfile );
				if ( oldcontent == content )
				{
					Console.WriteLine( "check file is up to date: " + checkfile );
					return;
				}
			}
			var message = "writing check file: " + checkfile;
			System.Console.WriteLine( message );
			File.WriteAllText( checkfile, content );
		}

		static readonly string NewLine = Environment.NewLine;

		/// <summary>
		/// Matches the generated C signature: int return and an int64_t pointer argument.
		/// </summary>
		public unsafe delegate int ALBELORSizeStructsDelegate( Int64* sizeinfos );

		/// <summary>
		/// Calls the native function twice, first with null to learn how many values it writes,
		/// then with a pinned array of that length, and walks the same sorted type list consuming
		/// values in order.
		/// </summary>
		public static unsafe void CheckStructures( Type libtype, ALBELORSizeStructsDelegate aclsizestructs )
		{
			int sizes_count = aclsizestructs( null );
			var nativesizes = new Int64[sizes_count];
			// The array is pinned only for the duration of the native call that fills it.
			fixed ( Int64* nativesizes_ptr = nativesizes )
				aclsizestructs( nativesizes_ptr );
			var output = new StringBuilder();
			output.Append( nativesizes.Length );
			// Dumps every native value into the report, 30 per row with a three digit starting
			// index and an extra space every 10; for example, value 30 starts a new row labelled
			// 030.
			for ( int i = 0; i < nativesizes.Length; i++ )
			{
				if ( i % 30 == 0 )
					output.Append( NewLine + "  " + i.ToString( "000" ) + "  " );
				if ( i % 10 == 0 )
					output.Append( " " );
				output.Append( nativesizes[i].ToString( "0000" ) + " " );
			}
			output.Append( NewLine );
			bool ok = true;
			var usedtypes = GetUsedTypes( libtype );
			int index = 0;
			foreach ( var type in usedtypes )
			{
				// Using &= keeps checking after the first mismatch, so the report lists every
				// differing type.
				ok &= CheckOffsets( type, nativesizes, ref index, output );
			}
			// On failure the report is traced, written to checkresult.txt in the current
			// directory, and an exception is thrown.
			if ( !ok )
			{
				var oldcontent = output.ToString();
				Trace.WriteLine( oldcontent );
				var checkfile = Path.GetFullPath( "checkresult.txt" );
				File.WriteAllText( checkfile, oldcontent );
				Trace.WriteLine( checkfile );
				throw new Exception( "structure alignment check failed for " + libtype.FullName );
			}
			else
			{
				// checks is the number of values the native side produced and last is how many
				// were consumed; they can differ.
				Trace.WriteLine( "alignment check ok for " + usedtypes.Count + " types in " + libtype.FullName
					+ " checks:" + sizes_count
					+ " last:" + index );
			}
		}

		static int EnumerateOffsets( StringBuilder sb, Type type )
		{
			int count;
			if ( type.IsEnum )
				count = EnumerateEnumOffsets( sb, type );
			else
				count = EnumerateStructOffsets( sb, type );
			return count;
		}

		/// <summary>
		/// Emits one line per enum member holding its native constant cast to int64_t, in ascending
		/// value order; the type prefix is left commented out, so the bare member name must exist
		/// in C.
		/// </summary>
		static int EnumerateEnumOffsets( StringBuilder sb, Type type )
		{
			int count = 0;
			bool constant = HasCustomAttribute( type, typeof( ConstantAttribute ) );
			if ( constant )
				Trace.WriteLine( type.FullName );
			var fieldinfos = GetCheckStaticFields( type );
			foreach ( var fieldinfo in fieldinfos )
			{
				if ( HasCustomAttribute( fieldinfo, typeof( ExcludeAttribute ) ) )
					continue;
				string variablename = fieldinfo.Name;
				sb.Append( "*sizeptr++ = (int64_t)( /*" + type.Name + ".*/" + variablename + " );" + NewLine );
				count++;
			}
			return count;
		}

		/// <summary>
		/// Emits sizeof for the type followed by offsetof for each instance field in offset order,
		/// using the managed type name and the native field name.
		/// </summary>
		static int EnumerateStructOffsets( StringBuilder sb, Type type )
		{
			int count = 0;
			string size = Marshal.SizeOf( type ).ToString();
			sb.Append( "*sizeptr++ = sizeof( " + type.Name + " );" + NewLine );
			count++;
			var fieldinfos = GetCheckInstanceFields( type );
			foreach ( var fieldinfo in fieldinfos )
			{
				string name = GetNativeFieldName( fieldinfo );
				sb.Append( "*sizeptr++ = offsetof( " + type.Name + ", " + name + " );" + NewLine );
				count++;
			}
			return count;
		}

		/// <summary>
		/// Returns the RealName from the type's IncludeAttribute, or the managed type name when
		/// there is none or it has no name.
		/// </summary>
		public static string IncludeName( Type type )
		{
			var attrs = type.GetCustomAttributes( typeof( IncludeAttribute ), false );
			foreach ( IncludeAttribute attr in attrs )
			{
				if ( attr != null && attr.RealName != null )
					return attr.RealName;
			}
			return type.Name;
		}

		/// <summary>
		/// Chooses the C member name: an IncludeAttribute RealName wins; otherwise a _ptr suffix is
		/// dropped unless the name is in ptrexceptions, so frame_ptr becomes frame while buf_ptr
		/// stays buf_ptr.
		/// </summary>
		static string GetNativeFieldName( FieldInfo fieldinfo )
		{
			string fieldname = fieldinfo.Name;
			var attrs = fieldinfo.GetCustomAttributes( typeof( IncludeAttribute ), false );
			foreach ( IncludeAttribute attr in attrs )
			{
				if ( attr != null && attr.RealName != null )
					return attr.RealName;
			}
			if ( fieldname.EndsWith( "_ptr" ) && !ptrexceptions.Contains( fieldname ) )
				return fieldname.Substring( 0, fieldname.Length - "_ptr".Length );
			else
				return fieldname;
		}

		static bool CheckOffsets( Type type, Int64[] sizes, ref int index, StringBuilder output )
		{
			bool ok;
			if ( type.IsEnum )
				ok = CheckOffsetsInEnum( type, sizes, ref index, output );
			else
				ok = CheckOffsetsInStruct( type, sizes, ref index, output );
			return ok;
		}

		/// <summary>
		/// Compares each enum member's constant, widened to Int64, with the next native value. It
		/// stops at the end of the array and logs each mismatch, advancing index per member just as
		/// EnumerateEnumOffsets emitted them.
		/// </summary>
		static bool CheckOffsetsInEnum( Type type, Int64[] sizes, ref int index, StringBuilder output )
		{
			bool ok = true;
			output.Append( "checking " + type.Name + " #" + index.ToString() + NewLine );
			var fieldinfos = GetCheckStaticFields( type );
			foreach ( var fieldinfo in fieldinfos )
			{
				if ( HasCustomAttribute( fieldinfo, typeof( ExcludeAttribute ) ) )
					continue;
				string name = fieldinfo.Name;
				var constvalueobject = fieldinfo.GetRawConstantValue();
				Int64 constvalue = Convert.ToInt64( constvalueobject );
				if ( !CheckIndex( index, sizes, output ) )
				{
					ok = false;
					break;
				}
				if ( constvalue != sizes[index] )
				{
					output.Append( "  ? enum " + name + " #" + index.ToString() + " @" + constvalue.ToString() + " native:" + sizes[index].ToString() + NewLine );
					ok = false;
				}
				index++;
			}
			return ok;
		}

		/// <summary>
		/// Checks the struct size against the next native value, then each field offset from
		/// Marshal.OffsetOf against the following values. Matching fields are logged too, so the
		/// report shows the full layout.
		/// </summary>
		static bool CheckOffsetsInStruct( Type type, Int64[] sizes, ref int index, StringBuilder output )
		{
			bool ok = true;
			Int64 type_size = Marshal.SizeOf( type );
			output.Append( "checking " + type.Name + " #" + index.ToString() + NewLine );
			if ( !CheckIndex( index, sizes, output ) )
				return false;
			if ( type_size != sizes[index] )
			{
				output.Append( "  ? sizeof " + type.Name + " #" + index.ToString() + " size:" + type_size.ToString() + " native:" + sizes[index].ToString() + NewLine );
				ok = false;
			}
			// index advances even on a size mismatch so that later entries stay aligned with the
			// generated order.
			index++;
			var fieldinfos = GetCheckInstanceFields( type );
			foreach ( var fieldinfo in fieldinfos )
			{
				string name = fieldinfo.Name;
				Int64 offset = GetFieldOffset( type, fieldinfo );
				if ( !CheckIndex( index, sizes, output ) )
				{
					ok = false;
					break;
				}
				if ( offset != sizes[index] )
				{
					output.Append( "    ? " + name + " #" + index.ToString() + " @" + offset.ToString() + " native:" + sizes[index].ToString() + NewLine );
					ok = false;
				}
				else
					output.Append( "      " + name + " #" + index.ToString() + " @" + offset.ToString() + NewLine );
				index++;
			}
			return ok;
		}

		/// <summary>
		/// Managed names ending in _ptr that keep that suffix in the native structs.
		/// </summary>
		static List<string> ptrexceptions = new List<string>{ "cur_ptr", "buf_ptr", "checksum_ptr", "vbv_delay_ptr", "last_picture_ptr", "next_picture_ptr", "current_picture_ptr" };

		/// <summary>
		/// Reports and returns false once the native array has no more values for the current
		/// position.
		/// </summary>
		static bool CheckIndex( int index, Int64[] sizes, StringBuilder output )
		{
			if ( index >= sizes.Length )
			{
				output.Append( " ? index " + index.ToString() + " out of range for sizes" + NewLine );
				return false;
			}
			return true;
		}

		static int GetFieldOffset( Type type, FieldInfo fieldinfo )
		{
			return Marshal.OffsetOf( type, fieldinfo.Name ).ToInt32();
		}

		static List<FieldInfo> GetCheckInstanceFields( Type type )
		{
			return GetCheckFields( type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
		}

		static List<FieldInfo> GetCheckStaticFields( Type type )
		{
			return GetCheckFields( type, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );
		}

		/// <summary>
		/// Both generation and checking read fields through here, so Exclude filtering and ordering
		/// are identical on both sides.
		/// </summary>
		static List<FieldInfo> GetCheckFields( Type type, BindingFlags binding )
		{
			var fieldinfos = new List<FieldInfo>( type.GetFields( binding ) );
			fieldinfos = fieldinfos.FindAll( field => !HasCustomAttribute( field, typeof( ExcludeAttribute ) ) );
			fieldinfos.Sort( new FieldByOffsetComparer( type ) );
			return fieldinfos;
		}

		/// <summary>
		/// Sorts enum members by their raw constant and struct fields by marshalled offset; both
		/// values of one enum share an underlying type, so the IComparable cast compares like with
		/// like.
		/// </summary>
		class FieldByOffsetComparer : IComparer<FieldInfo>
		{
			Type Type;
			bool IsEnum;

			public FieldByOffsetComparer( Type type )
			{
				this.Type = type;
				this.IsEnum = type.IsEnum;
			}

			public int Compare( FieldInfo x, FieldInfo y )
			{
				int order;
				if ( IsEnum )
				{
					object cx = x.GetRawConstantValue();
					object cy = y.GetRawConstantValue();
					order = ((IComparable)cx).CompareTo( cy );
				}
				else
					order = GetFieldOffset( Type, x ).CompareTo( GetFieldOffset( Type, y ) );
				return order;
			}
		}

		/// <summary>
		/// Runs CheckMethod on every static method of the type, public or not.
		/// </summary>
		public static void CheckStringMethods( Type type )
		{
			var methodinfos = type.GetMethods( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );
			foreach ( var method in methodinfos )
				CheckMethod( method );
		}

		/// <summary>
		/// Ignores methods without DllImport. For an imported method it throws if a parameter is
		/// char, or if a parameter or the return value is string while CharSet is not Ansi.
		/// </summary>
		static void CheckMethod( MethodInfo method )
		{
			var attrs = method.GetCustomAttributes( typeof( DllImportAttribute ), false );
			if ( attrs.Length == 0 )
				return;
			if ( attrs.Length > 1 )
				throw new Exception();
			var paramtypes = method.GetParameters();
			bool hasstring = false;
			foreach ( var paramtype in paramtypes )
			{
				if ( paramtype.ParameterType == typeof( string ) )
					hasstring = true;
				if ( paramtype.ParameterType == typeof( char ) )
					throw new Exception();
			}
			if ( method.ReturnType == typeof( string ) )
				hasstring = true;
			if ( !hasstring )
				return;
			var attr = (DllImportAttribute)attrs[0];
			if ( attr.CharSet == CharSet.Ansi )
				return;
			throw new Exception( "method without ansi charset for string, use utils.marshalstring for possible utf8 filenames: " + method.Name );
		}
	}
}
