/*
 * Draws three image effects with GDI+, onto a bitmap or into a rectangle of a Graphics: a marble
 * sphere, a glassy sheen, and a raised bevel. The marble path recolours a source bitmap in place
 * with a radial light map (ApplyMarbleMask, GetContrastMask, ApplyContrastMask), and then draws it
 * through shrinking elliptical clips (DrawFisheye). After that it lays translucent gradient fills
 * on top for the shadow, dark edge, rim, top crescent and highlight. The glassy path clips to the
 * rectangle and layers half-ellipse and rounded-rectangle gradients built by the Render* and
 * GetRounded* helpers. The raised path draws nested one-pixel frames whose alpha fades inward. The
 * horizontal and vertical parameters move the light and shadow positions and set the rotation
 * angles.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using PictureMedley;

namespace Glassy
{
	public class Glassy
	{
		/// <summary>
		/// Top alpha of the whites and blacks ramps in ApplyGlassyEffect, reached at index 9.
		/// </summary>
		private const int opaqueMax = 175;
		/// <summary>
		/// Selects the side of a rectangle for GetBorderSegmentPath and GetBorderSegmentRectangle.
		/// </summary>
		private enum Edge
		{
			Right,
			Top,
			Left,
			Bottom
		}
		/// <summary>
		/// Uses the defaults: no lens, horizontal 0.5 for a centred shadow, and vertical 0. The
		/// core overload recolours its source bitmap in place, so it is given a clone while the
		/// drawing goes onto the original.
		/// </summary>
		public static void RenderMarbleEffect(Bitmap bitmap)
		{
			Bitmap source = null;
			Graphics graphics = null;
			try
			{
				// The clone is the pixel source that ApplyMarbleMask rewrites, and the Graphics
				// draws onto bitmap itself, so reading and drawing never touch the same Bitmap
				// object.
				source = (Bitmap)bitmap.Clone();
				graphics = Graphics.FromImage(bitmap);
				ImageHelper.SetupGraphics(graphics);
				RenderMarbleEffect(source, graphics, false, 0.5f, 0f, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
			finally
			{
				if (graphics != null)
				{
					graphics.Dispose();
				}
				if (source != null)
				{
					source.Dispose();
				}
			}
		}
		/// <summary>
		/// Same as the default overload, but the caller chooses the lens mode and the light
		/// position.
		/// </summary>
		public static void RenderMarbleEffect(Bitmap bitmap, bool lens, float horizontal, float vertical)
		{
			Bitmap source = null;
			Graphics graphics = null;
			try
			{
				source = (Bitmap)bitmap.Clone();
				graphics = Graphics.FromImage(bitmap);
				ImageHelper.SetupGraphics(graphics);
				RenderMarbleEffect(source, graphics, lens, horizontal, vertical, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
			finally
			{
				if (graphics != null)
				{
					graphics.Dispose();
				}
				if (source != null)
				{
					source.Dispose();
				}
			}
		}
		/// <summary>
		/// pic is rewritten in place by ApplyMarbleMask before it is drawn, so a caller that passes
		/// its own bitmap loses its original pixels.
		/// </summary>
		public static void RenderMarbleEffect(Bitmap pic, Graphics g, bool lens, float horizontal, float vertical, Rectangle r)
		{
			// The sphere takes 90% of r in each direction and is centred horizontally. Without a
			// lens it sits at r's top so the shadow below stays visible. Example: r 200x100
			// without a lens gives (10, 0, 180, 90).
			RectangleF outr = new RectangleF(r.Left + 0.05f * r.Width, r.Top + ((!lens) ? 0f : (0.05f * r.Height)), 0.9f * r.Width, 0.9f * r.Height);
			if (lens)
			{
				// In lens mode the still unmasked image is painted over all of r first, as the
				// backdrop around the sphere.
				g.DrawImage(pic, r);
			}
			GraphicsPath graphicsPath = null;
			PathGradientBrush pathGradientBrush = null;
			LinearGradientBrush linearGradientBrush = null;
			try
			{
				graphicsPath = new GraphicsPath();
				if (!lens)
				{
					// horizontal moves the shadow sideways by up to 5% of the width either way,
					// and is 0 at 0.5. vertical pushes it down by 5% of the height per unit.
					// Example: r 200x100, horizontal 1 and vertical 0 give an offset of (10, 0).
					SizeF shadowOffset = new SizeF(0.1f * r.Width * (horizontal - 0.5f), 0.05f * r.Height * vertical);
					// The shadow spans 90% of the width and the bottom 35% of the height, moved by
					// the offset. Continuing the example, it is (30, 65, 180, 35).
					RectangleF shadowRect = new RectangleF(r.Left + shadowOffset.Width + 0.05f * r.Width, r.Bottom + shadowOffset.Height - 0.35f * r.Height, 0.9f * r.Width, 0.35f * r.Height);
					graphicsPath.AddEllipse(shadowRect);
					pathGradientBrush = new PathGradientBrush(graphicsPath);
					pathGradientBrush.SurroundColors = new Color[]
					{
						Color.FromArgb(0, Color.Black)
					};
					// The same ellipse is filled twice, first with a centre alpha of 136 and then
					// 255, each fading to transparent at the outline, so the two layers stack
					// darker toward the middle.
					pathGradientBrush.CenterColor = Color.FromArgb(136, Color.Black);
					pathGradientBrush.CenterPoint = new PointF(shadowRect.Left + 0.5f * shadowRect.Width, shadowRect.Top + 0.5f * shadowRect.Height);
					g.FillPath(pathGradientBrush, graphicsPath);
					pathGradientBrush.CenterColor = Color.FromArgb(255, Color.Black);
					g.FillPath(pathGradientBrush, graphicsPath);
					pathGradientBrush.Dispose();
					pathGradientBrush = null;
				}
				// The mask must come before DrawFisheye so the sphere shows recoloured pixels. The
				// lens backdrop drawn earlier keeps the unmasked ones.
				ApplyMarbleMask(pic, horizontal, vertical);
				DrawFisheye(g, pic, outr);
				// The path is reused, and Reset drops the shadow ellipse before the sphere outline
				// is added.
				graphicsPath.Reset();
				graphicsPath.AddEllipse(outr);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(128, Color.Black)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(0, Color.Black);
				pathGradientBrush.CenterPoint = new PointF(outr.Left + 0.5f * outr.Width, outr.Top + 0.5f * outr.Height);
				// With FocusScales 0.95, the inner 95% keeps the transparent centre colour, so the
				// darkening up to alpha 128 appears only in a thin band at the outline.
				pathGradientBrush.FocusScales = new PointF(0.95f, 0.95f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				RectangleF rim = outr;
				// The rim grows by 1.25% of outr's width and 1.75% of its height on each side.
				// Example: outr 180x90 grows by 2.25 and 1.575.
				rim.Inflate(0.0125f * outr.Width, 0.0175f * outr.Height);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(rim);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(4, Color.White)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(0, Color.White);
				pathGradientBrush.CenterPoint = new PointF(rim.Left + 0.5f * rim.Width, rim.Top + 0.5f * rim.Height);
				pathGradientBrush.FocusScales = new PointF(0.94f, 0.94f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, Color.White)
				};
				// The brush is reused with its centre moved to the bottom middle of rim and a
				// 56-alpha black there, which shades the lower part of the rim.
				pathGradientBrush.CenterColor = Color.FromArgb(56, Color.Black);
				pathGradientBrush.CenterPoint = new PointF(rim.Left + 0.5f * rim.Width, rim.Bottom);
				pathGradientBrush.FocusScales = new PointF(0.94f, 0f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				RectangleF innerRim = rim;
				// innerRim shrinks by 10% of rim's height times (1 + vertical) at both top and
				// bottom, so a larger vertical gives a thicker top crescent. Example: vertical 0
				// and rim height 93.15 trim about 9.3 from each side.
				innerRim.Inflate(0f, -0.1f * (1f + vertical) * rim.Height);
				graphicsPath.Reset();
				// The upper half of rim and the reversed upper half of innerRim close into a
				// crescent along the top rim.
				graphicsPath.AddArc(rim, -180f, 180f);
				graphicsPath.AddArc(innerRim, 0f, -180f);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(32, Color.White)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(0, Color.White);
				// The crescent is white at alpha 32 along its outline and fades to transparent
				// toward the top middle of rim.
				pathGradientBrush.CenterPoint = new PointF(rim.Left + 0.5f * rim.Width, rim.Top);
				pathGradientBrush.FocusScales = new PointF(1f, 0f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				// The highlight is half of outr's width and (0.35 - 0.15*vertical) of its height.
				// Example: vertical 0 and outr 180x90 give 90 x 31.5.
				PointF highlightCorner = new PointF(0.5f, 0.65f + 0.15f * vertical);
				RectangleF highlight = new RectangleF(0f, 0f, (1f - highlightCorner.X) * outr.Width, (1f - highlightCorner.Y) * outr.Height);
				// The coordinates are relative to the sphere centre, because the transform below
				// translates there. The offset centres the highlight horizontally and starts it
				// 48% of outr's height above the centre. Example: (-45, -43.2, 90, 31.5).
				highlight.Offset(-0.5f * highlight.Width, -0.48f * outr.Height);
				PointF sphereCenter = new PointF(outr.Left + 0.5f * outr.Width, outr.Top + 0.5f * outr.Height);
				g.TranslateTransform(sphereCenter.X, sphereCenter.Y);
				// The angle in degrees is 2*(0.5-h)*(15+30v). h 0.5 gives 0, h 0 with v 0 gives
				// 15, and h 1 with v 1 gives -45. ApplyMarbleMask uses the same formula, so the
				// highlight and the light blob turn together.
				g.RotateTransform(2f * (0.5f - horizontal) * (15f + 30f * vertical), MatrixOrder.Prepend);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(highlight);
				// At 90 degrees the gradient runs down the highlight, from alpha 48 at the top to
				// 16 at the bottom.
				linearGradientBrush = new LinearGradientBrush(highlight, Color.FromArgb(48, Color.White), Color.FromArgb(16, Color.White), 90f);
				g.FillPath(linearGradientBrush, graphicsPath);
				// ResetTransform sets the identity matrix, which also replaces any transform g had
				// on entry.
				g.ResetTransform();
			}
			finally
			{
				if (graphicsPath != null)
				{
					graphicsPath.Dispose();
				}
				if (pathGradientBrush != null)
				{
					pathGradientBrush.Dispose();
				}
				if (linearGradientBrush != null)
				{
					linearGradientBrush.Dispose();
				}
			}
		}
		/// <summary>
		/// Draws b once per ring, each time clipped to a smaller ellipse inside r and stretched
		/// over a larger rectangle. Later, smaller clips overwrite the middle, so the centre shows
		/// the most enlarged image.
		/// </summary>
		private static void DrawFisheye(Graphics g, Bitmap b, RectangleF r)
		{
			GraphicsPath graphicsPath = null;
			try
			{
				graphicsPath = new GraphicsPath();
				// There is one ring per 4 pixels of width, with at least 1. Example: width 180
				// gives 45 rings.
				int rings = checked((int)Math.Max(1f, r.Width / 4f));
				for (int i = 0; i < rings; i++)
				{
					RectangleF ringRect = r;
					RectangleF destRect = r;
					// The inset follows a quarter sine, up to 0.25*rings. Example: 100 rings reach
					// about 25 px near the last ring, so steps shrink toward the centre.
					float inset = 0.25f * rings * (float)Math.Sin((float)i / rings * Math.PI / 2.0);
					ringRect.Inflate(-inset, -inset);
					destRect.Inflate(inset, inset);
					graphicsPath.Reset();
					graphicsPath.AddEllipse(ringRect);
					// SetClip replaces the clip on each pass rather than intersecting with the
					// previous one.
					g.SetClip(graphicsPath);
					g.DrawImage(b, destRect);
				}
				// ResetClip leaves g with no clip, not the clip it had on entry.
				g.ResetClip();
			}
			finally
			{
				if (graphicsPath != null)
				{
					graphicsPath.Dispose();
				}
			}
		}
		/// <summary>
		/// Paints a grey light map the size of pic, turns it into per-pixel factors, and scales
		/// pic's saturation and brightness by them. Only lightMask's size matters, because it is
		/// painted black over first.
		/// </summary>
		private static void ApplyMarbleMask(Bitmap pic, float h, float v)
		{
			Bitmap lightMask = null;
			Graphics graphics = null;
			GraphicsPath graphicsPath = null;
			PathGradientBrush pathGradientBrush = null;
			try
			{
				lightMask = new Bitmap(pic);
				graphics = Graphics.FromImage(lightMask);
				graphicsPath = new GraphicsPath();
				RectangleF rect = new RectangleF(0f, 0f, pic.Width, pic.Height);
				// Pixels outside the ellipse stay black, which gives a factor of 0.5 and halves
				// their brightness and saturation.
				graphics.FillRectangle(Brushes.Black, rect);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(rect);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.Black
				};
				pathGradientBrush.CenterColor = Color.FromArgb(128, 64, 64, 64);
				pathGradientBrush.CenterPoint = new PointF(rect.Width / 2f, rect.Height / 2f);
				// First layer: black at the outline toward a half-transparent dark grey over the
				// inner 70%.
				pathGradientBrush.FocusScales = new PointF(0.7f, 0.7f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, 64, 64, 64)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(64, 96, 96, 96);
				pathGradientBrush.CenterPoint = new PointF(rect.Width / 2f, rect.Height / 2f);
				// Second layer: a brighter grey over the inner 20%, fading to transparent at the
				// outline.
				pathGradientBrush.FocusScales = new PointF(0.2f, 0.2f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, 64, 64, 64)
				};
				// The three-argument FromArgb gives an opaque mid-grey that fades outward from a
				// single centre point, because FocusScales is 0.
				pathGradientBrush.CenterColor = Color.FromArgb(128, 128, 128);
				pathGradientBrush.CenterPoint = new PointF(rect.Width / 2f, rect.Height / 2f);
				pathGradientBrush.FocusScales = new PointF(0f, 0f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				// The blob is placed relative to the image centre after the translation. It is
				// centred horizontally, 60% wide and 30% tall, and spans 20% to 50% of the height
				// below the centre before the rotation.
				RectangleF blob = new RectangleF(-0.3f * pic.Width, 0.2f * pic.Height, 0.6f * pic.Width, 0.3f * pic.Height);
				PointF center = new PointF(0.5f * pic.Width, 0.5f * pic.Height);
				graphics.TranslateTransform(center.X, center.Y);
				graphics.RotateTransform(2f * (0.5f - h) * (15f + 30f * v), MatrixOrder.Prepend);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(blob);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, 96, 96, 96)
				};
				// A light grey at alpha 96 in the blob's middle, fading to transparent, raises the
				// factors there.
				pathGradientBrush.CenterColor = Color.FromArgb(96, 208, 208, 208);
				pathGradientBrush.CenterPoint = new PointF(blob.Left + 0.5f * blob.Width, blob.Top + 0.5f * blob.Height);
				pathGradientBrush.FocusScales = new PointF(0.1f, 0.1f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				// pic is rewritten here, which is why callers pass a clone when they need the
				// original.
				ApplyContrastMask(GetContrastMask(lightMask), pic);
			}
			finally
			{
				if (pathGradientBrush != null)
				{
					pathGradientBrush.Dispose();
				}
				if (graphicsPath != null)
				{
					graphicsPath.Dispose();
				}
				if (graphics != null)
				{
					graphics.Dispose();
				}
				if (lightMask != null)
				{
					lightMask.Dispose();
				}
			}
		}
		/// <summary>
		/// Each factor is 0.5 plus the pixel's HSL brightness, which lies in 0..1, so factors run
		/// from 0.5 for black to 1.5 for white. The array is indexed [x, y].
		/// </summary>
		private static float[,] GetContrastMask(Bitmap maskImage)
		{
			float[,] factors = new float[maskImage.Width, maskImage.Height];
			for (int y = 0; y < maskImage.Height; y++)
			{
				for (int x = 0; x < maskImage.Width; x++)
				{
					Color pixel = maskImage.GetPixel(x, y);
					factors[x, y] = 0.5f + pixel.GetBrightness();
				}
			}
			return factors;
		}
		/// <summary>
		/// mask must be at least as large as image, indexed [x, y]. Brightness and saturation are
		/// multiplied by the factor and capped at 0.99, while hue is kept. Example: brightness 0.8
		/// times 1.5 gives 1.2, capped to 0.99.
		/// </summary>
		private static void ApplyContrastMask(float[,] mask, Bitmap image)
		{
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					Color pixel = image.GetPixel(x, y);
					float brightness = pixel.GetBrightness() * mask[x, y];
					float saturation = pixel.GetSaturation() * mask[x, y];
					brightness = Math.Min(brightness, 0.99f);
					saturation = Math.Min(saturation, 0.99f);
					image.SetPixel(x, y, HSBColor.FromHSB(pixel.GetHue(), saturation, brightness));
				}
			}
		}
		/// <summary>
		/// For each pixel, draws that single pixel of image back onto itself with a gamma of 0.5
		/// plus the mask pixel's brightness, so the values range from 0.5 to 1.5. mask must cover
		/// image's size.
		/// </summary>
		public static void ApplyGammaMask(Bitmap image, Bitmap mask)
		{
			Graphics graphics = null;
			ImageAttributes imageAttributes = null;
			try
			{
				graphics = Graphics.FromImage(image);
				imageAttributes = new ImageAttributes();
				for (int y = 0; y < image.Height; y++)
				{
					for (int x = 0; x < image.Width; x++)
					{
						Color pixel = mask.GetPixel(x, y);
						imageAttributes.SetGamma(0.5f + pixel.GetBrightness());
						// The three destination points map the 1x1 source rectangle onto the same
						// pixel.
						graphics.DrawImage(image, new Point[]
						{
							new Point(x, y),
							new Point(checked(x + 1), y),
							new Point(x, checked(y + 1))
						}, new Rectangle(x, y, 1, 1), GraphicsUnit.Pixel, imageAttributes);
					}
				}
			}
			finally
			{
				if (graphics != null)
				{
					graphics.Dispose();
				}
				if (imageAttributes != null)
				{
					imageAttributes.Dispose();
				}
			}
		}
		/// <summary>
		/// Uses the defaults of horizontal 0.5 and vertical 0.
		/// </summary>
		public static void ApplyGlassyEffect(Bitmap bitmap)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				ImageHelper.SetupGraphics(graphics);
				ApplyGlassyEffect(graphics, 0.5f, 0f, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
		}
		public static void ApplyGlassyEffect(Bitmap bitmap, float horizontal, float vertical)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				ImageHelper.SetupGraphics(graphics);
				ApplyGlassyEffect(graphics, horizontal, vertical, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
		}
		public static void ApplyGlassyEffect(Graphics g, float horizontal, float vertical, Rectangle r)
		{
			// Both values are flipped here, so 1 - horizontal further down gives back the caller's
			// horizontal. A caller's vertical of 0 becomes 1.
			horizontal = 1f - horizontal;
			vertical = 1f - vertical;
			Color[] whites = new Color[10];
			Color[] blacks = new Color[10];
			for (int i = 0; i < whites.Length; i++)
			{
				// The integer ramp i*175/9 gives alphas 0, 19, 38, 58, 77, 97, 116, 136, 155 and
				// 175, so index 0 is fully transparent.
				whites[i] = Color.FromArgb(checked(i * opaqueMax / (whites.Length - 1)), Color.White);
				blacks[i] = Color.FromArgb(checked(i * opaqueMax / (whites.Length - 1)), Color.Black);
			}
			// The band is 10% of the shorter side, at least 1. Example: 400x300 gives 30, and
			// quarterBand becomes 7.
			int band = Math.Max(1, checked((int)(0.1f * Math.Min(r.Width, r.Height))));
			int quarterBand = Math.Max(1, band / 4);
			// Clipping to r lets the ellipses centred on its edges show only their inner halves. The
			// caller's clip is put back at the end.
			Region clip = g.Clip;
			g.SetClip(r);
			// A dark ellipse four bands tall is centred on r's top edge. Only its lower half falls
			// inside the clip, and its gradient centre sits at the flipped horizontal fraction of
			// the width.
			RenderHorizontalHalfEllipse(g, blacks[3], blacks[0], horizontal, vertical, checked(new Rectangle(r.Left, r.Top - 2 * band, r.Width, 4 * band)));
			RenderHorizontalHalfEllipse(g, whites[4], whites[0], 1f - horizontal, 0f, new Rectangle(r.Left, checked(r.Top - quarterBand), r.Width, quarterBand));
			// A white ellipse two bands tall is centred on r's bottom edge, with its centre at the
			// caller's horizontal fraction.
			RenderHorizontalHalfEllipse(g, whites[3], whites[0], 1f - horizontal, vertical, checked(new Rectangle(r.Left, r.Bottom - band, r.Width, 2 * band)));
			// Dark ellipses are centred on the left and right edges, 2*vertical*band wide and at
			// least 1. Example: band 30 with a caller vertical of 0 gives width 60, starting 30
			// left of the edge.
			RenderVerticalHalfEllipse(g, blacks[5], blacks[0], 0.5f, 0.15f, checked(new Rectangle(r.Left - (int)(1f * vertical * band), r.Top, Math.Max(1, (int)(2f * vertical * band)), r.Height)));
			RenderVerticalHalfEllipse(g, blacks[4], blacks[0], 0.5f, 0.15f, checked(new Rectangle(r.Right - (int)(1f * vertical * band), r.Top, Math.Max(1, (int)(2f * vertical * band)), r.Height)));
			// The top highlight is inset by quarterBand on the left, top and right, and takes a
			// third of r's height.
			Rectangle rectangle = checked(new Rectangle(r.Left + quarterBand, r.Top + quarterBand, r.Width - 2 * quarterBand, r.Height / 3));
			GraphicsPath gp = null;
			try
			{
				GetRoundedRectangle(ref gp, checked(2 * band), rectangle);
				// The glow centre sits on r's top edge, the caller's horizontal fraction of the
				// width in from the right. Example: 0.25 and width 400 give Right - 100.
				RenderHiliteRect(g, 1f - horizontal, whites[3], whites[0], gp, new PointF(checked(r.Right - (int)((1f - horizontal) * r.Width)), r.Top));
				rectangle = r;
				// Reset is needed because GetRoundedRectangle appends to the path it is given.
				gp.Reset();
				GetRoundedRectangle(ref gp, checked(2 * band), rectangle);
				// The second highlight covers all of r, with its centre on the bottom edge, the
				// caller's horizontal fraction in from the left.
				RenderHiliteRect(g, 1f - horizontal, whites[2], whites[0], gp, new PointF(checked(r.Left + (int)((1f - horizontal) * r.Width)), r.Bottom));
			}
			finally
			{
				if (gp != null)
				{
					gp.Dispose();
				}
				// The clip saved on entry is put back before its Region is disposed.
				g.Clip = clip;
				clip.Dispose();
			}
		}
		/// <summary>
		/// Builds a closed shape from the left middle through the top corners to the bottom right,
		/// then back through the middle along curves. It fills the shape from innerColor at center
		/// to outerColor at the outline.
		/// </summary>
		private static void RenderGlarePath(Graphics g, float h, Color innerColor, Color outerColor, Rectangle r, PointF center)
		{
			GraphicsPath graphicsPath = null;
			PathGradientBrush pathGradientBrush = null;
			try
			{
				graphicsPath = new GraphicsPath();
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Left, checked(r.Top + r.Height / 2)),
					new Point(r.Left, r.Top),
					new Point(r.Right, r.Top),
					new Point(r.Right, r.Bottom)
				});
				// Seven points make two cubic Bezier segments: a start point plus three points per
				// segment.
				graphicsPath.AddBeziers(new Point[]
				{
					new Point(r.Right, r.Bottom),
					new Point(r.Right, checked(r.Bottom - r.Height / 4)),
					new Point(r.Right, r.Bottom),
					checked(new Point(r.Left + r.Width / 2, r.Bottom - r.Height / 4)),
					checked(new Point(r.Left + r.Width / 2, r.Top + r.Height / 2)),
					new Point(r.Left, checked(r.Bottom - r.Height / 4)),
					new Point(r.Left, checked(r.Top + r.Height / 2))
				});
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					outerColor
				};
				pathGradientBrush.CenterColor = innerColor;
				pathGradientBrush.CenterPoint = center;
				pathGradientBrush.FocusScales = new PointF(1f, 0f);
				g.FillPath(pathGradientBrush, graphicsPath);
			}
			finally
			{
				if (pathGradientBrush != null)
				{
					pathGradientBrush.Dispose();
				}
				if (graphicsPath != null)
				{
					graphicsPath.Dispose();
				}
			}
		}
		/// <summary>
		/// Fills p with a radial gradient from innerColor at center to outerColor at the outline.
		/// FocusScales 0 keeps innerColor to a single point. p stays owned by the caller.
		/// </summary>
		private static void RenderHiliteRect(Graphics g, float h, Color innerColor, Color outerColor, GraphicsPath p, PointF center)
		{
			using (PathGradientBrush pathGradientBrush = new PathGradientBrush(p))
			{
				pathGradientBrush.SurroundColors = new Color[]
				{
					outerColor
				};
				pathGradientBrush.CenterColor = innerColor;
				pathGradientBrush.CenterPoint = center;
				pathGradientBrush.FocusScales = new PointF(0f, 0f);
				g.FillPath(pathGradientBrush, p);
			}
		}
		private static void RenderHorizontalHalfEllipse(Graphics g, Color innerColor, Color outerColor, float h, float v, Rectangle r)
		{
			GraphicsPath graphicsPath = null;
			PathGradientBrush pathGradientBrush = null;
			try
			{
				graphicsPath = new GraphicsPath();
				graphicsPath.AddEllipse(r);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					outerColor
				};
				pathGradientBrush.CenterColor = innerColor;
				pathGradientBrush.CenterPoint = new PointF(r.Left + h * r.Width, checked(r.Top + r.Height / 2));
				// The gradient centre sits at fraction h across r and at its vertical middle. The
				// focus covers 60% of the width and v/5 of the height. Example: v = 1 gives 0.2.
				pathGradientBrush.FocusScales = new PointF(0.6f, v / 5f);
				g.FillPath(pathGradientBrush, graphicsPath);
			}
			finally
			{
				if (pathGradientBrush != null)
				{
					pathGradientBrush.Dispose();
				}
				if (graphicsPath != null)
				{
					graphicsPath.Dispose();
				}
			}
		}
		private static void RenderVerticalHalfEllipse(Graphics g, Color innerColor, Color outerColor, float h, float v, Rectangle r)
		{
			GraphicsPath graphicsPath = null;
			PathGradientBrush pathGradientBrush = null;
			try
			{
				graphicsPath = new GraphicsPath();
				graphicsPath.AddEllipse(r);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					outerColor
				};
				pathGradientBrush.CenterColor = innerColor;
				// Here both h and v are fractions of r. Example: v 0.15 puts the centre 15% down
				// and gives a vertical focus of 0.03.
				pathGradientBrush.CenterPoint = new PointF(r.Left + h * r.Width, r.Top + v * r.Height);
				pathGradientBrush.FocusScales = new PointF(0.3f, v / 5f);
				g.FillPath(pathGradientBrush, graphicsPath);
			}
			finally
			{
				if (pathGradientBrush != null)
				{
					pathGradientBrush.Dispose();
				}
				if (graphicsPath != null)
				{
					graphicsPath.Dispose();
				}
			}
		}
		/// <summary>
		/// Returns a new closed trapezoid along one edge of r, whose inner side is inset by width
		/// at both ends. The caller owns the returned path.
		/// </summary>
		private static GraphicsPath GetBorderSegmentPath(Edge edge, int width, Rectangle r)
		{
			GraphicsPath graphicsPath = new GraphicsPath();
			switch (edge)
			{
			case Edge.Top:
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Left, r.Top),
					new Point(r.Right, r.Top),
					checked(new Point(r.Right - width, r.Top + width)),
					checked(new Point(r.Left + width, r.Top + width))
				});
				break;
			case Edge.Left:
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Left, r.Top),
					new Point(r.Left, r.Bottom),
					checked(new Point(r.Left + width, r.Bottom - width)),
					checked(new Point(r.Left + width, r.Top + width))
				});
				break;
			case Edge.Bottom:
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Left, r.Bottom),
					new Point(r.Right, r.Bottom),
					checked(new Point(r.Right - width, r.Bottom - width)),
					checked(new Point(r.Left + width, r.Bottom - width))
				});
				break;
			case Edge.Right:
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Right, r.Top),
					new Point(r.Right, r.Bottom),
					checked(new Point(r.Right - width, r.Bottom - width)),
					checked(new Point(r.Right - width, r.Top + width))
				});
				break;
			}
			graphicsPath.CloseFigure();
			return graphicsPath;
		}
		private static Rectangle GetBorderSegmentRectangle(Edge edge, int width, Rectangle r)
		{
			// A width of zero or less becomes 1.
			width = Math.Max(width, 1);
			Rectangle result = Rectangle.Empty;
			switch (edge)
			{
			case Edge.Top:
				result = new Rectangle(r.Left, r.Top, r.Width, width);
				break;
			case Edge.Left:
				result = new Rectangle(r.Left, r.Top, width, r.Height);
				break;
			case Edge.Bottom:
				// The Bottom and Right strips are width + 1 thick and end on r's bottom and right
				// edges.
				result = checked(new Rectangle(r.Left, r.Bottom - width - 1, r.Right, width + 1));
				break;
			case Edge.Right:
				result = checked(new Rectangle(r.Right - width - 1, r.Top, width + 1, r.Height));
				break;
			}
			return result;
		}
		/// <summary>
		/// Appends a closed rounded rectangle to gp, creating gp if it is null. Each corner arc
		/// sits in a radius-by-radius box at its corner. GraphicsPath joins each segment to the
		/// next.
		/// </summary>
		private static void GetRoundedRectangle(ref GraphicsPath gp, int radius, Rectangle r)
		{
			if (gp == null)
			{
				gp = new GraphicsPath();
			}
			checked
			{
				gp.AddLine(r.Left, r.Bottom - radius, r.Left, r.Top + radius);
				gp.AddArc(r.Left, r.Top, radius, radius, 180f, 90f);
				gp.AddLine(r.Left + radius, r.Top, r.Right - radius, r.Top);
				gp.AddArc(r.Right - radius, r.Top, radius, radius, 270f, 90f);
				gp.AddLine(r.Right, r.Top + radius, r.Right, r.Bottom - radius);
				gp.AddArc(r.Right - radius, r.Bottom - radius, radius, radius, 0f, 90f);
				gp.AddLine(r.Right - radius, r.Bottom, r.Left + radius, r.Bottom);
				gp.AddArc(r.Left, r.Bottom - radius, radius, radius, 90f, 90f);
			}
			gp.CloseFigure();
		}
		private static void GetRoundedHiliteRectangle(ref GraphicsPath gp, int radius, Rectangle r)
		{
			if (gp == null)
			{
				gp = new GraphicsPath();
			}
			checked
			{
				// The sides reach r.Bottom, while the lower arcs reuse the upper start angles (270
				// and 180) and the bottom line runs at Bottom - radius.
				gp.AddLine(r.Left, r.Bottom, r.Left, r.Top + radius);
				gp.AddArc(r.Left, r.Top, radius, radius, 180f, 90f);
				gp.AddLine(r.Left + radius, r.Top, r.Right - radius, r.Top);
				gp.AddArc(r.Right - radius, r.Top, radius, radius, 270f, 90f);
				gp.AddLine(r.Right, r.Top + radius, r.Right, r.Bottom);
				gp.AddArc(r.Right - radius, r.Bottom - radius, radius, radius, 270f, 90f);
				gp.AddLine(r.Right - radius, r.Bottom - radius, r.Left + radius, r.Bottom - radius);
				gp.AddArc(r.Left, r.Bottom - radius, radius, radius, 180f, 90f);
			}
			gp.CloseFigure();
		}
		/// <summary>
		/// Sets up a Graphics on the bitmap and applies the bevel to the whole bitmap.
		/// </summary>
		public static void ApplyRaisedEffect(Bitmap bitmap, float horizontal, float vertical)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				ImageHelper.SetupGraphics(graphics);
				ApplyRaisedEffect(graphics, horizontal, vertical, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
		}
		/// <summary>
		/// Draws nested one-pixel frames inward from r. Top and left are light, right and
		/// bottom are dark, for a raised bevel.
		/// </summary>
		public static void ApplyRaisedEffect(Graphics g, float horizontal, float vertical, Rectangle r)
		{
			horizontal = 1f - horizontal;
			vertical = 1f - vertical;
			// The frame count is 8% of the shorter side, with at least 1. Example: 200x150 gives
			// 12 frames.
			int frames = checked((int)Math.Max(1f, 0.08f * Math.Min(r.Width, r.Height)));
			for (int frame = 0; frame < frames; frame++)
			{
				// Alpha follows the cosine from 45 degrees toward 90 degrees. Example with 12
				// frames: frame 0 gives 180 and frame 11 (86.25 degrees) gives 16, so the frames
				// fade inward.
				int alpha = checked((int)(255.0 * Math.Cos(Math.PI / 4 + frame * (Math.PI / 4) * (1f / frames))));
				Pen whitePen = new Pen(Color.FromArgb(alpha, Color.White));
				Pen silverPen = new Pen(Color.FromArgb(alpha, Color.Silver));
				Pen grayPen = new Pen(Color.FromArgb(alpha, Color.Gray));
				// Four pens are made and disposed on each frame, because their alpha changes per
				// frame.
				Pen blackPen = new Pen(Color.FromArgb(alpha, Color.Black));
				// farX and farY are the far edges for this frame, moving in one pixel per step. The
				// outer frame lies on the last column and row inside r.
				int farX = checked(r.Width - 1 - frame);
				int farY = checked(r.Height - 1 - frame);
				// The right side is gray and the left side silver. Both stop one pixel short of
				// the top and bottom rows, which the white and black lines cover.
				g.DrawLine(grayPen, checked(r.Left + farX), checked(r.Top + farY - 1), checked(r.Left + farX), checked(r.Top + frame + 1));
				g.DrawLine(blackPen, checked(r.Left + farX), checked(r.Top + farY), checked(r.Left + frame), checked(r.Top + farY));
				g.DrawLine(whitePen, checked(r.Left + frame), checked(r.Top + frame), checked(r.Left + farX), checked(r.Top + frame));
				g.DrawLine(silverPen, checked(r.Left + frame), checked(r.Top + frame + 1), checked(r.Left + frame), checked(r.Top + farY - 1));
				whitePen.Dispose();
				silverPen.Dispose();
				grayPen.Dispose();
				blackPen.Dispose();
			}
		}
	}
}
