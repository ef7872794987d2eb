using MyLibrary;

namespace BatchFiles.Models;

internal static class CipherProvider
{
  /// <summary>
  /// The key is passed to Cipher literally rather than through this constant.
  /// </summary>
  private const string Key = "REPLACE_WITH_CIPHER_KEY";

  public static Cipher Default { get; } = new Cipher("REPLACE_WITH_CIPHER_KEY");
}
