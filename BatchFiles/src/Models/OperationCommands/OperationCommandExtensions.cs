/*
 * Keeps a registry of operation commands, made of a fixed list of built-in commands plus plugin
 * commands added at runtime, and maps each command to a string key and back so that a saved
 * command can be found again. A key that matches nothing becomes an UnknownCommand that carries
 * that key. It also resolves relative paths against a file's parent folder and expands "{...}"
 * placeholders in templates with values from a file, its folder, the current time and the run's
 * counters. The lists and the regex cache are static and shared, so plugin keys resolve only after
 * RegisterPluginCommands has run.
 */
using BatchFiles.OperationCommands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace BatchFiles.Models.OperationCommands;

internal static class OperationCommandExtensions
{
    /// <summary>
    /// One instance of each built-in command. Membership checks use List.Contains, which compares
    /// with Equals.
    /// </summary>
    private static List<IOperationCommand> defaultCommands =
    [
        new NoOperationCommand(),
        new ReplaceFileNameCommand(),
        new ReplaceFileNameByRegexCommand(),
        new CopyFileCommand(),
        new MoveFileCommand(),
        new DeleteFileCommand(),
        new ExpandArchiveCommand(),
        new CreateDirectoryCommand(),
        new ExecuteAppCommand(),
        new UnknownCommand()
    ];

    private static List<Assembly> pluginAssemblies = [];

    private static List<IOperationCommand> pluginCommands = [];

    /// <summary>
    /// Starts as the same list object as defaultCommands. Registering plugins assigns a new
    /// combined list and never adds to defaultCommands.
    /// </summary>
    private static List<IOperationCommand> allCommands = defaultCommands;

    private const string CommandKeySeparator = ", ";

    /// <summary>
    /// These properties hand out array copies, so callers cannot change the registry lists.
    /// </summary>
    public static IOperationCommand[] AllCommands => allCommands.ToArray();

    public static Assembly[] PluginAssemblies => pluginAssemblies.ToArray();

    public static IOperationCommand[] PluginCommands => pluginCommands.ToArray();

    /// <summary>
    /// Commands and assemblies already present are not added twice, so registering the same
    /// instances again is harmless. allCommands is rebuilt with built-ins first, so
    /// GetCommand(Type) finds a built-in before a plugin of the same type.
    /// </summary>
    public static void RegisterPluginCommands(List<IOperationCommand> commands)
    {
        foreach (var command in commands)
        {
            if (!pluginCommands.Contains(command))
            {
                pluginCommands.Add(command);
            }

            var commandType = command.GetType();

            if (!pluginAssemblies.Contains(commandType.Assembly))
            {
                pluginAssemblies.Add(commandType.Assembly);
            }
        }

        allCommands = [.. defaultCommands, .. pluginCommands];
    }

    public static bool IsDefaultCommand(IOperationCommand command)
    {
        return defaultCommands.Contains(command);
    }

    public static bool IsPluginCommand(IOperationCommand command)
    {
        return pluginCommands.Contains(command);
    }

    /// <summary>
    /// Matches only the exact runtime type, so a subclass does not match. Returns null when nothing
    /// matches.
    /// </summary>
    public static IOperationCommand? GetCommand(Type type)
    {
        return allCommands.Find(command => command.GetType() == type);
    }

    /// <summary>
    /// A built-in command's key is its full type name. A plugin's key is "Full.Type.Name,
    /// AssemblyName". An UnknownCommand returns the key it was created from when it has one, so a
    /// command that cannot be resolved is saved under its old key.
    /// </summary>
    public static string GetCommandKey(IOperationCommand command)
    {
        var commandType = command.GetType();

        var key = command switch
        {
            UnknownCommand c => c.MissingCommandKey ?? commandType.FullName,
            _ when IsDefaultCommand(command) => commandType.FullName,
            _ => $"{commandType.FullName}{CommandKeySeparator}{commandType.Assembly.GetName().Name}"
        };

        // Type.FullName can be null for some types, and then this throws instead of returning a
        // null key.
        return key ?? throw MyLibrary.ExceptionExtensions.CreateArgumentExceptionForDebug("コマンドの型名を取得できません。");
    }

