/*
 * A selectorless rule holding a media condition, written as an @media block around its nested
 * rules.
 */
namespace ALBELOR.CSS {
	public class MediaQuery : Rule {
		public string Media;
		public override string ToString() {
			return $"media {Media}[{Declarations.Length}]";
		}
		public MediaQuery(string media, params IRulePart[] declarations): base(declarations) {
			Media = media;
		}
	}
}
