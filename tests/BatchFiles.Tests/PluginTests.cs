/*
 * Checks how a plugin command joins the built-in commands. It covers registration by instance,
 * lookup by a key made of the type name and the assembly name, the JSON round trip of its enum
 * parameters and its Test preview. The constructor registers the sample command before each test.
 */
using System.Text.Json;
using BatchFiles.Models;
using BatchFiles.Models.OperationCommands;
using BatchFiles.OperationCommands;
using SamplePlugin;

namespace BatchFiles.Tests;

public class PluginTests
{
    private const string ConvertImageKey = "SamplePlugin.ConvertImageCommand, SamplePlugin";

    public PluginTests() => OperationCommandExtensions.RegisterPluginCommands([new ConvertImageCommand()]);

    [Fact]
    public void RegisteredCommand_IsFoundByItsKeyAfterTheBuiltIns()
    {
        // Registering the same command again still leaves a single plugin command, and it is last
        // in AllCommands.
        OperationCommandExtensions.RegisterPluginCommands([new ConvertImageCommand()]);

        Assert.Equal(ConvertImageKey, OperationCommandExtensions.GetCommandKey(new ConvertImageCommand()));
        Assert.IsType<ConvertImageCommand>(OperationCommandExtensions.GetCommand(ConvertImageKey));
        Assert.IsType<ConvertImageCommand>(Assert.Single(OperationCommandExtensions.AllCommands, OperationCommandExtensions.IsPluginCommand));
        Assert.IsType<ConvertImageCommand>(OperationCommandExtensions.AllCommands[^1]);
        // The same type name under another assembly name resolves to UnknownCommand.
        Assert.IsType<UnknownCommand>(OperationCommandExtensions.GetCommand("SamplePlugin.ConvertImageCommand, OtherPlugin"));
    }

    [Fact]
    public void PluginOperation_SurvivesTheJsonRoundTripWithItsEnums()
    {
        var operation = EngineTests.CreateOperation<ConvertImageCommand>(("ImageFormat", ImageFormat.Png), ("ScalingMode", ScalingMode.ScaleDown), ("ScalingAlgorythm", ScalingAlgorythm.Linear));

        var json = JsonSerializer.Serialize(operation, EngineTests.CreateSerializerOptions());
        var copy = JsonSerializer.Deserialize<Operation>(json, EngineTests.CreateSerializerOptions())!;

        // Enum values stored as object parameters are written with their type and assembly name,
        // so they come back as the plugin's own enum types.
        Assert.Contains("\"SamplePlugin.ImageFormat, SamplePlugin\"", json);
        Assert.Equal(ConvertImageKey, copy.CommandKey);
        Assert.Equal(operation.Parameters, copy.Parameters);
        Assert.Equal(ScalingAlgorythm.Linear, copy.Parameters["ScalingAlgorythm"]);
    }

    [Fact]
    public void TestPreview_GivesThePathOrTheFailedCheck()
    {
        var context = new CommandContext(PasswordDecryptor.Default, 0, 0);
        var directory = Directory.CreateTempSubdirectory("BatchFilesTests");
        try
        {
            var file = new FileInfo(Path.Combine(directory.FullName, "a.bmp"));
            string? Preview(FileSystemInfo item, params (string Key, object Value)[] parameters)
            {
                var operation = EngineTests.CreateOperation<ConvertImageCommand>(parameters);
                return operation.Command.Test(item, operation.Parameters, context);
            }

            // a.bmp doesn't exist, because the preview only works out the target path: out under
            // the file's folder, with the new extension.
            Assert.Equal("変換後のファイルのパス: " + Path.Combine(directory.FullName, "out", "a.png"), Preview(file, ("ImageFormat", ImageFormat.Png), ("DirectoryPath", "out")));
            Assert.Equal("失敗 (品質レベルが不正です。)", Preview(file, ("QualityLevel", "101")));
            Assert.Equal("失敗 (幅が不正です。)", Preview(file, ("ScalingWidth", "0")));
            Assert.Equal("スキップ (フォルダーは対象外です。)", Preview(directory));
            // None of the previews created the out folder.
            Assert.False(Directory.Exists(Path.Combine(directory.FullName, "out")));
        }
        finally
        {
            directory.Delete(true);
        }
    }
}
