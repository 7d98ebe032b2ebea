using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Serialization;
#nullable enable
namespace ALBELOR.Messaging;

#region full type name handling

/// <summary>
/// a binder to handle known types (in namespaces used by the application with the message queue)
/// by their short type names
/// 
/// it will then use full type names for everything else
/// </summary>
public class KnownTypesBinder : DefaultSerializationBinder
{
	Dictionary<string, Type> KnownTypes = new Dictionary<string, Type>();
	public KnownTypesBinder(IEnumerable<Type> types)
	{
		RegisterTypes( types);
	}
	public KnownTypesBinder(params Assembly[] assemblies)
	{
		RegisterAssembly( assemblies);
	}

	public void RegisterAssembly(params Assembly[] assemblies)
	{
		foreach (var assembly in assemblies)
		{
			// Compiler generated types are skipped, so their generated names never enter the
			// lookup.
			RegisterTypes( assembly.GetTypes().Where( t => !IsCompilerGenerated( t)));
		}
	}

	static bool IsCompilerGenerated(Type t)
	=> Attribute.GetCustomAttribute( t, typeof( CompilerGeneratedAttribute)) != null;

	public void RegisterTypes(IEnumerable<Type> types)
	{
		// add type lookup list, avoid duplicate type names anyway
		foreach (var type in types)
		{
			// Registering the same type twice is allowed. Two different types with the same short
			// name throw, since the name would be ambiguous.
			if (KnownTypes.TryGetValue( type.Name, out var konwnType))
			{
				if (konwnType != type) // referencing same type? => skip
					throw new Exception( $"conflicting types with same primary name {type.Name}: {type.FullName} {konwnType.FullName}");
			} else
			{
				// add with type name w/o namespace
				KnownTypes.Add( type.Name, type);
			}
		}
	}

	public override Type BindToType(string assemblyName, string typeName)
	{
		// Known short names win over any assembly name. Everything else is resolved the default
		// way.
		if (KnownTypes.TryGetValue( typeName, out var knownType))
			return knownType; // return known type
		return base.BindToType( assemblyName, typeName); // just default handling
	}

	public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
	{
		if (KnownTypes.ContainsValue( serializedType))
		{
			// Only the short name is written, so the reading side must register the same types to
			// resolve it.
			assemblyName = null;
			typeName = serializedType.Name;
			return;
		}
		base.BindToName( serializedType, out assemblyName, out typeName);
	}
}
#endregion
