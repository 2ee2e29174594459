/*
 * Static image utilities for building small copies of pictures. ZoomAndTrim and Scale work out
 * sizes, the matrix helpers return colour transforms for drawing, and SaveJpeg writes JPEGs with
 * the encoder GetEncoderInfo finds. GenerateImage loads one picture, shrinks it with Scale, draws
 * it into a new bitmap and saves it in the source's format. GetFileNames turns a mix of files and
 * folders into a flat list of picture paths, walking folders recursively and keeping only
 * extensions that IsSupportedTileFileType accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace PictureMedley
{
	public class ImageHelper
	{
		private string currentDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);

        /// <summary>
        /// Sets every quality option to its high-quality value; SourceOver makes later drawing
        /// blend over existing pixels by their alpha instead of replacing them.
        /// </summary>
        public static void SetupGraphics(Graphics g)
        {
            g.CompositingMode = CompositingMode.SourceOver;
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
        }

        /// <summary>
        /// Returns the centred region of the source that has the target's aspect ratio, trimming
        /// the surplus from top and bottom or from both sides. For a 400x300 source and a 100x100
        /// target, targetAspect 1 is not above 1.333, so the width becomes 300*1 = 300 and X =
        /// (400-300)/2 = 50, giving (50, 0, 300, 300).
        /// </summary>
        public static Rectangle ZoomAndTrim(Size sourceSize, Size targetSize)
        {
			Single targetAspect = (Single)targetSize.Width / (Single)targetSize.Height;
			Single sourceAspect = (Single)sourceSize.Width / (Single)sourceSize.Height;
			Size tileSize = sourceSize;
			Point location = new Point(0, 0);

			if (targetAspect > sourceAspect)
			{
				// ----
				// xxxx
				// xxxx
				// ----
				tileSize.Height = (int)(tileSize.Width / targetAspect);
				location.Y = (sourceSize.Height - tileSize.Height) / 2;
			}
			else
			{
				// |xx|
				// |xx|
				// |xx| etc
				tileSize.Width = (int)(tileSize.Height * targetAspect);
				location.X = (sourceSize.Width - tileSize.Width) / 2;
			}

			return new Rectangle(location, tileSize);
        }

        /// <summary>
        /// Quality goes to the standard GDI+ JPEG quality parameter, which takes 0 to 100.
        /// </summary>
        public static void SaveJpeg(Image bitmap, string filename, int quality)
        {
            // Encoder parameter for image quality
            EncoderParameter qualityParam = new EncoderParameter(Encoder.Quality, (long)quality);
            // Jpeg image codec
            ImageCodecInfo jpegCodec = GetEncoderInfo("image/jpeg");
            // Encoder parameters
            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            // Save with given quality
            bitmap.Save(filename, jpegCodec, encoderParams);
        }

        //Returns the image codec with the given mime type
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Get image codecs for all image formats
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();

            // Find the correct image codec
            for (int i = 0; i < codecs.Length; i++)
                if (codecs[i].MimeType == mimeType)
                {
                    return codecs[i];
                }
            // Null when no installed encoder reports this mime type.
            return null;
        }

        /// <summary>
        /// Sets the longer side to ScaleTo and scales the other in proportion, truncating toward
        /// zero; a square takes the else branch. For 400x300 and ScaleTo 200, Height is not
        /// greater, so Height = 200*300/400 = 150 and Width = 200.
        /// </summary>
        public static void Scale(ref int Width, ref int Height, int ScaleTo)
        {
            //Returns a scaled version of a specified size
            //This is used to return a scaled size for use in resizing an image

            if (Width <= 0 | Height <= 0 | ScaleTo <= 0)
            {
                // Also keeps the divisions below from dividing by zero.
                throw new ArgumentOutOfRangeException();
            }
            else
            {
                if (Height > Width)
                {

                    //Using Ref variables since this routine needs to return two values.
                    Width = (int)((float)ScaleTo * (float)Width / Height);
                    Height = ScaleTo;
                }
                else
                {
                    Height = (int)((float)ScaleTo * (float)Height / Width);
                    Width = ScaleTo;
                }
            }
        }

        /// <summary>
        /// Scales each colour channel by 0.9 to 1.1 according to the matching component of
        /// direction: 0 gives 0.9, 255 gives 1.1 and 128 about 1.0004. Alpha is left as it is, and
        /// the last row adds 0.001 to each colour channel.
        /// </summary>
        public static ColorMatrix GetTintMatrix(Color direction)
        {
            float rTintValue = 0.9f + 0.2f * direction.R / 255;
            float gTintValue = 0.9f + 0.2f * direction.G / 255;
            float bTintValue = 0.9f + 0.2f * direction.B / 255;
            float[][] colorMatrixElements = { 
			                               new float[] {rTintValue,  0,  0,  0, 0},
			                               new float[] {0,  gTintValue,  0,  0, 0},
			                               new float[] {0,  0,  bTintValue,  0, 0},
			                               new float[] {0,  0,  0,  1, 0},
			                               new float[] {.001f, .001f, .001f, 0, 1}
		                               };

            return new ColorMatrix(colorMatrixElements);
        }

        public static ColorMatrix GetAlphaMatrix(byte alpha)
        {
            // Alpha 128 gives about 0.502, so only the alpha channel is multiplied and the colours
            // stay unchanged.
            float a = (float)alpha / 255;
            float[][] colorMatrixElements = {
			                               new float[] {1,  0,  0,  0, 0},
			                               new float[] {0,  1,  0,  0, 0},
			                               new float[] {0,  0,  1,  0, 0},
			                               new float[] {0,  0,  0,  a, 0},
			                               new float[] {0, 0, 0, 0, 1}};
            return new ColorMatrix(colorMatrixElements);
        }

        /// <summary>
        /// The longer side of the result is always size pixels, so an input smaller than that is
        /// enlarged.
        /// </summary>
        public static void GenerateImage(int size, string input, string output)
        {	
            Bitmap source = null;
            Bitmap target = null;
            Graphics g = null;

            try
            {
                source = new Bitmap(input);
                int width = source.Width;
                int height = source.Height;

                Scale(ref width, ref height, size);

                target = new Bitmap(width, height);
                g = Graphics.FromImage(target);

                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                g.DrawImage(source, 0, 0, width, height);
                // Saved in the source's own format, as the output keeps its extension; formats with
                // no encoder, such as metafiles, come out as PNG.
                target.Save(output, source.RawFormat);

                // Reached only after the save succeeds; any exception in this block is caught and
                // discarded, and the finally still disposes whatever was created.
                FileDateTime.CopyDateTime(input, output);
            }
            catch
            {
            }
            finally
            {
                // Disposes in reverse order of creation, the Graphics first, since it draws into
                // target.
                if (g != null) g.Dispose();
                if (target != null) target.Dispose();
                if (source != null) source.Dispose();
            }
		}

        public static List<string> GetFileNames(string[] fileNames)
        {
            List<string> allFiles = new List<string>();
            foreach (String fileName in fileNames)
                GetFileNames(allFiles, fileName);
            
            return allFiles;
        }

        private static void GetFileNames(List<string> files, string directory)
		{
			// The path goes through ShellLink.FollowLink first; if the result is an existing file
			// it is filtered by extension, otherwise it is walked as a folder.
			directory = ShellLink.FollowLink(directory);
            if (File.Exists(directory))
            {
                if (IsSupportedTileFileType(directory))
                    files.Add(directory);
            }
            else
            {
                // Subfolders are walked before the folder's own files, so deeper pictures come
                // first in the list; subfolders are not filtered by attributes.
                foreach (string innerDirectory in Directory.GetDirectories(directory))
                    GetFileNames(files, innerDirectory);
                
                foreach (string file in Directory.GetFiles(directory))
                {
                    // Hidden, system and temporary files are skipped here, but a path named
                    // directly in the input list is not checked this way.
                    if ((File.GetAttributes(file) & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) == 0)
                    {
                        string linkTarget = ShellLink.FollowLink(file);
                        if (File.Exists(linkTarget))
                        {
                            if (IsSupportedTileFileType(linkTarget))
                                files.Add(linkTarget);
                        }
                        else
                        {
                            GetFileNames(files, linkTarget);
                        }
                    }
                }
            }
		}

        public static bool IsSupportedTileFileType(string filename)
        {
            // Lowercasing lets ".JPG" match as ".jpg."; a name with no extension gives an empty
            // string, which the length test rejects.
            string extension = Path.GetExtension(filename).ToLower();

            // Both ends of the extension must meet a dot in the joined list, so fragments such as
            // ".jp" or ".pn" don't match.
            return ((extension.Length > 0) && (".jpg.jpeg.png.bmp.wmf.emf.gif.".Contains(extension + ".")));
        }
	}
}
