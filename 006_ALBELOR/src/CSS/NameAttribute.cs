using System;

namespace ALBELOR.CSS
{
	/// <summary>
	/// Allowed once per field; both settings are optional, defaulting to null and false.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class NameAttribute : Attribute {
		public readonly string Name;
		public readonly bool LowerFieldName;
		public NameAttribute(string name = null, bool lowerFieldName = false) {
			Name = name;
			LowerFieldName = lowerFieldName;
		}
	}
}
