namespace BatchFiles.Models;

using BatchFiles.OperationCommands;

/// <summary>
/// パスワードを復号するクラスを表します。
/// </summary>
internal class PasswordDecryptor : IPasswordDecryptor
{
    /// <summary>
    /// <see cref="PasswordDecryptor"/> クラスの新しいインスタンスを初期化します。
    /// </summary>
    public PasswordDecryptor()
    {
    }

    /// <summary>
    /// <see cref="PasswordDecryptor"/> クラスの既定のインスタンスを取得します。
    /// </summary>
    public static PasswordDecryptor Default { get; } = new();

    /// <inheritdoc/>
    public string Decrypt(string encryptedPassword)
    {
        // Every instance delegates to the same shared cipher provider.
        return CipherProvider.Default.Decrypt(encryptedPassword);
    }
}
