using System;
using System.IO;
using System.Text;

namespace PictureMedley {
  /// <summary>
  /// Follows Windows shortcut files (.lnk) by reading the Shell Link binary format itself, so it
  /// works where there is no Windows shell.
  /// </summary>
  class ShellLink {
    const int HEADER_SIZE = 76;
    const int HAS_LINK_TARGET_ID_LIST = 0x1;
    const int HAS_LINK_INFO = 0x2;
    const int VOLUME_ID_AND_LOCAL_BASE_PATH = 0x1;

    /// <summary>
    /// A shortcut file gives back the path it points to; any other path, and a shortcut that
    /// can't be read, comes back unchanged.
    /// </summary>
    public static string FollowLink (string path) {
      if (!string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase) || !File.Exists(path)) {
        return path;
      }
      try {
        string target = ReadTarget(File.ReadAllBytes(path));
        return target ?? path;
      }
      catch (Exception e) {
        if (e is IOException || e is UnauthorizedAccessException || e is ArgumentException) {
          return path;
        }
        throw;
      }
    }

    /// <summary>
    /// The local base path followed by the common path suffix, or null when the link holds none.
    /// </summary>
    static string ReadTarget (byte[] link) {
      if (link.Length < HEADER_SIZE || BitConverter.ToInt32(link, 0) != 0x4C) {
        return null;
      }
      int flags = BitConverter.ToInt32(link, 20);
      int offset = HEADER_SIZE;
      if ((flags & HAS_LINK_TARGET_ID_LIST) != 0) {
        offset += 2 + BitConverter.ToUInt16(link, offset);
      }
      if ((flags & HAS_LINK_INFO) == 0) {
        return null;
      }
      int linkInfoFlags = BitConverter.ToInt32(link, offset + 8);
      if ((linkInfoFlags & VOLUME_ID_AND_LOCAL_BASE_PATH) == 0) {
        return null;
      }
      int localBasePathOffset = BitConverter.ToInt32(link, offset + 16);
      int commonPathSuffixOffset = BitConverter.ToInt32(link, offset + 24);
      string target = ReadString(link, offset + localBasePathOffset) + ReadString(link, offset + commonPathSuffixOffset);
      return target.Length > 0 ? target : null;
    }

    static string ReadString (byte[] link, int start) {
      int end = Array.IndexOf(link, (byte)0, start);
      if (end < 0) {
        throw new ArgumentException("Unterminated string in shortcut");
      }
      return Encoding.Default.GetString(link, start, end - start);
    }
  }
}
