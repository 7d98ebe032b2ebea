/*
 * Class attribute, allowed once, holding an optional namespace string that defaults to null.
 */
using System;

namespace ALBELOR.CSS {
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class NameSpaceAttribute : Attribute {
		public string NameSpace;
		public NameSpaceAttribute(string nameSpace = null) {
			NameSpace = nameSpace;
		}
	}
}
