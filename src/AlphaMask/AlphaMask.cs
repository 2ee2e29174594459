using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using PictureMedley;

namespace AlphaMask
{
	/// <summary>
	/// A series of functions for creating alpha masks.
	/// </summary>
	public class AlphaMask
	{
		/// <summary>
		/// Returns a shadow-effect mask.
		/// </summary>
		/// <param name="mask">The base mask.</param>
		/// <returns>A shadow-effect alpha mask.</returns>
		public static Bitmap Shadow(Bitmap mask)
		{
			Bitmap result = new Bitmap(mask.Width, mask.Height);
			Graphics g = null;
			
			try
			{
				g = Graphics.FromImage(result);
				// Starts from a uniform partly transparent black; ApplyMaskOR then cuts the mask
				// shape out of it, so the shadow is never more opaque than alpha 180.
				g.Clear(Color.FromArgb(180, Color.Black));
			}
			finally
			{
				if(g!=null) g.Dispose();
			}
			
			ApplyMaskOR(result, mask);

			return result;
		}


		/// <summary>
		/// Returns an image using the given file as an alphamask.
		/// </summary>
		/// <param name="file">The image</param>
		/// <param name="width">The resulting width.</param>
		/// <param name="height">The resulting height.</param>
		/// <returns>A custom mask.</returns>
		public static Bitmap CustomMask(string file, int width, int height)
		{
			Bitmap result = new Bitmap(width, height);
			Graphics g = null;
			Image  image = null;
			
			try
			{
				g = Graphics.FromImage(result);
				g.Clear(Color.Black);
				image = Image.FromFile(file);
				// The file image is stretched to the requested size, so its aspect ratio is not
				// kept; any area it leaves uncovered stays black, which is fully transparent as a
				// mask.
				g.DrawImage(image, 0, 0, width, height);
			}
			finally
			{
				// Image.FromFile keeps the file locked until the image is disposed, so it is
				// released here even if drawing fails.
				if(image!=null) image.Dispose();
				if(g!=null) g.Dispose();
			}
			
			return result;
		}


		/// <summary>
		/// Returns a puzzle-piece effect mask.
		/// </summary>
		/// <param name="width">The width of the mask.</param>
		/// <param name="height">The height of the mask.</param>
		/// <param name="h">Horizontal puzzle protusion (0 for straight edge, 100 for full bulge).</param>
		/// <param name="v">Vertical puzzle protusion (0 for straight edge, 100 for full bulge)</param>
		/// <param name="overlap">The overlap amount.</param>
		/// <returns>A puzzle mask.</returns>
		public static Bitmap PuzzleMask(int width, int height, float h, float v, SizeF overlap)
		{
			Bitmap result = new Bitmap(width, height);
			Rectangle r = new Rectangle(0,0, width, height);
			Graphics g = null;
			GraphicsPath gp = null;
			
			try
			{
				g = Graphics.FromImage(result);
				ImageHelper.SetupGraphics(g);
				g.Clear(Color.Black);
				// GetPuzzle creates the path when it is null and resets it otherwise, so gp is
				// always set before FillPath.
				GetPuzzle(ref gp, r, h, v, overlap);
				g.FillPath(Brushes.White, gp);
			}
			finally
			{
				if(g!=null) g.Dispose();
				if(gp!=null) gp.Dispose();
			}
			
			return result;
		}


		/// <summary>
		/// Returns a soft, rectangular mask.
		/// </summary>
		/// <param name="width">The width of the mask.</param>
		/// <param name="height">The height of the mask.</param>
		/// <param name="softness">The softness of the mask, as a fraction (0-1f).</param>
		/// <returns>A soft, rectangular mask.</returns>
		public static Bitmap SoftRectangularMask(int width, int height, float softness)
		{
			Bitmap result = new Bitmap(width,height);
			Rectangle r = new Rectangle(0,0,width,height);
			Graphics g = null;
			GraphicsPath gp = null;
			PathGradientBrush brush = null;

			try
			{
				g = Graphics.FromImage(result);
				ImageHelper.SetupGraphics(g);
				g.Clear(Color.Black);

				// The radius is half the shorter side, at least 1, so the corner arcs reach the
				// middle of the shorter sides. For 200x100 the radius is 50.
				GetRoundedRectangle(ref gp, Math.Max(1, (int)(Math.Min(width,height) / 2f)), r);

				brush = new PathGradientBrush(gp);

				brush.CenterColor = Color.White;
				brush.SurroundColors = new Color[]{Color.Black};
				// FocusScales sets the size of the solid white core relative to the path, so
				// softness behaves as a fraction: 0 gives a pure gradient from centre to edge and
				// 1 shrinks the core to nothing. Values past 1 make the scale negative.
				brush.FocusScales = new PointF(1.0f - softness, 1.0f - softness);

				g.FillPath(brush, gp);
			}
			finally
			{
				if(brush!=null) brush.Dispose();
				if(gp!=null) gp.Dispose();
				if(g!=null) g.Dispose();
			}

			return result;
		}


