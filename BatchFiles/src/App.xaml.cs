/*
 * Loads the app's plug-ins, settings and batch projects at startup, and writes the settings and
 * projects back at exit. Each plug-in command type found in a DLL in the Plugins folder is created
 * and registered. The settings file is then read, followed by every JSON project file, into one
 * sorted collection that the main window's view model receives. On exit, that same collection is
 * written out as one file per project, named after the project. Both methods share the paths, the
 * serializer options and the list of unread files set up in OnStartup. Each stage catches its own
 * errors and rethrows only when ForDebug() returns true.
 */
using BatchFiles.ViewModels;
using BatchFiles.Views;
using MyLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Windows;

namespace BatchFiles
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Resolved against the base directory in OnStartup; OnExit writes the settings back to the
        /// same path.
        /// </summary>
        private const string AppSettingsFileName = "AppSettings.json";
        private string? appSettingsPath;
        private const string BatchProjectsDirectoryName = "BatchProjects";
        private string? batchProjectsDirectoryPath;
        /// <summary>
        /// The load pattern and the save extension must agree, so that every file written on exit
        /// is matched again on the next start and by the delete pass.
        /// </summary>
        private const string BatchProjectsFilePattern = "*.json";
        private const string BatchProjectsFileExtension = ".json";
        /// <summary>
        /// Used as the file name when a project's name is null, or is empty or whitespace after
        /// invalid file-name characters are removed.
        /// </summary>
        private const string DefaultBatchProjectsFileName = "プロジェクト";
        private JsonSerializerOptions? jsonSerializerOptions;
        private SortedObservableCollection<Models.BatchProject>? batchProjects;
        /// <summary>
        /// Filled during loading and used on exit to keep these files out of the delete pass; the
        /// strings match because both come from Directory.GetFiles with the same directory and
        /// pattern.
        /// </summary>
        private readonly List<string> unreadBatchProjectFilePaths = [];
        private const string PluginsDirectoryName = "Plugins";
        private string? pluginsDirectoryPath;
        private const string PluginsFilePattern = "*.dll";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // .NET 9 への対応
            AppContext.SetSwitch("Switch.System.Windows.Controls.Text.UseAdornerForTextboxSelectionRendering", false);
            jsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };
            // Enums are written as camelCase strings, and the true argument still accepts integer
            // values when reading.
            jsonSerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true));
            jsonSerializerOptions.Converters.Add(new Models.JsonStringObjectConverter());
            // All three locations sit beside the executable rather than in the current directory.
            string baseDirectoryPath = AppContext.BaseDirectory;
            appSettingsPath = Path.Combine(baseDirectoryPath, AppSettingsFileName);
            batchProjectsDirectoryPath = Path.Combine(baseDirectoryPath, BatchProjectsDirectoryName);
            pluginsDirectoryPath = Path.Combine(baseDirectoryPath, PluginsDirectoryName);
            // プラグインの読み込み
            try
            {
                // Plug-ins load before settings and projects, so favourites and projects that
                // reference plug-in commands can resolve them when deserialized.
                if (Directory.Exists(pluginsDirectoryPath))
                {
                    List<OperationCommands.IOperationCommand> operationCommandList = [];
                    // GetFiles with no search option looks only in the top folder, so DLLs in
                    // subfolders are not loaded.
                    foreach (string filePath in Directory.GetFiles(pluginsDirectoryPath, PluginsFilePattern))
                    {
                        // Each file has its own catch, so a DLL that fails to load, or whose
                        // GetTypes throws, is skipped while the other files are still scanned.
                        try
                        {
                            // The default load context cannot be unloaded, so a loaded plug-in
                            // stays in memory until the process ends.
                            Assembly pluginAssembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(filePath);
                            foreach (Type type in pluginAssembly.GetTypes())
                            {
                                try
                                {
                                    // IsAssignableFrom is also true for interfaces and abstract
                                    // classes; CreateInstance throws on those and on types without
                                    // a public parameterless constructor, and the inner catch
                                    // skips them.
                                    if (typeof(OperationCommands.IOperationCommand).IsAssignableFrom(type))
                                    {
                                        if (Activator.CreateInstance(type) is OperationCommands.IOperationCommand operationCommand)
                                            operationCommandList.Add(operationCommand);
                                    }
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                    // Called only when the Plugins folder exists, and then even with an empty list
                    // if no usable type was found.
                    Models.OperationCommands.OperationCommandExtensions.RegisterPluginCommands(operationCommandList);
                }
            }
            catch (Exception exception)
            {
                if (exception.ForDebug())
                    throw;
            }
            // アプリケーション設定の読み込み
            Models.AppSettings? appSettings = null;
            // A missing or malformed settings file throws here, which leaves appSettings null so
            // that the default instance below is used.
            try
            {
                appSettings = JsonSerializer.Deserialize<Models.AppSettings>(File.ReadAllText(appSettingsPath), jsonSerializerOptions);
            }
            catch (Exception exception)
            {
                if (exception.ForDebug())
                    throw;
            }
            // The default instance is set before projects load, because that step may read the
            // settings.
            Models.AppSettings.SetDefaultInstance(appSettings ?? new Models.AppSettings(true));
            // This one instance goes to the view model and is the one saved in OnExit, so changes
            // made in the UI are what gets written.
            batchProjects = new SortedObservableCollection<Models.BatchProject> { Comparer = new Models.BatchProjectComparer() };
            // バッチプロジェクトの読み込み
            try
            {
                if (Directory.Exists(batchProjectsDirectoryPath))
                {
                    // An unreadable project file is passed over, so the files after it still load,
                    // and is kept on exit.
                    foreach (string filePath in Directory.GetFiles(batchProjectsDirectoryPath, BatchProjectsFilePattern))
                    {
                        try
                        {
                            // A file holding the JSON literal null gives null; it is skipped but
                            // not recorded as unread, so the delete pass removes it on exit.
                            Models.BatchProject? batchProject = JsonSerializer.Deserialize<Models.BatchProject>(File.ReadAllText(filePath), jsonSerializerOptions);
                            if (batchProject != null)
                                batchProjects.Add(batchProject);
                        }
                        catch (Exception exception)
                        {
                            // The path is recorded before the ForDebug check, so the file is
                            // protected from deletion even when the exception propagates.
                            unreadBatchProjectFilePaths.Add(filePath);
                            if (exception.ForDebug())
                                throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (exception.ForDebug())
                    throw;
            }
            MainWindow = new MainWindow { DataContext = new ViewModels.MainWindowViewModel(batchProjects) };
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // アプリケーション設定の保存
            try
            {
                // The path is null only if OnStartup did not reach that point, and then nothing is
                // saved.
                if (appSettingsPath != null)
                    File.WriteAllText(appSettingsPath, JsonSerializer.Serialize(Models.AppSettings.Default, jsonSerializerOptions));
            }
            catch (Exception exception)
            {
                if (exception.ForDebug())
                    throw;
            }
            // バッチプロジェクトの保存
            try
            {
                if (batchProjectsDirectoryPath != null && batchProjects != null)
                {
                    // A folder created here is empty, so there is nothing to delete.
                    if (!Directory.Exists(batchProjectsDirectoryPath))
                        Directory.CreateDirectory(batchProjectsDirectoryPath);
                    else
                    {
                        // Old files are deleted first, so renamed or removed projects leave no
                        // stale files behind; files that did not load are kept.
                        foreach (string filePath in Directory.GetFiles(batchProjectsDirectoryPath, BatchProjectsFilePattern).Except(unreadBatchProjectFilePaths))
                            File.Delete(filePath);
                    }
                    char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                    foreach (Models.BatchProject batchProject in batchProjects)
                    {
                        string? projectName = batchProject.Name;
                        if (projectName != null)
                            projectName = string.Concat(projectName.Where(c => !invalidFileNameChars.Contains(c)));
                        if (string.IsNullOrWhiteSpace(projectName))
                            projectName = DefaultBatchProjectsFileName;
                        string batchProjectFilePath = Path.Combine(batchProjectsDirectoryPath, projectName + BatchProjectsFileExtension);
                        // Names that are already taken get a numbered suffix: two projects named
                        // "Work" become "Work.json" and "Work (2).json", and a kept unread
                        // "Work.json" also pushes the next "Work" project to "Work (2).json".
                        for (int suffix = 2; File.Exists(batchProjectFilePath); ++suffix)
                            batchProjectFilePath = Path.Combine(batchProjectsDirectoryPath, $"{projectName} ({suffix}){BatchProjectsFileExtension}");
                        File.WriteAllText(batchProjectFilePath, JsonSerializer.Serialize(batchProject, jsonSerializerOptions));
                    }
                }
            }
            catch (Exception exception)
            {
                if (exception.ForDebug())
                    throw;
            }
        }
    }
}