    /// <summary>
    /// Splits on ", ". One segment is searched only among the built-ins, and two segments are
    /// searched only among plugins by type name and assembly name. More segments throw. For
    /// example, a plugin key whose assembly was never registered yields a new UnknownCommand
    /// holding that key.
    /// </summary>
    public static IOperationCommand GetCommand(string commandKey)
    {
        var keySegments = commandKey.Split(CommandKeySeparator);

        IOperationCommand? command;

        if (keySegments.Length == 1)
        {
            command = defaultCommands.Find(command => command.GetType().FullName == commandKey);
        }
        else if (keySegments.Length == 2)
        {
            command = pluginCommands.Find(command =>
            {
                var commandType = command.GetType();
                return commandType.FullName == keySegments[0] && commandType.Assembly.GetName().Name == keySegments[1];
            });
        }
        else
        {
            throw MyLibrary.ExceptionExtensions.CreateArgumentExceptionForDebug($"サポートしていないキーです (キー: {commandKey})。");
        }

        return command ?? new UnknownCommand(commandKey);
    }

    /// <summary>
    /// A fully qualified path is returned unchanged. Otherwise the path resolves against the folder
    /// containing baseFile: for a directory that is its parent, not the directory itself. For
    /// example, "out\a.txt" with base C:\data\x.txt gives C:\data\out\a.txt. With no parent, as for
    /// a drive root, it resolves against the current directory.
    /// </summary>
    internal static string GetFullPath(this string path, FileSystemInfo baseFile)
    {
        if (Path.IsPathFullyQualified(path))
        {
            return path;
        }

        var baseDir = baseFile switch
        {
            DirectoryInfo d => d.Parent,
            var f => ((FileInfo)f).Directory
        };

        if (baseDir is not null)
        {
            return Path.GetFullPath(path, baseDir.FullName);
        }

        return Path.GetFullPath(path);
    }

    /// <summary>
    /// Specifiers go inside braces, as in "{fn}", and are case-sensitive: "fn" and "FN" are
    /// different placeholders.
    /// </summary>
    public const string FileNameSpecifier = "fn";
    public const string FileNameWithoutExtensionSpecifier = "FN";
    public const string FileExtensionSpecifier = "fe";
    public const string FilePathSpecifier = "fp";
    public const string FileCreationTimeSpecifier = "fct";
    public const string FileLastWriteTimeSpecifier = "fwt";
    public const string ParentDirectoryNameSpecifier = "pn";
    public const string ParentDirectoryPathSpecifier = "pp";
    public const string ChildFileNameSpecifier = "cn";
    public const string ChildFileNameWithoutExtensionSpecifier = "CN";
    public const string SequenceSpecifier = "s";
    public const string SequenceInDirectorySpecifier = "S";
    public const string NowSpecifier = "n";
    public const string PasswordSpecifier = "p";

    /// <summary>
    /// Holds one Regex per specifier. Each is created lazily on first use and then reused by every
    /// later call.
    /// </summary>
    private static Dictionary<string, Regex> regexInstances = [];

