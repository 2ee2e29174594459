/*
 * Turns hue in degrees plus saturation and brightness fractions into an opaque Color: zero
 * brightness or saturation gives a grey, otherwise each channel is read off one shared
 * piecewise-linear curve, with red and blue shifted a third of the hue circle away from green.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PictureMedley
{
	/// <summary>
	/// Converts hue, saturation and brightness values to a Color.
	/// </summary>
	internal class HSBColor
	{
		public static Color FromHSB(float hue, float saturation, float brightness)
		{
			double r = brightness;
			double g = brightness;
			double b = brightness;

			if(brightness != 0)
			{
				if(saturation != 0)
				{
					double temp2;

					// temp2 and temp1 bound the channel range around brightness; brightness 0.5
					// and saturation 1 give 1 and 0.
					if(brightness <= 0.5)
						temp2 = brightness * (1+saturation);
					else
						temp2 = brightness + saturation - brightness * saturation;

					double temp1 = 2*brightness - temp2;
					double[] temp3 = new double[3];
					temp3[0] = hue/360.0 + 1.0/3.0;
					temp3[1] = hue/360.0;
					temp3[2] = hue/360.0 - 1.0/3.0;
	
					double[] colours = new double[3];

					for(int i=0; i<3; i++)
					{
						if(temp3[i] < 0)
							temp3[i] += 1;

						if(temp3[i] > 1)
							temp3[i] -= 1;

						// With hue 0, red sits at 1/3 and takes temp2, while green (0) and blue
						// (wrapped to 2/3) take temp1, giving pure red.
						if(6*temp3[i] < 1)
							colours[i] = temp1 + (temp2 - temp1) * temp3[i] * 6;
						else if(2*temp3[i] < 1)
							colours[i] = temp2;
						else if(3*temp3[i] < 2)
							colours[i] = temp1 + (temp2 - temp1) * (2.0/3.0 - temp3[i]) * 6;
						else
							colours[i] = temp1;
					}

					r = colours[0];
					g = colours[1];
					b = colours[2];
				}
			}

			// Channels are truncated rather than rounded.
			return Color.FromArgb((int)(255.0*r), (int)(255.0*g), (int)(255.0*b));
		}
	}
}
