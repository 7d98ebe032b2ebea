/*
 * A rule holding raw CSS text, which the generator writes out verbatim.
 */
namespace ALBELOR.CSS {
	public class IncludeCode : Rule {
		public string Code;
		public override string ToString() {
			return "includeCode";
		}
		public IncludeCode(string code): base() {
			Code = code;
		}
	}
}
