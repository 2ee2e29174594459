/*
 * Writes shortcut files byte by byte and checks how ShellLink and ImageHelper.GetFileNames read
 * them. A shortcut to a folder, found inside a chosen folder, gives that folder's pictures. Paths
 * that are not links, and links that are truncated or have the wrong first byte, come back from
 * FollowLink unchanged.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Xunit;

namespace PictureMedley.Tests {
  public class ShellLinkTests {
    /// <summary>
    /// A shortcut as the Shell Link format lays it out: header, optional ID list, and a LinkInfo
    /// whose local base path and common path suffix give the target.
    /// </summary>
    static byte[] Shortcut (string basePath, string suffix, bool withIdList) {
      // The fixed 76 byte header starts as zeros; only its first byte and flag byte 20 are set.
      List<byte> link = new List<byte>(new byte[76]);
      link[0] = 0x4C;
      link[20] = (byte)(0x2 | (withIdList ? 0x1 : 0));
      if (withIdList) {
        link.AddRange(new byte[] { 3, 0, 9, 9, 9 });
      }
      byte[] baseBytes = Encoding.UTF8.GetBytes(basePath + "\0");
      byte[] suffixBytes = Encoding.UTF8.GetBytes(suffix + "\0");
      int headerSize = 28;
      // Seven 4 byte fields make the 28 byte LinkInfo header. The first is the total length:
      // header, base path and suffix. The fifth points just past the header, where the base path
      // starts, and the last points where the suffix starts.
      int[] fields = { headerSize + baseBytes.Length + suffixBytes.Length, headerSize, 1, 0, headerSize, 0,
                       headerSize + baseBytes.Length };
      foreach (int field in fields) {
        link.AddRange(System.BitConverter.GetBytes(field));
      }
      // Both strings are null terminated, so the reader can find where each one ends.
      link.AddRange(baseBytes);
      link.AddRange(suffixBytes);
      return link.ToArray();
    }

    [Fact]
    public void LinkToAFolderGivesThePicturesOfThatFolder () {
      using (TestPictures pictures = new TestPictures()) {
        string linked = pictures.SaveSolid(Path.Combine("linked", "a.png"), Color.Red);
        Directory.CreateDirectory(Path.Combine(pictures.Folder, "chosen"));
        File.WriteAllBytes(Path.Combine(pictures.Folder, "chosen", "pictures.lnk"),
                           Shortcut(Path.Combine(pictures.Folder, "link"), "ed", true));

        List<string> files = ImageHelper.GetFileNames(new[] { Path.Combine(pictures.Folder, "chosen") });

        Assert.Equal(new[] { linked }, files);
      }
    }

    [Fact]
    public void OtherPathsAndUnreadableLinksComeBackUnchanged () {
      using (TestPictures pictures = new TestPictures()) {
        string plain = pictures.SaveSolid("plain.png", Color.Red);
        string truncated = Path.Combine(pictures.Folder, "truncated.lnk");
        File.WriteAllBytes(truncated, new byte[] { 0x4C, 0, 0, 0, 1 });
        string wrongHeader = Path.Combine(pictures.Folder, "wrong.lnk");
        // An empty suffix, so the target is the base path alone.
        byte[] link = Shortcut("/somewhere", "", false);
        link[0] = 0x4D;
        File.WriteAllBytes(wrongHeader, link);
        string cutShort = Path.Combine(pictures.Folder, "cut.lnk");
        // 90 bytes keeps the header but cuts the LinkInfo short.
        File.WriteAllBytes(cutShort, new List<byte>(Shortcut("/somewhere", "", false)).GetRange(0, 90).ToArray());
        string target = Path.Combine(pictures.Folder, "plain.lnk");
        File.WriteAllBytes(target, Shortcut(plain, "", false));

        Assert.Equal(plain, ShellLink.FollowLink(plain));
        Assert.Equal(truncated, ShellLink.FollowLink(truncated));
        Assert.Equal(wrongHeader, ShellLink.FollowLink(wrongHeader));
        Assert.Equal(cutShort, ShellLink.FollowLink(cutShort));
        Assert.Equal(plain, ShellLink.FollowLink(target));
      }
    }
  }
}
