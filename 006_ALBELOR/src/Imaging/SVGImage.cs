/*
 * Loads an SVG file into a SharpVectors SvgDocument only when Document is first read, then reuses
 * that cached instance. CreateRenderer wraps the cached document in an SVGRenderer and copies
 * UniqueID onto it, which defaults to the file path.
 */
using SharpVectors.Dom.Svg;

namespace ALBELOR.Imaging {
	public class SVGImage {
		public readonly string IDElement;
		public readonly string UniqueID;

		string _FilePath;
		bool _FromResManager;
		SvgDocument _Document;

		public double Margin = 0;

		public SVGImage(string filePath, string id = null, bool fromResManager = false, string uniqueID = null) {
			UniqueID = uniqueID ?? filePath;
			_FilePath = filePath;
			_FromResManager = fromResManager;
			IDElement = id;
		}

		public SvgDocument Document {
			get {
				if (_Document == null) {
					var doc = new SvgDocument(default(SvgWindow));
					doc.Load(_FilePath);

					_Document = doc;
				}

				return _Document;
			}
		}

		public SVGRenderer CreateRenderer() {
			var doc = new SVGRenderer(Document);
			doc.UniqueID = UniqueID;

			return doc;
		}
	}
}
