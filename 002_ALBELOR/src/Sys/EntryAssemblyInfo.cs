using System.Reflection;

namespace ALBELOR.Sys;

public class EntryAssemblyInfo {
	private static Assembly? _Assembly;

	public static Assembly? Assembly {
		get {
			return _Assembly ?? System.Reflection.Assembly.GetEntryAssembly();
		}
		set {
			_Assembly = value;
		}
	}
}
