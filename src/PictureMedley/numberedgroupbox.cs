/*
 * Paints a panel with its own chrome: a title strip whose white gradient fades downward behind the
 * Text, and a badge at the left showing either a large two-tone step number or, once an image is
 * assigned, that image scaled to fit a 45 by 50 box. Setting Number or Image repaints at once. The
 * title brush is rebuilt on every paint, and it and the title font are released on dispose.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace PictureMedley {
	public class NumberedGroupBox : Panel {

		System.ComponentModel.Container components = null;

		Font titleFont = null;
		LinearGradientBrush titleBrush;

		/// <summary>
		/// The box that an assigned image is fitted into, keeping its aspect ratio.
		/// </summary>
		Size numberPanelSize = new Size (45, 50);
		Point numberPanelLocation = new Point (5, 25);
		string number = "1";

		float scaleFactor;

		Image image = null;

		public NumberedGroupBox() {
			SuspendLayout();

			this.Text = "Step 1: Put Instructions Here";
			this.Size = new Size (440,144);

			this.titleFont = new Font (this.Font.FontFamily, 10, FontStyle.Regular);

			this.SetStyle (ControlStyles.SupportsTransparentBackColor, true);
			this.SetStyle (ControlStyles.UserPaint, true);
			this.SetStyle (ControlStyles.AllPaintingInWmPaint, true);

			this.ResumeLayout (false);
		}

		/// <summary>
		/// Re-exposes Text in the designer's property grid, where it holds the title.
		/// </summary>
		[Browsable(true)]
		public override string Text {
			get { return base.Text;    }
			set { base.Text = value; }
		}


		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
				if (titleFont != null){
					titleFont.Dispose();
					titleFont = null;
				}
				if (titleBrush != null){
					titleBrush.Dispose();
					titleBrush = null;
				}
			}
			base.Dispose( disposing);
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);
			// The badge is drawn before the title so that the title strip overlays it.
			if (image == null)
				this.RenderNumber (e);
			else 
				this.RenderImage (e);
			RectangleF textRect = new RectangleF (new PointF (0,0), e.Graphics.MeasureString (Text, titleFont));
			if (titleBrush != null)
				titleBrush.Dispose();
			// Rebuilt on each paint because its height follows the measured text, and the previous
			// brush is disposed first.
			titleBrush = new LinearGradientBrush (textRect, Color.FromArgb(150, 255, 255, 255), Color.FromArgb (0, 255,255,255), LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(titleBrush, new RectangleF (0, 0, this.Width, textRect.Height)); 
			e.Graphics.DrawString(Text, this.titleFont, Brushes.Black, new PointF (1, 1));
		}

		private void RenderImage(PaintEventArgs e) {
			e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
			e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			e.Graphics.TranslateTransform (numberPanelLocation.X, numberPanelLocation.Y);
			e.Graphics.ScaleTransform (scaleFactor, scaleFactor);
			e.Graphics.DrawImageUnscaled (image, 0, 0);
			e.Graphics.ResetTransform ();
		}

		private void RenderNumber(PaintEventArgs e) {
			GraphicsPath numberPath = new GraphicsPath();
			FontFamily numberFamily = new FontFamily ("Times New Roman");
			StringFormat numberFormat = new StringFormat (StringFormatFlags.NoWrap);
			numberPath.AddString(this.Number, numberFamily, 1, 72, this.numberPanelLocation, numberFormat);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			// Fills a lighter full-size number, then a darker copy at 0.75 scale on top of it; the
			// later (10, 20) shift is in scaled units, so it moves 7.5 by 15 pixels.
			e.Graphics.TranslateTransform (-5, -10);
			LinearGradientBrush numberBrush = new LinearGradientBrush (new PointF (0, 0), new PointF (36, 72), SystemColors.ControlLightLight, SystemColors.Control);
			e.Graphics.FillPath (numberBrush, numberPath);
			numberBrush.Dispose ();
			e.Graphics.ScaleTransform (0.75f, 0.75f);
			e.Graphics.TranslateTransform (10, 20);
			numberBrush = new LinearGradientBrush (new PointF (0, 72), new PointF (36, 0), SystemColors.ControlLight, SystemColors.ControlDark);
			e.Graphics.FillPath (numberBrush, numberPath);
			numberBrush.Dispose ();
			numberFormat.Dispose ();
			numberFamily.Dispose ();
			numberPath.Dispose ();
			// Clears the translate and scale so the title is drawn in untransformed coordinates, as
			// after RenderImage.
			e.Graphics.ResetTransform ();
		}

		public string Number {
			get { return this.number;    }
			set { number = value; Refresh (); }
		}

		public Image Image {
			get { return this.image;    }
			set { 
				// A null value is ignored, so the badge cannot be switched back to the number.
				if (value != null) {
					image = value;
					// For example, a 90 by 50 image gives scales of 0.5 and 1.0, and the smaller,
					// 0.5, draws it at 45 by 25.
					float widthScale = (float)this.numberPanelSize.Width / image.Width;
					float heightScale = (float)this.numberPanelSize.Height / image.Height;
					scaleFactor = Math.Min (widthScale, heightScale);
					Refresh();
				}
			}
		}

	}
}
