/*
 * Represents one CSS declaration as a property name and a value, printed as "property: value". A
 * static helper generates code from a list of CSS properties: it downloads the list once, caches
 * it as all-properties.json in the working directory, and writes functions.cs with one factory
 * method per distinct property name.
 */
using System.Diagnostics;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.IO;

#nullable enable

namespace ALBELOR.CSS
{
	public class Declaration : IRulePart
	{
		public string Property;
		public string Value;

		public override string ToString()
		{
			return Property + ": " + Value;
		}

		public Declaration( string property, string value )
		{
			Property = property;
			Value = value;
		}

		public static void ImportFunctionDeclarations()
		{
			// https://www.w3.org/Style/CSS/all-properties.en.json

			string path = "all-properties.json";
			// The download only happens when the cache file is missing, and it blocks the calling
			// thread until the bytes arrive.
			if ( !File.Exists( path ) )
			{
				using var hc = new HttpClient();

				var bytes = hc.GetByteArrayAsync("https://www.w3.org/Style/CSS/all-properties.en.json").GetAwaiter().GetResult();
				File.WriteAllBytes( path, bytes );
			}

			// Duplicate names keep only their first entry and the result is sorted by name, so the
			// generated methods have unique names in a stable order.
			var props = JsonConvert.DeserializeObject< FunctionDeclaration[] >( File.ReadAllText( path ) )
			                       .GroupBy( p => p.Name )
			                       .Select( p => p.First() )
			                       .OrderBy( p => p.Name )
			                       .ToArray();

			var sb = new System.Text.StringBuilder();

			foreach ( var prop in props )
			{
				// The method name comes from Name and the CSS text from property, so the generated
				// call gives the declaration the property spelling together with the caller's
				// value.
				sb.AppendLine( $"public static Declaration {prop.Name}( string val ) => new Declaration( \"{prop.property}\" , val );" );
			}

			var full = Path.GetFullPath( "functions.cs" );
			File.WriteAllText( full, sb.ToString() );
			Trace.WriteLine( full + " got " + props.Length + " functions" );
		}
	}
}
