namespace ALBELOR.CSS.Color {
	/// <summary>
	/// A colour with byte channels and an alpha from 0 to 1.
	/// </summary>
	public struct Rgba {
		public Rgba(byte r, byte g, byte b, float a) {
			R = r;
			G = g;
			B = b;
			A = a;
		}
		public byte R { get; }
		public byte G { get; }
		public byte B { get; }
		public float A { get; }
	}
}
