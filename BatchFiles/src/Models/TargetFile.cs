using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BatchFiles.Models;

using MyLibrary;

/// <summary>
/// ファイル操作の対象を表します。
/// </summary>
internal class TargetFile
{
    /// <summary>
    /// 指定した情報を使用して、<see cref="TargetFile"/> クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="fileSystemInfo">ファイルやフォルダーの情報。</param>
    public TargetFile(FileSystemInfo fileSystemInfo)
    {
        this.FileSystemInfo = fileSystemInfo;
    }

    /// <summary>
    /// ファイルやフォルダーの情報を取得します。
    /// </summary>
    public FileSystemInfo FileSystemInfo { get; }

    /// <summary>
    /// テストの結果を取得、または設定します。
    /// </summary>
    public string TestResult { get; set; }

    /// <summary>
    /// 指定したパスに対応するファイルやフォルダーがあれば、<see cref="TargetFile"/> クラスの新しいインスタンスを初期化して取得し、なければ Null を返します。
    /// </summary>
    /// <param name="path">ファイルやフォルダーのパス。</param>
    /// <param name="knownAsDirectory">指定したパスがフォルダーのパスにわかるかどうかを示す値。</param>
    /// <param name="knownAsFile">指定したパスがファイルのパスにわかるかどうかを示す値。</param>
    /// <returns>指定したパスに対応するファイルかフォルダーの <see cref="TargetFile"/> クラス、またはファイルやフォルダーがない場合は null。</returns>
    /// <exception cref="ArgumentNullException">path に Null が指定されました。</exception>
    /// <exception cref="ArgumentException">path に空の文字列か空白文字だけの文字列が指定されました。</exception>
    /// <exception cref="ArgumentException">knownAsDirectory と knownAsFile の両方に True が指定されました。</exception>
    /// <remarks>
    /// path の末尾に区切り文字がなくとも、フォルダーのパスを返すことがあります。
    /// </remarks>
    public static TargetFile CreateWhenExists(string path, bool knownAsDirectory = false, bool knownAsFile = false)
    {
        // Both flags set is contradictory, so it is rejected before any file system access.
        if (knownAsDirectory && knownAsFile)
        {
            throw new ArgumentException($"{nameof(knownAsDirectory)} と {nameof(knownAsFile)} の両方に True が指定されました。");
        }

        var fileSystemInfo = path.CreateFileSystemInfoWhenExists(knownAsDirectory, knownAsFile);

        if (fileSystemInfo is not null)
        {
            return new TargetFile(fileSystemInfo);
        }

        // Returns null when nothing exists at the path.
        return default;
    }

    /// <summary>
    /// 指定したファイルやフォルダーと同じ情報がコレクション内にあるか調べます。
    /// </summary>
    /// <param name="collection">ファイルやフォルダーのコレクション。</param>
    /// <param name="value">検索するファイルかフォルダー。</param>
    /// <returns>指定したファイルやフォルダーと同じ情報がコレクション内にあるかどうかを示す値。</returns>
    /// <exception cref="ArgumentNullException">collection に Null が指定されました。</exception>
    public static bool Find(IEnumerable<TargetFile> collection, TargetFile value)
    {
        // The kind is compared along with the path, so a file and a folder with the same full path
        // do not match.
        bool valueIsDirectory = value.FileSystemInfo is DirectoryInfo;
        string path = value.FileSystemInfo.GetFullPath();

        // A null collection or value throws when it is used below.
        if (valueIsDirectory)
        {
            return collection.Any(item => item.FileSystemInfo is DirectoryInfo && item.FileSystemInfo.GetFullPath() == path);
        }
        else
        {
            return collection.Any(item => item.FileSystemInfo is FileInfo && item.FileSystemInfo.GetFullPath() == path);
        }
    }
}
