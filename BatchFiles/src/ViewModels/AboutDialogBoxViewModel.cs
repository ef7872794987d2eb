using System;
using System.Collections.Generic;
using System.Linq;
using BatchFiles.Models.OperationCommands;

namespace BatchFiles.ViewModels;

/// <summary>
/// 「バージョン情報」ダイアログボックスに紐づく ViewModel。
/// </summary>
internal class AboutDialogBoxViewModel : DialogBoxViewModel {
    /// <summary>
    /// アプリケーションの名称。
    /// </summary>
    public string ApplicationName => "ファイルを一括処理するアプリ";

    /// <summary>
    /// アプリケーションのバージョンの名称。
    /// </summary>
    public string ApplicationVersionName => "バージョン 7 (安定版、2025/02/14)";

    /// <summary>
    /// アプリケーションの著作権情報。
    /// </summary>
    public string ApplicationCopyright => "https://author.example/";

    /// <summary>
    /// ダイアログボックスのアイコンの著作権情報。
    /// </summary>
    public string IconCopyright => "Material Design Icons (https://pictogrammers.com/library/mdi/)";

    /// <summary>
    /// ダイアログボックスのタイトル。
    /// </summary>
    public string Title => ApplicationName + "について";

    /// <summary>
    /// <see cref="ApplicationCopyright"/> に対する見出し。
    /// </summary>
    public string ApplicationCopyrightTitle => "アプリケーション:";

    /// <summary>
    /// <see cref="IconCopyright"/> に対する見出し。
    /// </summary>
    public string IconCopyrightTitle => "アイコン:";

    /// <summary>
    /// プラグインのリストに対する見出し。
    /// </summary>
    public string PluginListTitle => "プラグイン:";

    /// <summary>
    /// プラグインのリスト。
    /// </summary>
    public IEnumerable<Tuple<string, string, string>> PluginList => OperationCommandExtensions.PluginCommands.Select(command => Tuple.Create(command.Name, command.GetType().Assembly.GetName().Name, command.Copyright));
}