		/// <summary>
		/// Returns a soft ellipse mask.
		/// </summary>
		/// <param name="width">The width of the mask.</param>
		/// <param name="height">The height of the mask.</param>
		/// <param name="softness">The softness of the mask, as a fraction (0-1f).</param>
		/// <returns>A soft ellipse mask.</returns>
		public static Bitmap SoftEllipseMask(int width, int height, float softness)
		{
			Bitmap result = new Bitmap(width,height);
			Rectangle r = new Rectangle(0,0,width,height);
			Graphics g = null;
			GraphicsPath gp = null;
			PathGradientBrush brush = null;

			try
			{
				g = Graphics.FromImage(result);
				ImageHelper.SetupGraphics(g);
				g.Clear(Color.Black);

				gp = new GraphicsPath();
				gp.AddEllipse(r);

				brush = new PathGradientBrush(gp);

				brush.CenterColor = Color.White;
				brush.SurroundColors = new Color[]{Color.Black};
				brush.FocusScales = new PointF(1.0f - softness, 1.0f - softness);

				g.FillPath(brush, gp);
			}
			finally
			{
				if(brush!=null) brush.Dispose();
				if(gp!=null) gp.Dispose();
				if(g!=null) g.Dispose();
			}

			return result;
		}


		/// <summary>
		/// Returns a hard ellipse mask.
		/// </summary>
		/// <param name="width">The width in pixels of the mask to return.</param>
		/// <param name="height">The height in pixels of the mask to return.</param>
		/// <returns>An alpha mask.</returns>
		public static Bitmap EllipseMask(int width, int height)
		{
			Bitmap result = new Bitmap(width,height);
			Rectangle r = new Rectangle(0,0,width,height);
			Graphics g = null;
			GraphicsPath gp = null;

			try
			{
				g = Graphics.FromImage(result);
				ImageHelper.SetupGraphics(g);
				g.Clear(Color.Black);

				gp = new GraphicsPath();
				gp.AddEllipse(r);

				g.FillPath(Brushes.White, gp);
			}
			finally
			{
				if(gp!=null) gp.Dispose();
				if(g!=null) g.Dispose();
			}

			return result;
		}


		/// <summary>
		/// Applies the grayscale alpha from an alphamask to an image.
		/// </summary>
		/// <param name="image">The image to modify (must be 32bpp).</param>
		/// <param name="mask">The mask to use.</param>
		public static void ApplyMask(Bitmap image, Bitmap mask)
		{
			ApplyMaskOR(image, mask);
		}

		/// <summary>
		/// Applies the grayscale alpha from an alphamask to an image.
		/// </summary>
		/// <param name="image">The image to modify (must be 32bpp).</param>
		/// <param name="mask">The mask to use.</param>
		public static void ApplyMaskOR(Bitmap image, Bitmap mask)
		{
			// The mask is read at the same coordinates, so it must be at least as large as the
			// image.
			for(int y=0; y<image.Height; y++)
				for(int x=0; x<image.Width; x++)
				{
					Color c = image.GetPixel(x,y);
					// Alpha is the lower of the mask brightness and the existing alpha, so masking
					// can only make a pixel more transparent. Brightness runs 0..1, so a white
					// mask pixel keeps the current alpha and black gives 0.
					int alpha = Math.Min((int)(mask.GetPixel(x,y).GetBrightness()*255.0f), (int)c.A);
					image.SetPixel(x,y,Color.FromArgb(alpha, c));
				}

		}

		/// <summary>
		/// Applies the grayscale alpha from an alphamask to an image.
		/// </summary>
		/// <param name="image">The image to modify (must be 32bpp).</param>
		/// <param name="mask">The mask to use.</param>
		public static void ApplyMaskAND(Bitmap image, Bitmap mask)
		{
			for(int y=0; y<image.Height; y++)
				for(int x=0; x<image.Width; x++)
				{
					Color c = image.GetPixel(x,y);
					// Unlike ApplyMaskOR, the existing alpha is discarded and replaced by the mask
					// brightness, so masking can make transparent pixels opaque again.
					int alpha = (int)(mask.GetPixel(x,y).GetBrightness()*255.0f);
					image.SetPixel(x,y,Color.FromArgb(alpha, c));
				}

		}

		private static void GetRoundedRectangle(ref GraphicsPath gp, int radius, Rectangle r)
		{
			if(gp==null)
				gp = new GraphicsPath();

			
			gp.AddLine(r.Left, r.Bottom-radius, r.Left, r.Top+radius);
			// The arc's bounding box is radius by radius, so each corner's true radius is half of
			// the radius argument. The straight lines still stop a full radius from each corner.
			gp.AddArc(r.Left, r.Top, radius, radius, 180, 90);

			gp.AddLine(r.Left+radius, r.Top, r.Right-radius, r.Top);
			gp.AddArc(r.Right-radius, r.Top, radius, radius, 270, 90);


			gp.AddLine(r.Right, r.Top+radius, r.Right, r.Bottom-radius);
			gp.AddArc(r.Right-radius, r.Bottom-radius, radius, radius, 0, 90);

			gp.AddLine(r.Right-radius, r.Bottom, r.Left+radius, r.Bottom);
			gp.AddArc(r.Left, r.Bottom-radius, radius, radius, 90, 90);

			gp.CloseFigure();
		}


