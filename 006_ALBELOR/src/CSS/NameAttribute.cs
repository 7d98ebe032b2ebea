using System;

namespace ALBELOR.CSS
{
	/// <summary>
	/// Allowed once per field; all settings are optional, defaulting to null and false. With prefix
	/// the name gets the prefix of the type's namespace in front.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class NameAttribute : Attribute {
		public readonly string Name;
		public readonly bool LowerFieldName;
		public readonly bool Prefix;
		public NameAttribute(string name = null, bool lowerFieldName = false, bool prefix = false) {
			Name = name;
			LowerFieldName = lowerFieldName;
			Prefix = prefix;
		}
	}
}
