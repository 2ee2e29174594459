using System.Drawing.Drawing2D;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PictureMedley
{
	public class FileDateTime
	{
		public static void CopyDateTime(string sourceFile, string targetFile)
		{
			// Timestamps are copied from sourceFile onto targetFile. Both files must exist.
			File.SetCreationTime(targetFile, File.GetCreationTime(sourceFile));
			File.SetLastAccessTime(targetFile, File.GetLastAccessTime(sourceFile));
			File.SetLastWriteTime(targetFile, File.GetLastWriteTime(sourceFile));
		}
	}
}
