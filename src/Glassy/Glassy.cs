using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Glassy
{
	public class Glassy
	{
		private const int opaqueMax = 175;
		private enum Edge
		{
			Right,
			Top,
			Left,
			Bottom
		}
		/// <summary>
		/// Convenience overload: marble look with a centred light (horizontal 0.5, vertical 0), no
		/// lens, over the whole bitmap.
		/// </summary>
		public static void RenderMarbleEffect(Bitmap bitmap)
		{
			Bitmap bitmap2 = null;
			Graphics graphics = null;
			try
			{
				// The clone is the drawing source, because the marble mask rewrites pixels of the
				// source and the target is drawn over at the same time. The clone is disposed only
				// after rendering finishes.
				bitmap2 = (Bitmap)bitmap.Clone();
				graphics = Graphics.FromImage(bitmap);
				PictureMedley.ImageHelper.SetupGraphics(graphics);
				Glassy.RenderMarbleEffect(bitmap2, graphics, false, 0.5f, 0f, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
			finally
			{
				if (graphics != null)
				{
					graphics.Dispose();
				}
				if (bitmap2 != null)
				{
					bitmap2.Dispose();
				}
			}
		}
		/// <summary>
		/// horizontal and vertical set the light; 0.5 horizontal is centred. Both feed the same
		/// rotation formula as ApplyMarbleMask, so the highlight and mask stay aligned.
		/// </summary>
		public static void RenderMarbleEffect(Bitmap bitmap, bool lens, float horizontal, float vertical)
		{
			Bitmap bitmap2 = null;
			Graphics graphics = null;
			try
			{
				bitmap2 = (Bitmap)bitmap.Clone();
				graphics = Graphics.FromImage(bitmap);
				PictureMedley.ImageHelper.SetupGraphics(graphics);
				Glassy.RenderMarbleEffect(bitmap2, graphics, lens, horizontal, vertical, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
			finally
			{
				if (graphics != null)
				{
					graphics.Dispose();
				}
				if (bitmap2 != null)
				{
					bitmap2.Dispose();
				}
			}
		}
		/// <summary>
		/// Draws into g inside r from pic. pic is changed in place by ApplyMarbleMask, so callers
		/// pass a copy. Layer order matters: drop shadow, masked fisheye, rim darkening, rim glint,
		/// top sheen, then the rotated highlight. Each later layer blends over the earlier ones.
		/// </summary>
		public static void RenderMarbleEffect(Bitmap pic, Graphics g, bool lens, float horizontal, float vertical, Rectangle r)
		{
			// outr is the sphere: 90% of r, inset 5% horizontally. Only the lens variant is inset
			// 5% at the top too; otherwise it sits at r.Top to leave room for the shadow below.
			// Example: r 200x100 gives a 180x90 sphere at (10,0) or (10,5).
			RectangleF outr = new RectangleF((float)r.Left + 0.05f * (float)r.Width, (float)r.Top + ((!lens) ? 0f : (0.05f * (float)r.Height)), 0.9f * (float)r.Width, 0.9f * (float)r.Height);
			// In lens mode the full picture is laid down first so the area outside the sphere is
			// not empty.
			if (lens)
			{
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
					// The shadow shifts opposite the light. Example: horizontal 0 on a 200-wide r
					// moves it -10 px. Vertical 1 on 100 high moves it +5 px.
					SizeF sizeF = new SizeF(0.1f * (float)r.Width * (horizontal - 0.5f), 0.05f * (float)r.Height * vertical);
					// The shadow ellipse covers the bottom 35% of r, widened like outr, before the
					// offset is added.
					RectangleF rectangleF = new RectangleF((float)r.Left + sizeF.Width + 0.05f * (float)r.Width, (float)r.Bottom + sizeF.Height - 0.35f * (float)r.Height, 0.9f * (float)r.Width, 0.35f * (float)r.Height);
					graphicsPath.AddEllipse(rectangleF);
					pathGradientBrush = new PathGradientBrush(graphicsPath);
					pathGradientBrush.SurroundColors = new Color[]
					{
						Color.FromArgb(0, Color.Black)
					};
					pathGradientBrush.CenterColor = Color.FromArgb(136, Color.Black);
					pathGradientBrush.CenterPoint = new PointF(rectangleF.Left + 0.5f * rectangleF.Width, rectangleF.Top + 0.5f * rectangleF.Height);
					// The same brush is filled twice: first with a centre alpha of 136, then 255,
					// to deepen the core while the edge stays transparent.
					g.FillPath(pathGradientBrush, graphicsPath);
					pathGradientBrush.CenterColor = Color.FromArgb(255, Color.Black);
					g.FillPath(pathGradientBrush, graphicsPath);
					pathGradientBrush.Dispose();
					pathGradientBrush = null;
				}
				// The mask must run before DrawFisheye because the fisheye samples the already
				// shaded pic.
				Glassy.ApplyMarbleMask(pic, horizontal, vertical);
				Glassy.DrawFisheye(g, pic, outr);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(outr);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(128, Color.Black)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(0, Color.Black);
				pathGradientBrush.CenterPoint = new PointF(outr.Left + 0.5f * outr.Width, outr.Top + 0.5f * outr.Height);
				// A focus of 0.95 keeps the centre clear, so the 128-alpha black darkens only a
				// thin band at the rim.
				pathGradientBrush.FocusScales = new PointF(0.95f, 0.95f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				RectangleF outr2 = outr;
				// The rim ellipse is enlarged slightly, 1.25% across and 1.75% down, so the glint
				// and lower shade straddle the sphere's edge.
				outr2.Inflate(0.0125f * outr.Width, 0.0175f * outr.Height);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(outr2);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(4, Color.White)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(0, Color.White);
				pathGradientBrush.CenterPoint = new PointF(outr2.Left + 0.5f * outr2.Width, outr2.Top + 0.5f * outr2.Height);
				pathGradientBrush.FocusScales = new PointF(0.94f, 0.94f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, Color.White)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(56, Color.Black);
				// With the centre at the bottom edge and focus height 0, the 56-alpha black shades
				// upward from the lower rim.
				pathGradientBrush.CenterPoint = new PointF(outr2.Left + 0.5f * outr2.Width, outr2.Bottom);
				pathGradientBrush.FocusScales = new PointF(0.94f, 0f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				RectangleF rectangleF2 = outr2;
				// The inner arc is squeezed by 10% to 20% of the height as vertical goes from 0 to
				// 1, so a higher vertical gives a thinner crescent.
				rectangleF2.Inflate(0f, -0.1f * (1f + vertical) * outr2.Height);
				graphicsPath.Reset();
				// The upper half of outr2 and the reversed upper half of rectangleF2 close into a
				// crescent along the top rim.
				graphicsPath.AddArc(outr2, -180f, 180f);
				graphicsPath.AddArc(rectangleF2, 0f, -180f);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(32, Color.White)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(0, Color.White);
				pathGradientBrush.CenterPoint = new PointF(outr2.Left + 0.5f * outr2.Width, outr2.Top);
				pathGradientBrush.FocusScales = new PointF(1f, 0f);
				g.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				PointF pointF = new PointF(0.5f, 0.65f + 0.15f * vertical);
				// The highlight is (1-0.5) by (1-Y) of the sphere. Example: vertical 0 gives 50%
				// by 35%, vertical 1 gives 50% by 20%.
				RectangleF rectangleF3 = new RectangleF(0f, 0f, (1f - pointF.X) * (float)outr.Width, (1f - pointF.Y) * (float)outr.Height);
				// The offset centres the highlight horizontally about the origin and raises it to
				// just under the top, for a later translation to the sphere centre.
				rectangleF3.Offset(-0.5f * rectangleF3.Width, -0.48f * (float)outr.Height);
				PointF pointF2 = new PointF((float)outr.Left + 0.5f * (float)outr.Width, (float)outr.Top + 0.5f * (float)outr.Height);
				g.TranslateTransform(pointF2.X, pointF2.Y);
				// The tilt is 0 when horizontal is 0.5. Example: horizontal 0 with vertical 1
				// gives 2*0.5*45 = 45 degrees. Prepend makes the rotation happen about the
				// translated centre.
				g.RotateTransform(2f * (0.5f - horizontal) * (15f + 30f * vertical), MatrixOrder.Prepend);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(rectangleF3);
				linearGradientBrush = new LinearGradientBrush(rectangleF3, Color.FromArgb(48, Color.White), Color.FromArgb(16, Color.White), 90f);
				g.FillPath(linearGradientBrush, graphicsPath);
				// The transform is shared with the caller's Graphics, so it is reset here.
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
		/// Draws b magnified into concentric ellipses of r, outer first. Each smaller ring gets a
		/// more enlarged copy, so the middle bulges.
		/// </summary>
		private static void DrawFisheye(Graphics g, Bitmap b, RectangleF r)
		{
			GraphicsPath graphicsPath = null;
			try
			{
				graphicsPath = new GraphicsPath();
				// There is one ring per 4 px of width, at least 1. Example: width 400 gives 100
				// rings.
				int num = checked((int)Math.Max(1f, r.Width / 4f));
				for (int i = 0; i < num; i = checked(i + 1))
				{
					RectangleF rect = r;
					RectangleF destRect = r;
					// The inset follows a quarter sine, up to 0.25*num. Example: 100 rings reach
					// about 25 px near the last ring, so steps shrink toward the centre.
					float num2 = 0.25f * (float)num * (float)Math.Sin((double)((float)i / (float)num) * 3.1415926535897931 / 2.0);
					rect.Inflate(-num2, -num2);
					destRect.Inflate(num2, num2);
					graphicsPath.Reset();
					graphicsPath.AddEllipse(rect);
					// The clip replaces any earlier clip and is reset after the loop, not
					// restored.
					g.SetClip(graphicsPath);
					g.DrawImage(b, destRect);
				}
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
		/// Builds a grey light mask the size of pic and uses it to scale pic's brightness and
		/// saturation. h and v rotate the highlight blob like the sphere highlight does.
		/// </summary>
		private static void ApplyMarbleMask(Bitmap pic, float h, float v)
		{
			Bitmap bitmap = null;
			Graphics graphics = null;
			GraphicsPath graphicsPath = null;
			PathGradientBrush pathGradientBrush = null;
			try
			{
				bitmap = new Bitmap(pic);
				graphics = Graphics.FromImage(bitmap);
				graphicsPath = new GraphicsPath();
				RectangleF rect = new RectangleF(0f, 0f, (float)pic.Width, (float)pic.Height);
				// The black base leaves corners outside the ellipse at brightness 0, which becomes
				// a factor of 0.5 later.
				graphics.FillRectangle(Brushes.Black, rect);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(rect);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.Black
				};
				pathGradientBrush.CenterColor = Color.FromArgb(128, 64, 64, 64);
				pathGradientBrush.CenterPoint = new PointF((float)rect.Width / 2f, (float)rect.Height / 2f);
				pathGradientBrush.FocusScales = new PointF(0.7f, 0.7f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, 64, 64, 64)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(64, 96, 96, 96);
				pathGradientBrush.CenterPoint = new PointF((float)rect.Width / 2f, (float)rect.Height / 2f);
				pathGradientBrush.FocusScales = new PointF(0.2f, 0.2f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, 64, 64, 64)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(128, 128, 128);
				pathGradientBrush.CenterPoint = new PointF((float)rect.Width / 2f, (float)rect.Height / 2f);
				pathGradientBrush.FocusScales = new PointF(0f, 0f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				// The blob rect is placed relative to the centre because the origin is translated
				// to the middle next. It sits in the lower half before rotation.
				RectangleF rectangleF = new RectangleF(-0.3f * (float)pic.Width, 0.2f * (float)pic.Height, 0.6f * (float)pic.Width, 0.3f * (float)pic.Height);
				PointF pointF = new PointF(0.5f * (float)pic.Width, 0.5f * (float)pic.Height);
				graphics.TranslateTransform(pointF.X, pointF.Y);
				graphics.RotateTransform(2f * (0.5f - h) * (15f + 30f * v), MatrixOrder.Prepend);
				graphicsPath.Reset();
				graphicsPath.AddEllipse(rectangleF);
				pathGradientBrush = new PathGradientBrush(graphicsPath);
				pathGradientBrush.SurroundColors = new Color[]
				{
					Color.FromArgb(0, 96, 96, 96)
				};
				pathGradientBrush.CenterColor = Color.FromArgb(96, 208, 208, 208);
				pathGradientBrush.CenterPoint = new PointF(rectangleF.Left + 0.5f * rectangleF.Width, rectangleF.Top + 0.5f * rectangleF.Height);
				pathGradientBrush.FocusScales = new PointF(0.1f, 0.1f);
				graphics.FillPath(pathGradientBrush, graphicsPath);
				pathGradientBrush.Dispose();
				pathGradientBrush = null;
				Glassy.ApplyContrastMask(Glassy.GetContrastMask(bitmap), pic);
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
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
			}
		}
		/// <summary>
		/// Each factor is 0.5 plus the HSB brightness, so it lies in 0.5..1.5. Black halves a
		/// pixel's value; white raises it by half. The array is indexed [x, y].
		/// </summary>
		private static float[,] GetContrastMask(Bitmap maskImage)
		{
			float[,] array = new float[maskImage.Width, maskImage.Height];
			for (int i = 0; i < maskImage.Height; i = checked(i + 1))
			{
				for (int j = 0; j < maskImage.Width; j = checked(j + 1))
				{
					Color pixel = maskImage.GetPixel(j, i);
					array[j, i] = 0.5f + pixel.GetBrightness();
				}
			}
			return array;
		}
		/// <summary>
		/// mask must be at least image's size. Brightness and saturation are multiplied and capped
		/// at 0.99. Example: brightness 0.8 times 1.5 gives 1.2, capped to 0.99. Hue is kept.
		/// </summary>
		private static void ApplyContrastMask(float[,] mask, Bitmap image)
		{
			for (int i = 0; i < image.Height; i = checked(i + 1))
			{
				for (int j = 0; j < image.Width; j = checked(j + 1))
				{
					Color pixel = image.GetPixel(j, i);
					float val = pixel.GetBrightness() * mask[j, i];
					float val2 = pixel.GetSaturation() * mask[j, i];
					val = Math.Min(val, 0.99f);
					val2 = Math.Min(val2, 0.99f);
					image.SetPixel(j, i, PictureMedley.HSBColor.FromHSB(pixel.GetHue(), val2, val));
				}
			}
		}
		/// <summary>
		/// Per pixel, gamma is 0.5 plus the mask brightness, redrawn 1x1 from image onto itself.
		/// mask must be at least image's size. This is one GDI+ draw per pixel.
		/// </summary>
		public static void ApplyGammaMask(Bitmap image, Bitmap mask)
		{
			Graphics graphics = null;
			ImageAttributes imageAttributes = null;
			try
			{
				graphics = Graphics.FromImage(image);
				imageAttributes = new ImageAttributes();
				for (int i = 0; i < image.Height; i = checked(i + 1))
				{
					for (int j = 0; j < image.Width; j = checked(j + 1))
					{
						Color pixel = mask.GetPixel(j, i);
						imageAttributes.SetGamma(0.5f + pixel.GetBrightness());
						graphics.DrawImage(image, new Point[]
						{
							new Point(j, i),
							new Point(checked(j + 1), i),
							new Point(j, checked(i + 1))
						}, new Rectangle(j, i, 1, 1), GraphicsUnit.Pixel, imageAttributes);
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
		public static void ApplyGlassyEffect(Bitmap bitmap)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				PictureMedley.ImageHelper.SetupGraphics(graphics);
				Glassy.ApplyGlassyEffect(graphics, 0.5f, 0f, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
		}
		public static void ApplyGlassyEffect(Bitmap bitmap, float horizontal, float vertical)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				PictureMedley.ImageHelper.SetupGraphics(graphics);
				Glassy.ApplyGlassyEffect(graphics, horizontal, vertical, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
		}
		/// <summary>
		/// horizontal and vertical are inverted first, so callers give the light position and the
		/// shading falls opposite it.
		/// </summary>
		public static void ApplyGlassyEffect(Graphics g, float horizontal, float vertical, Rectangle r)
		{
			horizontal = 1f - horizontal;
			vertical = 1f - vertical;
			Color[] array = new Color[10];
			Color[] array2 = new Color[10];
			for (int i = 0; i < array.Length; i = checked(i + 1))
			{
				// Alphas ramp as i*175/9 in integer steps: index 2 is 38, 3 is 58, 4 is 77, 5 is
				// 97, and 0 is fully transparent.
				array[i] = Color.FromArgb(checked(i * opaqueMax / (array.Length - 1)), Color.White);
				array2[i] = Color.FromArgb(checked(i * opaqueMax / (array.Length - 1)), Color.Black);
			}
			// The band is 10% of the shorter side, at least 1. Example: 400x300 gives 30, and num5
			// becomes 7.
			int num4 = Math.Max(1, checked((int)(0.1f * (float)Math.Min(r.Width, r.Height))));
			int num5 = Math.Max(1, num4 / 4);
			// Clipping to r lets the ellipses centred on its edges show only their inner halves. The
			// caller's clip is put back at the end.
			Region clip = g.Clip;
			g.SetClip(r);
			Glassy.RenderHorizontalHalfEllipse(g, array2[3], array2[0], horizontal, vertical, checked(new Rectangle(r.Left, r.Top - 2 * num4, r.Width, 4 * num4)));
			Glassy.RenderHorizontalHalfEllipse(g, array[4], array[0], 1f - horizontal, 0f, new Rectangle(r.Left, checked(r.Top - num5), r.Width, num5));
			Glassy.RenderHorizontalHalfEllipse(g, array[3], array[0], 1f - horizontal, vertical, checked(new Rectangle(r.Left, r.Bottom - num4, r.Width, 2 * num4)));
			// The side shades are 2*vertical*band wide and centred on the left or right edge. When
			// vertical becomes 0 after inversion, Max keeps the width at 1.
			Glassy.RenderVerticalHalfEllipse(g, array2[5], array2[0], 0.5f, 0.15f, checked(new Rectangle(r.Left - (int)(1f * vertical * (float)num4), r.Top, Math.Max(1, (int)(2f * vertical * (float)num4)), r.Height)));
			Glassy.RenderVerticalHalfEllipse(g, array2[4], array2[0], 0.5f, 0.15f, checked(new Rectangle(r.Right - (int)(1f * vertical * (float)num4), r.Top, Math.Max(1, (int)(2f * vertical * (float)num4)), r.Height)));
			Rectangle rectangle = checked(new Rectangle(r.Left + num5, r.Top + num5, r.Width - 2 * num5, r.Height / 3));
			GraphicsPath gp = null;
			try
			{
				Glassy.GetRoundedRectangle(ref gp, checked(2 * num4), rectangle);
				// The top highlight's centre sits on the top edge and moves with the light.
				Glassy.RenderHiliteRect(g, 1f - horizontal, array[3], array[0], gp, new PointF((float)checked(r.Right - (int)((1f - horizontal) * (float)r.Width)), (float)r.Top));
				rectangle = r;
				gp.Reset();
				Glassy.GetRoundedRectangle(ref gp, checked(2 * num4), rectangle);
				// The full-frame highlight's centre is mirrored onto the bottom edge.
				Glassy.RenderHiliteRect(g, 1f - horizontal, array[2], array[0], gp, new PointF((float)checked(r.Left + (int)((1f - horizontal) * (float)r.Width)), (float)r.Bottom));
			}
			finally
			{
				if (gp != null)
				{
					gp.Dispose();
				}
				g.Clip = clip;
				clip.Dispose();
			}
		}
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
		/// h is accepted but not read. With focus 0 the colour grades from center out to the path
		/// outline.
		/// </summary>
		private static void RenderHiliteRect(Graphics g, float h, Color innerColor, Color outerColer, GraphicsPath p, PointF center)
		{
			using (PathGradientBrush pathGradientBrush = new PathGradientBrush(p))
			{
				pathGradientBrush.SurroundColors = new Color[]
				{
					outerColer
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
				// The centre is h across the width at mid height. v/5 limits the focus height to
				// 0.2.
				pathGradientBrush.CenterPoint = new PointF((float)r.Left + h * (float)r.Width, (float)checked(r.Top + r.Height / 2));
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
				pathGradientBrush.CenterPoint = new PointF((float)r.Left + h * (float)r.Width, (float)r.Top + v * (float)r.Height);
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
		/// Returns a trapezoid for one side of a bevel of the given width. The caller owns and
		/// disposes the path.
		/// </summary>
		private static GraphicsPath GetBorderSegmentPath(Glassy.Edge edge, int width, Rectangle r)
		{
			GraphicsPath graphicsPath = new GraphicsPath();
			switch (edge)
			{
			case Glassy.Edge.Top:
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Left, r.Top),
					new Point(r.Right, r.Top),
					checked(new Point(r.Right - width, r.Top + width)),
					checked(new Point(r.Left + width, r.Top + width))
				});
				break;
			case Glassy.Edge.Left:
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Left, r.Top),
					new Point(r.Left, r.Bottom),
					checked(new Point(r.Left + width, r.Bottom - width)),
					checked(new Point(r.Left + width, r.Top + width))
				});
				break;
			case Glassy.Edge.Bottom:
				graphicsPath.AddLines(new Point[]
				{
					new Point(r.Left, r.Bottom),
					new Point(r.Right, r.Bottom),
					checked(new Point(r.Right - width, r.Bottom - width)),
					checked(new Point(r.Left + width, r.Bottom - width))
				});
				break;
			case Glassy.Edge.Right:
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
		private static Rectangle GetBorderSegmentRectangle(Glassy.Edge edge, int width, Rectangle r)
		{
			// Width is forced to at least 1 so no segment has zero size.
			width = Math.Max(width, 1);
			Rectangle result = Rectangle.Empty;
			switch (edge)
			{
			case Glassy.Edge.Top:
				result = new Rectangle(r.Left, r.Top, r.Width, width);
				break;
			case Glassy.Edge.Left:
				result = new Rectangle(r.Left, r.Top, width, r.Height);
				break;
			case Glassy.Edge.Bottom:
				result = checked(new Rectangle(r.Left, r.Bottom - width - 1, r.Right, width + 1));
				break;
			case Glassy.Edge.Right:
				result = checked(new Rectangle(r.Right - width - 1, r.Top, width + 1, r.Height));
				break;
			}
			return result;
		}
		/// <summary>
		/// Appends a closed rounded rectangle to gp, creating it if null. The arcs use radius as
		/// the corner box size, so corners are radius/2 round. The caller disposes gp.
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
		public static void ApplyRaisedEffect(Bitmap bitmap, float horizontal, float vertical)
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				PictureMedley.ImageHelper.SetupGraphics(graphics);
				Glassy.ApplyRaisedEffect(graphics, horizontal, vertical, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
		}
		/// <summary>
		/// Draws num nested one-pixel frames inward from r. Top and left are light, right and
		/// bottom are dark, for a raised bevel.
		/// </summary>
		public static void ApplyRaisedEffect(Graphics g, float horizontal, float vertical, Rectangle r)
		{
			horizontal = 1f - horizontal;
			vertical = 1f - vertical;
			// The frame depth is 8% of the shorter side, at least 1. Example: 300 gives 24 frames.
			int num = checked((int)Math.Max(1f, 0.08f * (float)Math.Min(r.Width, r.Height)));
			for (int num2 = 0; num2 < num; num2 = checked(num2 + 1))
			{
				// Alpha is 255*cos(45 degrees plus a fraction of 45). It starts at 180 at the
				// outer frame and falls toward 0 inward.
				int num3 = checked((int)(255.0 * Math.Cos(0.78539816339744828 + (double)num2 * 0.78539816339744828 * (double)(1f / (float)num))));
				Pen pen = new Pen(Color.FromArgb(num3, Color.White));
				Pen pen2 = new Pen(Color.FromArgb(num3, Color.Silver));
				Pen pen3 = new Pen(Color.FromArgb(num3, Color.Gray));
				Pen pen4 = new Pen(Color.FromArgb(num3, Color.Black));
				// num4 and num5 are the far edges for this frame, moving in one pixel per step. The
				// outer frame lies on the last column and row inside r.
				int num4 = checked(r.Width - 1 - num2);
				int num5 = checked(r.Height - 1 - num2);
				g.DrawLine(pen3, checked(r.Left + num4), checked(r.Top + num5 - 1), checked(r.Left + num4), checked(r.Top + num2 + 1));
				g.DrawLine(pen4, checked(r.Left + num4), checked(r.Top + num5), checked(r.Left + num2), checked(r.Top + num5));
				g.DrawLine(pen, checked(r.Left + num2), checked(r.Top + num2), checked(r.Left + num4), checked(r.Top + num2));
				g.DrawLine(pen2, checked(r.Left + num2), checked(r.Top + num2 + 1), checked(r.Left + num2), checked(r.Top + num5 - 1));
				pen.Dispose();
				pen2.Dispose();
				pen3.Dispose();
				pen4.Dispose();
			}
		}
	}
}
