using MyLibrary;

namespace BatchFiles.Models;

internal static class CipherProvider
{
  /// <summary>
  /// 32 bytes in UTF-8, so the cipher uses AES-256.
  /// </summary>
  private const string Key = "BatchFiles-Password-Cipher-Key32";

  public static Cipher Default { get; } = new Cipher(Key);
}
