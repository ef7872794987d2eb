namespace BatchFiles.OperationCommands;

/// <summary>
/// パスワードを複合するインターフェースです。
/// </summary>
public interface IPasswordDecryptor
{
    /// <summary>
    /// パスワードを複合化します。
    /// </summary>
    /// <param name="encryptedPassword">複合前のパスワード。</param>
    /// <returns>複合後のパスワード。</returns>
    string Decrypt(string encryptedPassword);
}
