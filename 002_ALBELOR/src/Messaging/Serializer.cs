/*
 * Converts objects to indented JSON and back through Newtonsoft.Json; the constructors differ only
 * in the serialization binder placed in the shared Settings: one passed in, none, or a
 * KnownTypesBinder built from types or assemblies.
 */
using System;
using System.Linq;
using ALBELOR.Sys;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
#nullable enable
namespace ALBELOR.Messaging;

public interface ISerializer
{
	string Serialize<T>(T obj);
	T Deserialize<T>(string json);
}

public class Serializer : ISerializer
{
	public readonly JsonSerializerSettings Settings;

	public Serializer(ISerializationBinder binder = null)
	{
		// With TypeNameHandling.Auto, a type name is written only where the runtime type differs
		// from the declared one, such as a Message's object-typed Data.
		Settings = new JsonSerializerSettings()
		{
			Formatting = Newtonsoft.Json.Formatting.Indented,
			TypeNameHandling = TypeNameHandling.Auto,
			SerializationBinder = binder
		};
	}

	static bool IsCompilerGenerated(Type t)
	=> Attribute.GetCustomAttribute( t, typeof( System.Runtime.CompilerServices.CompilerGeneratedAttribute)) != null;

	/// <summary>
	/// Matches the exact namespace only, so types in nested namespaces are left out.
	/// </summary>
	public static Type[] TypesWithSameNameSpace(Type type, bool includeCompilerGenerated = false) => type.Assembly.GetTypes()
		.Where( t => t.Namespace == type.Namespace && (includeCompilerGenerated || !IsCompilerGenerated( t)))
		.ToArray();

	/// <summary>
	/// constructs a json serializer with a binder that knows all the types passed
	/// </summary>
	public Serializer(params Type[] types)
		: this( new KnownTypesBinder( types))
	{
	}

	public Serializer(params System.Reflection.Assembly[] assemblies)
		: this( new KnownTypesBinder( assemblies))
	{
	}

	/// <summary>
	/// Both directions share Settings, so names written by the binder resolve back through it.
	/// </summary>
	public T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>( json, Settings);
	public string Serialize<T>(T obj) => JsonConvert.SerializeObject( obj, Settings);
}
