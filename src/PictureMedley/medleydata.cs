/*
 * Two sortable value types pair a longest-side count, of tiles or pixels, with a label derived
 * from that side's length in inches.
 */
using System;
using System.Xml.Serialization;

namespace PictureMedley {
	public struct MedleyTileCountInfo : IComparable {
		public int tiles;
		public string name;

		public MedleyTileCountInfo (int tilesLongestSide, int inchesLongestSide) {
			this.tiles = tilesLongestSide;
			// For example, 20 tiles over 30 inches reads 1.50 in. per tile.
			this.name = string.Format ("{0} tiles ({1:f2} in.)", tiles, (float)inchesLongestSide / tiles);
		}
		public override string ToString () {
			return name;
		}
		public int CompareTo (object obj) {
			// The other count minus this one, so larger counts sort first.
			return Math.Sign (checked(((MedleyTileCountInfo)obj).tiles - this.tiles));
		}
	}
	public struct MedleyPixelCountInfo : IComparable {
		public int pixels;
		public string name;
		public MedleyPixelCountInfo (int pixelsLongestSide, int inchesLongestSide) {
			this.pixels = pixelsLongestSide;
			// Integer division, so 3050 pixels over 10 inches reads 305 dpi.
			this.name = string.Format ("{0} ({1} dpi)", pixels, pixels / inchesLongestSide);
		}
		public override string ToString () {
			return name;
		}
		public int CompareTo (object obj) {
			return Math.Sign (checked(((MedleyPixelCountInfo)obj).pixels - this.pixels));
		}
	}


}
