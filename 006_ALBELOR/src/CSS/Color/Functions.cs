/*
 * Mixes two colors. The RGB weight is first bent by the difference in alpha, while alpha itself is
 * mixed straight by the given weight, where 1 means all color1.
 */
namespace ALBELOR.CSS.Color {
	class Functions {
		private static Rgba ColorMix(Rgba color1, Rgba color2, double weight) {
			// weight (from sass)
			var w = weight;
			var normalizedWeight = 2 * w - 1;
			var alphaDistance = color1.A - color2.A;

			// Determine weights between 0.0 and 1.0
			var weight1 = ((normalizedWeight * alphaDistance == -1
				? normalizedWeight
				: (normalizedWeight + alphaDistance) / (1 + normalizedWeight * alphaDistance)) + 1) / 2;
			var weight2 = 1.0 - weight1;

			// The byte casts truncate. With equal alphas and weight 0.5, weight1 is (0+1)/2 = 0.5,
			// so red 255 mixed with red 0 gives 127.
			return new Rgba(
				(byte) ((weight1 * color1.R) + (weight2 * color2.R)),
				(byte) ((weight1 * color1.G) + (weight2 * color2.G)),
				(byte) ((weight1 * color1.B) + (weight2 * color2.B)),
				(float) ((color1.A * w) + (color2.A * (1 - w)))
			);
		}
		// https://sass-lang.com/documentation/modules/color#mix
		public static Rgba Mix(Rgba color1, Rgba color2, double weight = 0.5f) {
			return ColorMix(color1, color2, weight);
		}
	}
}
