using System.IO;
using System.Linq;

namespace MyLibrary;

/// <summary>
/// FileSystemInfo に関する拡張メソッド
/// </summary>
public static class FileSystemInfoExtensions
{
    /// <summary>
    /// 指定したパスがディレクトリまたはファイルとして存在する場合、 FileSystemInfo のインスタンスを作成する。
    /// </summary>
    /// <param name="path">パス</param>
    /// <param name="knownAsDirectory">既にディレクトリとして判明しているかどうか</param>
    /// <param name="knownAsFile">既にファイルとして判明しているかどうか</param>
    public static FileSystemInfo? CreateFileSystemInfoWhenExists(this string path, bool knownAsDirectory = false, bool knownAsFile = false)
    {
        // Both flags set would skip both existence checks, so the combination is rejected.
        if (knownAsDirectory && knownAsFile) throw ExceptionExtensions.CreateArgumentExceptionForDebug("knownAsDirectory と knownAsFile の両方に True が指定されました。");
        // knownAsFile skips the directory probe and knownAsDirectory skips the file probe, saving
        // one file-system call.
        if (!knownAsFile && Directory.Exists(path)) return new DirectoryInfo(path);
        if (!knownAsDirectory && File.Exists(path)) return new FileInfo(path);
        return null;
    }

    /// <summary>
    /// 絶対パスを取得する。<br/>
    /// ディレクトリの場合は末尾にディレクトリ セパレータを付けない。
    /// </summary>
    /// <param name="file">ファイル情報</param>
    public static string GetFullPath(this FileSystemInfo file) => file is DirectoryInfo ? Path.TrimEndingDirectorySeparator(Path.GetFullPath(file.FullName)) : Path.GetFullPath(file.FullName);

    /// <summary>
    /// 同一の <see cref="FileSystemInfo" /> があるかどうかを返す。
    /// </summary>
    /// <param name="collection">列挙したコレクション</param>
    /// <param name="file">比較対象の <see cref="FileSystemInfo" /></param>
    /// <returns>同一の <see cref="FileSystemInfo" /> があるかどうか</returns>
    /// <remarks>
    /// パスに対する文字列比較で評価する。
    /// 同一であれば相対パス表記であっても True を返す。
    /// ディレクトリはディレクトリ同士、ファイルはファイル同士のマッチングを行う。
    /// ファイルとディレクトリその逆のマッチングは行わない。
    /// </remarks>
    public static bool Find(IEnumerable<FileSystemInfo> collection, FileSystemInfo file)
    {
        var path = GetFullPath(file);
        // The comparison is an ordinal string equality, so paths differing only in letter case do
        // not match, even on a case-insensitive file system.
        return file is DirectoryInfo
            ? collection.Any(item => item is DirectoryInfo && GetFullPath(item) == path)
            : collection.Any(item => item is FileInfo && GetFullPath(item) == path);
    }
}
