using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace ALBELOR.Sys;

public class PluginFactory {
	/// <summary>
	/// Returns default when the assembly exports no matching type.
	/// </summary>
	public static T CreateFromAssembly<T>(string filePath) => CreateAllFromAssembly<T>(filePath).FirstOrDefault();

	/// <summary>
	/// Lazy: the assembly is loaded and instances created only as the sequence is enumerated; every
	/// exported assignable type needs a public parameterless constructor.
	/// </summary>
	public static IEnumerable<T> CreateAllFromAssembly<T>(string filePath) {
		var assembly = Assembly.LoadFile(filePath);
		var wantedType = typeof(T);

		foreach (var type in assembly.GetExportedTypes().Where(t => wantedType.IsAssignableFrom(t))) {
			yield return (T)Activator.CreateInstance(type)!;
		}
	}

	public static T LoadModule<T>(string moduleExeOrDll) {
		//module may be in the exe path
		if (!System.IO.Path.IsPathRooted(moduleExeOrDll)) {
			moduleExeOrDll = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), moduleExeOrDll);
		}

		var typeName = typeof(T).Name;
		Trace.WriteLine("load " + typeName + " module " + moduleExeOrDll);
		// Matches by interface short name only, so T must be an interface and the first type
		// implementing a same-named interface wins.
		var type = Assembly.LoadFrom(moduleExeOrDll).GetTypes().FirstOrDefault(t => t.GetInterface(typeName) != null);
		if (type == null) throw new Exception("cannot find " + typeName + " in module " + moduleExeOrDll);

		return (T)Activator.CreateInstance(type)!;
	}
}
