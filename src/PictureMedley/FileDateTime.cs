using System.Drawing.Drawing2D;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PictureMedley
{
	public class FileDateTime
	{
		public static void CopyDateTime(string file1, string file2)
		{
			// Timestamps are copied from file1 onto file2. Both files must exist.
			File.SetCreationTime(file2, File.GetCreationTime(file1));
			File.SetLastAccessTime(file2, File.GetLastAccessTime(file1));
			File.SetLastWriteTime(file2, File.GetLastWriteTime(file1));
		}
	}
}