    /// <summary>
    /// Returns the pattern with placeholders replaced in a fixed order. "fp", a directory's "pp"
    /// and "p" are replaced only when the caller is ExecuteAppCommand, and "p" only when
    /// skipPassword is false. For other callers those placeholders stay as literal text.
    /// </summary>
    internal static string? SetSpecialStrings(Type callerType, string pattern, FileSystemInfo file, CommandContext context, bool skipPassword = false, string? password = null)
    {
        var needsRegexEscape = callerType == typeof(ReplaceFileNameByRegexCommand);
        var isExecuteAppCommand = callerType == typeof(ExecuteAppCommand);
        var needsDecrypt = callerType == typeof(ExecuteAppCommand) && !skipPassword;

        Replace(FileNameSpecifier, file.Name);
        Replace(FileNameWithoutExtensionSpecifier, Path.GetFileNameWithoutExtension(file.FullName));
        Replace(FileExtensionSpecifier, file.Extension);

        if (isExecuteAppCommand)
        {
            Replace(FilePathSpecifier, file.FullName);
        }

        // "{fct:yyyyMMdd}" becomes, for example, "20240726". A bare "{fct}" passes an empty
        // format, which DateTime.ToString treats as the general format.
        ReplaceDateTimeByRegex(FileCreationTimeSpecifier, file.CreationTime);
        ReplaceDateTimeByRegex(FileLastWriteTimeSpecifier, file.LastWriteTime);

        // When a directory has no parent, Replace gets null and String.Replace removes the
        // placeholder.
        if (file is DirectoryInfo directory)
        {
            Replace(ParentDirectoryNameSpecifier, directory.Parent?.Name);

            if (isExecuteAppCommand)
            {
                Replace(ParentDirectoryPathSpecifier, directory.Parent?.FullName);
            }

            ReplaceChildFileNameByRegex(ChildFileNameSpecifier, directory);
            ReplaceChildFileNameByRegex(ChildFileNameWithoutExtensionSpecifier, directory);
        }
        else
        {
            // A file has no children, so "{cn}" and "{CN}" are replaced with an empty string.
            var f = (FileInfo)file;
            Replace(ParentDirectoryNameSpecifier, f.Directory?.Name);
            Replace(ParentDirectoryPathSpecifier, f.Directory?.FullName);
            ReplaceChildFileNameByRegex(ChildFileNameSpecifier, default);
            ReplaceChildFileNameByRegex(ChildFileNameWithoutExtensionSpecifier, default);
        }

        ReplaceDateTimeByRegex(NowSpecifier, DateTime.Now);

        // "s" counts across the whole run and "S" counts within the current directory, using the
        // indexes from the context.
        ReplaceSequenceByRegex(SequenceSpecifier, context.CurrentFileIndex);
        ReplaceSequenceByRegex(SequenceInDirectorySpecifier, context.CurrentFileIndexInDirectory);

        if (needsDecrypt)
        {
            // A null password removes the placeholder.
            Replace(PasswordSpecifier, password is null ? null : CipherProvider.Default.Decrypt(password));
        }

        // The local functions below reassign the captured pattern, so each step works on the
        // result of the previous ones.
        return pattern;

        void Replace(string specifier, string? value)
        {
            // The interpolated string yields "{fn}". For the regex rename, a value such as "a$1"
            // becomes "a$$1", so Regex.Replace outputs "$1" literally instead of inserting group
            // 1.
            pattern = pattern.Replace($"{{{specifier}}}", value is not null && needsRegexEscape ? value.Replace("$", "$$") : value);
        }

        void ReplaceChildFileNameByRegex(string specifier, DirectoryInfo? directory)
        {
            if (!regexInstances.ContainsKey(specifier))
            {
                // Matches "{cn}" or "{cn:filter}". Group 1 holds the text after the colon up to
                // the next "}", so "{cn:*.jpg}" gives "*.jpg".
                regexInstances[specifier] = new Regex($@"{{{specifier}(?:\:([^}}]*))?}}");
            }

            pattern = regexInstances[specifier].Replace(pattern, match =>
            {
                if (directory is null)
                {
                    return string.Empty;
                }

                // An empty filter lists every entry, and otherwise the filter is used as a
                // wildcard search pattern. Only the first entry returned is used, in whatever
                // order the file system enumerates them.
                var children = string.IsNullOrEmpty(match.Groups[1].Value) ? directory.GetFileSystemInfos() : directory.GetFileSystemInfos(match.Groups[1].Value);

                if (children.Length == 0)
                {
                    return string.Empty;
                }

                var name = specifier == ChildFileNameSpecifier ? children[0].Name : Path.GetFileNameWithoutExtension(children[0].FullName);
                // Escaped as in Replace, so a "$" in the name stays literal in the regex rename.
                return needsRegexEscape ? name.Replace("$", "$$") : name;
            });
        }

        void ReplaceDateTimeByRegex(string specifier, DateTime value)
        {
            if (!regexInstances.ContainsKey(specifier))
            {
                regexInstances[specifier] = new Regex($@"{{{specifier}(?:\:([^}}]*))?}}");
            }

            pattern = regexInstances[specifier].Replace(pattern, match =>
            {
                return value.ToString(match.Groups[1].Value);
            });
        }

        void ReplaceSequenceByRegex(string specifier, int index)
        {
            if (!regexInstances.ContainsKey(specifier))
            {
                regexInstances[specifier] = new Regex($@"{{{specifier}(?:\:([^}}]*))?}}");
            }

            pattern = regexInstances[specifier].Replace(pattern, match =>
            {
                // The format is "format;start;delta". For "{s:000;1;1}", index 2 gives 1+1*2=3,
                // shown as "003". For "{s:00;10;5}", index 3 gives 25. A bare "{s}" gives start 1,
                // delta 1 and format "". delta is read only when there are exactly three segments.
                // A non-numeric start or delta makes int.Parse throw.
                var segments = match.Groups[1].Value.Split(';');

                var start = segments.Length > 1 ? int.Parse(segments[1]) : 1;
                var delta = segments.Length == 3 ? int.Parse(segments[2]) : 1;

                var value = start + (delta * index);

                return value.ToString(segments[0]);
            });
        }
    }
}
