/*
 * Holds descriptive fields of a property; Name turns "font-size" into "FontSize".
 */
namespace ALBELOR.CSS {
	public class FunctionDeclaration {
		public string property;
		public string url;
		public string status;
		public string title;
		public string Name {
			get {
				return Helper.GetCamelCaseName(property);
			}
		}
	}
}