		public static void GetPuzzle(ref GraphicsPath gp, Rectangle r, float h, float v, SizeF overlap)
		{
			int o = (int)overlap.Width;		// (the joins "overlap" each tile by this amount)
			int oy = (int)overlap.Height;
			// The tile is shrunk by the overlap plus one pixel, leaving room inside the bitmap for
			// bulges that extend past the right and bottom edges.
			r.Size = new Size(r.Width - o-1, r.Height - oy-1);	// adjust for overlap

			// Each straight edge segment runs two fifths of the side from each corner, leaving the
			// middle fifth for the join. For a width of 100 this gives 40.
			int horz = (int)((2.0f * r.Width) / 5.0f);	// joins start and end points
			int vert = (int)((2.0f * r.Height) / 5.0f);
			
			int midX = r.Left + (int)(r.Width / 2.0f);	// middle of the tile
			int midY = r.Top + (int)(r.Height / 2.0f);

			if (gp==null)
				gp = new GraphicsPath();

			gp.Reset();

			gp.AddLine(r.Left,r.Bottom,r.Left,r.Bottom-vert);
	
			// Left and top joins are drawn when h or v is above 0; right and bottom joins are
			// drawn when they are below 1. Only 0 and 1 turn a side straight, and any value in
			// between draws joins on all four sides.
			if(h>0)
			{
				// join to left tile
				gp.AddBezier(r.Left, r.Bottom-vert, r.Left+o, r.Bottom-oy, r.Left+o, midY, r.Left+o, midY);
				gp.AddBezier(r.Left+o, midY, r.Left+o, midY, r.Left+o, r.Top+oy, r.Left, r.Top+vert);
			}
			else
			{
				// just draw a line to the top
				gp.AddLine(r.Left,r.Bottom-vert,r.Left,r.Top+vert);
			}

			gp.AddLine(r.Left,r.Top+vert,r.Left,r.Top);
			gp.AddLine(r.Left,r.Top,r.Left+horz,r.Top);

			if(v>0)
			{
				// join to upper tile
				gp.AddBezier(r.Left+horz, r.Top, r.Left+o, r.Top+oy, midX, r.Top+oy, midX, r.Top+oy);
				gp.AddBezier(midX, r.Top+oy, midX, r.Top+oy, r.Right-o, r.Top+oy, r.Right-horz, r.Top);			
			}
			else
			{
				// just draw a horizontal line
				gp.AddLine(r.Left+horz, r.Top, r.Right-horz, r.Top);			
			}

			// When the right side has no join, that edge moves out by the overlap so it meets the
			// neighbouring tile's bulge.
			gp.AddLine(r.Right-horz,r.Top,r.Right+((h<1)?0:o),r.Top);
	
			gp.AddLine(r.Right+((h<1)?0:o),r.Top,r.Right+((h<1)?0:o),r.Top+vert);

			if(h<1)
			{
				// join to right tile
				gp.AddBezier(r.Right, r.Top+vert, r.Right+o, r.Top+oy, r.Right+o, midY, r.Right+o, midY);
				gp.AddBezier(r.Right+o, midY, r.Right+o, midY, r.Right+o, r.Bottom-oy, r.Right, r.Bottom-vert);
			}
			else
			{
				// just draw a line to the bottom
				gp.AddLine(r.Right+((h<1)?0:o), r.Top+vert, r.Right+((h<1)?0:o), r.Bottom-vert);
			}



			// The same rule applies at the bottom: without a lower join, the edge is pushed down
			// by the vertical overlap.
			gp.AddLine(r.Right+((h<1)?0:o),r.Bottom-vert, 
					   r.Right+((h<1)?0:o),r.Bottom+((v<1)?0:oy));
			gp.AddLine(r.Right+((h<1)?0:o),r.Bottom+((v<1)?0:oy), r.Right-horz, r.Bottom+((v<1)?0:oy));
	
			if(v<1)
			{
				// join to lower tile
				gp.AddBezier(r.Right-horz, r.Bottom, r.Right-o, r.Bottom+oy, midX, r.Bottom+oy, midX, r.Bottom+oy);
				gp.AddBezier(midX, r.Bottom+oy, midX, r.Bottom+oy, r.Left+o, r.Bottom+oy, r.Left+horz, r.Bottom);
			
			}
			else
			{
				// just draw a horizontal line
				gp.AddLine(r.Right-horz, r.Bottom+((v<1)?0:oy), r.Left+horz, r.Bottom+((v<1)?0:oy));
			}

			gp.AddLine(r.Left+horz, r.Bottom+((v<1)?0:oy), r.Left, r.Bottom+((v<1)?0:oy));

		}
	}
}
