/*
 * Converts one file at a time into a chosen image format with the WPF imaging encoders, optionally
 * resizing it, as an operation command run by a batch host. Execute reads ten values from the
 * parameter dictionary by the key constants, checks them, picks the extension and encoder for the
 * format, resolves the target folder and writes a new file, passing through GetNewImageSize and
 * ScaleImage when a scaling mode is set. Test repeats the checks and the path computation without
 * any encoder and returns a preview text instead of writing. The other overrides describe the
 * parameters to the host, and the three enums carry converters that turn values into display text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BatchFiles.OperationCommands;
using Microsoft.VisualBasic.FileIO;

namespace SamplePlugin;

/// <summary>
/// One instance serves every file of a run; it keeps no per-file state, as Execute and Test build
/// everything they need from their arguments.
/// </summary>
public class ConvertImageCommand : OperationCommand
{
    public override string Name => "画像ファイルのファイル形式を変換する";

    public override string Description => "画像ファイルを指定したファイル形式に変換します。\nBMP、GIF、JPEG、PNG、TIFF、HD Photo 形式に対応しています。\nまた、画像のサイズ変更もできます。";

    public override string Copyright => "https://x.com/example_author";

    /// <summary>
    /// These keys tie the parameter dictionary to every lookup below; GetDefaultParameterValues,
    /// GetParameterType, GetParameterName, GetParameterDescription and UsesForTest each switch on
    /// them, so a new key needs an arm in all of them or those methods throw ArgumentException for
    /// it.
    /// </summary>
    internal const string ImageFormatParameterKey = nameof(ImageFormat);

    internal const string QualityLevelParameterKey = "QualityLevel";

    internal const string DirectoryPathParameterKey = "DirectoryPath";

    internal const string DeleteOriginalFileParameterKey = "DeleteOriginalFile";

    internal const string SendToRecycleBinParameterKey = "SendToRecycleBin";

    internal const string ScalingModeParameterKey = nameof(ScalingMode);

    internal const string ScalingWidthParameterKey = "ScalingWidth";

    internal const string ScalingHeightParameterKey = "ScalingHeight";

    internal const string KeepRatioParameterKey = "KeepRatio";

    internal const string ScalingAlgorythmParameterKey = nameof(ScalingAlgorythm);

    /// <summary>
    /// Maps each format to the extension of the new file; Execute and Test throw
    /// InvalidOperationException for a format missing here.
    /// </summary>
    private static Dictionary<ImageFormat, string> imageFileExtensions = new()
    {
        { ImageFormat.Bmp, ".bmp" },
        { ImageFormat.Gif, ".gif" },
        { ImageFormat.Jpeg, ".jpg" },
        { ImageFormat.Png, ".png" },
        { ImageFormat.Tiff, ".tif" },
        { ImageFormat.Wmp, ".wdp" }
    };

    /// <summary>
    /// Built on each use, so only Execute loads WPF imaging and Test works where it is missing.
    /// </summary>
    private static Dictionary<ImageFormat, Type> imageEncoderTypes => new()
    {
        { ImageFormat.Bmp, typeof(BmpBitmapEncoder) },
        { ImageFormat.Gif, typeof(GifBitmapEncoder) },
        { ImageFormat.Jpeg, typeof(JpegBitmapEncoder) },
        { ImageFormat.Png, typeof(PngBitmapEncoder) },
        { ImageFormat.Tiff, typeof(TiffBitmapEncoder) },
        { ImageFormat.Wmp, typeof(WmpBitmapEncoder) }
    };

    /// <summary>
    /// Writes the converted file and returns a FileInfo for it only when the original was deleted,
    /// otherwise null, so the host can follow the file only when it moved.
    /// </summary>
    public override FileSystemInfo? Execute(FileSystemInfo file, Dictionary<string, object?> parameters, CommandContext context)
    {
        // The `as` casts give null for a stored value of another type, for example the text "Jpeg"
        // instead of the enum, and any such null fails the check below.
        ImageFormat? imageFormat = parameters.TryGetValue(ImageFormatParameterKey, out var imageFormatValue) ? imageFormatValue as ImageFormat? : null;
        string? qualityLevelString = parameters.TryGetValue(QualityLevelParameterKey, out var qualityLevelValue) ? qualityLevelValue as string : null;
        string? directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;
        bool? deleteOriginalFile = parameters.TryGetValue(DeleteOriginalFileParameterKey, out var deleteOriginalFileValue) ? deleteOriginalFileValue as bool? : null;
        bool? sendToRecycleBin = parameters.TryGetValue(SendToRecycleBinParameterKey, out var sendToRecycleBinValue) ? sendToRecycleBinValue as bool? : null;
        ScalingMode? scalingMode = parameters.TryGetValue(ScalingModeParameterKey, out var scalingModeValue) ? scalingModeValue as ScalingMode? : null;
        string? scalingWidthString = parameters.TryGetValue(ScalingWidthParameterKey, out var scalingWidthValue) ? scalingWidthValue as string : null;
        string? scalingHeightString = parameters.TryGetValue(ScalingHeightParameterKey, out var scalingHeightValue) ? scalingHeightValue as string : null;
        bool? keepRatio = parameters.TryGetValue(KeepRatioParameterKey, out var keepRatioValue) ? keepRatioValue as bool? : null;
        ScalingAlgorythm? scalingAlgorythm = parameters.TryGetValue(ScalingAlgorythmParameterKey, out var scalingAlgorythmValue) ? scalingAlgorythmValue as ScalingAlgorythm? : null;
        if (!imageFormat.HasValue || qualityLevelString is null || directoryPath is null || !deleteOriginalFile.HasValue || !sendToRecycleBin.HasValue || !scalingMode.HasValue || scalingWidthString is null || scalingHeightString is null || !keepRatio.HasValue || !scalingAlgorythm.HasValue)
            throw new ArgumentException("パラメーターを取得できません。");
        // -1 marks a size that was not given; accepted sizes are above zero, so it cannot clash
        // with one.
        int scalingWidth = -1;
        int scalingHeight = -1;
        // Only whole numbers 0 to 100 pass: "90" is accepted, while "101" or "abc" throw.
        if (!int.TryParse(qualityLevelString, out int qualityLevel) || (qualityLevel < 0 || qualityLevel > 100))
            throw new ArgumentException("品質レベルが不正です。");
        // An empty string means no width; "0" or "-5" throw, since a given size must be at least
        // 1.
        if (!string.IsNullOrEmpty(scalingWidthString) && !(int.TryParse(scalingWidthString, out scalingWidth) && scalingWidth > 0))
            throw new ArgumentException("幅が不正です。");
        if (!string.IsNullOrEmpty(scalingHeightString) && !(int.TryParse(scalingHeightString, out scalingHeight) && scalingHeight > 0))
            throw new ArgumentException("高さが不正です。");
        // With width "800" and height "" this gives 800 and null, the form GetNewImageSize
        // expects.
        int? givenScalingWidth = scalingWidth != -1 ? scalingWidth : null;
        int? givenScalingHeight = scalingHeight != -1 ? scalingHeight : null;
        // Parameters are checked before this test, so bad values fail even for a folder.
        if (file is DirectoryInfo)
        {
            context.LogWriter.Skip("フォルダーは対象外です。");
            return null!;
        }
        var originalFile = (FileInfo)file;
        // The encoder type map is built here and a fresh encoder is created for each call, so
        // every file gets its own frame list and single save.
        if (!imageFileExtensions.TryGetValue(imageFormat.Value, out string? extension) || !imageEncoderTypes.TryGetValue(imageFormat.Value, out Type? encoderType) || Activator.CreateInstance(encoderType) is not BitmapEncoder encoder)
            throw new InvalidOperationException("画像の拡張子かエンコーダーを取得できません。");
        switch (encoder)
        {
            case JpegBitmapEncoder jpegEncoder:
                // JPEG takes 1 to 100, so 0, the lowest quality, is given as 1. Other formats ignore
                // the quality level.
                jpegEncoder.QualityLevel = Math.Max(qualityLevel, 1);
                break;
            // HD Photo takes quality as a fraction: 90 becomes 0.9 and 100 becomes 1.0, which the
            // parameter description calls lossless.
            case WmpBitmapEncoder wmpEncoder:
                wmpEncoder.ImageQualityLevel = qualityLevel / 100f;
                break;
        }
        // An empty path keeps the new file beside the original.
        if (string.IsNullOrEmpty(directoryPath))
            directoryPath = originalFile.DirectoryName;
        else
        {
            // A relative path is taken from the original's folder: "out" for a file in C:\img
            // gives C:\img\out. The Visual Basic helper also creates any missing parent folders.
            directoryPath = GetFullPath(path: directoryPath, baseFile: originalFile);
            if (!Directory.Exists(directoryPath))
                Microsoft.VisualBasic.FileIO.FileSystem.CreateDirectory(directoryPath);
        }
        // The original's base name gets the new extension: photo.png converted to JPEG becomes
        // photo.jpg.
        string newFileName = Path.GetFileNameWithoutExtension(originalFile.FullName) + extension;
        // When the original has no folder name, the bare file name is used and resolves against
        // the process's current directory.
        string? newFilePath = directoryPath is null ? newFileName : Path.Combine(directoryPath, newFileName);
        // The path is logged before any writing, so it appears even when the conversion then
        // fails.
        context.LogWriter.WriteData("中間データ", "変換後のファイルのパス", newFilePath);
        switch (scalingMode)
        {
            // Without scaling, the decoded frame goes to the encoder as it is.
            case ScalingMode.None:
                {
                    using (var originalImageStream = new FileStream(originalFile.FullName, FileMode.Open, FileAccess.Read))
                    {
                        // The image is decoded before the new file is made, so a file that is no
                        // image leaves none behind.
                        encoder.Frames.Add(BitmapFrame.Create(originalImageStream));
                        // CreateNew throws if the target exists, so an existing file, including
                        // the original when the format and folder are unchanged, is never
                        // overwritten.
                        using (var newImageStream = new FileStream(newFilePath, FileMode.CreateNew))
                        {
                            encoder.Save(newImageStream);
                        }
                    }
                    break;
                }
            default:
                {
                    // The encoder saves inside this block, so the source stream stays open for as
                    // long as the image may still read from it.
                    using (var originalImageStream = new FileStream(originalFile.FullName, FileMode.Open, FileAccess.Read))
                    {
                        var original = new BitmapImage();
                        original.BeginInit();
                        original.StreamSource = originalImageStream;
                        original.EndInit();
                        // Sizes are compared with the image's pixel size, not its size in
                        // device-independent units.
                        var (noNeedToScaling, width, height) = GetNewImageSize(width: original.PixelWidth, height: original.PixelHeight, scalingMode: scalingMode.Value, scalingWidth: givenScalingWidth, scalingHeight: givenScalingHeight, keepRatio: keepRatio.Value);
                        // When no scaling is needed the decoded image is encoded unchanged.
                        encoder.Frames.Add(BitmapFrame.Create(noNeedToScaling ? original : ScaleImage(image: original, width: width, height: height, scalingAlgorythm: scalingAlgorythm.Value)));
                        using (var newImageStream = new FileStream(newFilePath, FileMode.CreateNew))
                        {
                            encoder.Save(newImageStream);
                        }
                    }
                    break;
                }
        }
        // The original is removed only after the new file was saved; an exception earlier leaves
        // it in place.
        if (deleteOriginalFile.Value)
        {
            // OnlyErrorDialogs lets the Visual Basic helper show a dialog only when deletion
            // fails.
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file.FullName, UIOption.OnlyErrorDialogs, sendToRecycleBin.Value ? RecycleOption.SendToRecycleBin : RecycleOption.DeletePermanently);
            return new FileInfo(newFilePath);
        }
        else
            return null;
    }

    /// <summary>
    /// Returns a fully qualified path unchanged; a relative one is resolved against the file's
    /// folder, or against the current directory when the file has none.
    /// </summary>
    private static string? GetFullPath(string path, FileInfo baseFile)
    {
        if (Path.IsPathFullyQualified(path))
            return path;
        else
        {
            var directory = baseFile.Directory;
            return directory is null ? Path.GetFullPath(path) : Path.GetFullPath(path, directory.FullName);
        }
    }

    /// <summary>
    /// Returns whether the image can stay as it is and, if not, the target size; both sizes stay -1
    /// when the flag is true.
    /// </summary>
    private static (bool noNeedToScaling, int width, int height) GetNewImageSize(int width, int height, ScalingMode scalingMode, int? scalingWidth, int? scalingHeight, bool keepRatio)
    {
        bool noNeedToScaling = false;
        int newWidth = -1;
        int newHeight = -1;
        // Any scaling mode other than None therefore needs at least one of width and height.
        if (scalingWidth is null && scalingHeight is null)
            throw new ArgumentException("幅と高さの両方が指定されていません。");
        // The image stays as it is when the requested size equals it, when ScaleUp would not
        // enlarge or ScaleDown would not shrink. With both sizes given, ScaleUp is skipped if
        // either is not larger, while ScaleDown is skipped only if both are not smaller. For
        // 1000x500 with ScaleDown to 800x600 the width is smaller, so it scales. Comparisons with
        // a null size are false, so the first clause needs both sizes.
        if ((scalingWidth == width && scalingHeight == height)
            || (scalingWidth is null && (scalingHeight == height || (scalingMode == ScalingMode.ScaleUp && scalingHeight <= height) || (scalingMode == ScalingMode.ScaleDown && scalingHeight >= height)))
            || (scalingHeight is null && (scalingWidth == width || (scalingMode == ScalingMode.ScaleUp && scalingWidth <= width) || (scalingMode == ScalingMode.ScaleDown && scalingWidth >= width)))
            || (scalingWidth is not null && scalingHeight is not null && ((scalingMode == ScalingMode.ScaleUp && (scalingWidth <= width || scalingHeight <= height)) || (scalingMode == ScalingMode.ScaleDown && scalingWidth >= width && scalingHeight >= height))))
            noNeedToScaling = true;
        else
        {
            if (keepRatio)
                if (scalingWidth is null)
                {
                    // With only a height, the width follows the same ratio: 1000x500 to height 250
                    // gives ratio 0.5 and width 500; the cast truncates, so 333 scaled by 0.5
                    // gives 166.
                    var ratio = (double)scalingHeight!.Value / height;
                    newWidth = (int)(width * ratio);
                    newHeight = scalingHeight.Value;
                }
                else if (scalingHeight is null)
                {
                    var ratio = (double)scalingWidth.Value / width;
                    newWidth = scalingWidth.Value;
                    newHeight = (int)(height * ratio);
                }
                else if (scalingMode == ScalingMode.Scale)
                    throw new ArgumentException("縦横比を維持するサイズ変更では幅か高さのどちらかのみ指定してください。");
                else if (scalingMode == ScalingMode.ScaleUp || scalingMode == ScalingMode.ScaleDown)
                {
                    // The smaller ratio fits the image inside the box: 1000x500 into 800x600 gives
                    // min(0.8, 1.2) = 0.8 and 800x400.
                    var ratioWidth = (double)scalingWidth.Value / width;
                    var ratioHeight = (double)scalingHeight.Value / height;
                    var ratio = Math.Min(ratioWidth, ratioHeight);
                    newWidth = (int)(width * ratio);
                    newHeight = (int)(height * ratio);
                }
                else
                    throw new InvalidOperationException("到達しない分岐です。");
            else
            {
                // Without ratio, a missing size keeps the original one: 1000x500 with width 800
                // gives 800x500.
                newWidth = scalingWidth is null ? width : scalingWidth.Value;
                newHeight = scalingHeight is null ? height : scalingHeight.Value;
            }
        }
        return (noNeedToScaling: noNeedToScaling, width: newWidth, height: newHeight);
    }

    /// <summary>
    /// Draws the image stretched to the target size and renders it into a new bitmap of that pixel
    /// size with the chosen interpolation.
    /// </summary>
    private static BitmapSource ScaleImage(BitmapSource image, int width, int height, ScalingAlgorythm scalingAlgorythm)
    {
        var drawingGroup = new DrawingGroup();
        drawingGroup.Children.Add(new ImageDrawing(image, new Rect(0.0, 0.0, width, height)));
        // Maps the plugin's algorithm to the WPF scaling mode; an undefined value throws.
        BitmapScalingMode mode = scalingAlgorythm switch
        {
            ScalingAlgorythm.Linear => BitmapScalingMode.Linear,
            ScalingAlgorythm.NearestNeighbor => BitmapScalingMode.NearestNeighbor,
            ScalingAlgorythm.Fant => BitmapScalingMode.Fant,
            _ => throw new InvalidOperationException("到達しない分岐です。")
        };
        // The mode is attached to the drawing group, so the render below uses the chosen
        // interpolation instead of the default.
        RenderOptions.SetBitmapScalingMode(drawingGroup, mode);
        // Visual に Drawing (の派生クラス) を直接描画するとスケールが指定できないので、先に DrawingImage に描画する
        var drawingImage = new DrawingImage(drawingGroup);
        // DrawingImage を DrawingVisual に描画する
        var drawingVisual = new DrawingVisual();
        // The drawing context must be closed, here by disposing it, before the visual is rendered,
        // or the visual has no content.
        using (var drawingContext = drawingVisual.RenderOpen())
            drawingContext.DrawImage(drawingImage, new Rect(0.0, 0.0, drawingImage.Width, drawingImage.Height));
        // RenderTargetBitmap に DrawingVisual を描画する
        var renderTargetBitmap = new RenderTargetBitmap((int)drawingImage.Width, (int)drawingImage.Height, 96.0, 96.0, PixelFormats.Pbgra32);
        // At 96 DPI one unit is one pixel, so the bitmap's pixel size equals the requested width
        // and height.
        renderTargetBitmap.Render(drawingVisual);
        return renderTargetBitmap;
    }

    /// <summary>
    /// Previews the target path for one file, returning any failure as text instead of throwing,
    /// and reads only the keys UsesForTest marks.
    /// </summary>
    public override string? Test(FileSystemInfo file, Dictionary<string, object?> parameters, CommandContext context)
    {
        try
        {
            ImageFormat? imageFormat = parameters.TryGetValue(ImageFormatParameterKey, out var imageFormatValue) ? imageFormatValue as ImageFormat? : null;
            string? qualityLevelString = parameters.TryGetValue(QualityLevelParameterKey, out var qualityLevelValue) ? qualityLevelValue as string : null;
            string? scalingWidthString = parameters.TryGetValue(ScalingWidthParameterKey, out var scalingWidthValue) ? scalingWidthValue as string : null;
            string? scalingHeightString = parameters.TryGetValue(ScalingHeightParameterKey, out var scalingHeightValue) ? scalingHeightValue as string : null;
            string? directoryPath = parameters.TryGetValue(DirectoryPathParameterKey, out var directoryPathValue) ? directoryPathValue as string : null;
            if (!imageFormat.HasValue || qualityLevelString is null || scalingWidthString is null || scalingHeightString is null || directoryPath is null)
                throw new ArgumentException("パラメーターを取得できません。");
            int scalingWidth = -1;
            int scalingHeight = -1;
            if (!int.TryParse(qualityLevelString, out int qualityLevel) || (qualityLevel < 0 || qualityLevel > 100))
                throw new ArgumentException("品質レベルが不正です。");
            if (!string.IsNullOrEmpty(scalingWidthString) && !(int.TryParse(scalingWidthString, out scalingWidth) && scalingWidth > 0))
                throw new ArgumentException("幅が不正です。");
            if (!string.IsNullOrEmpty(scalingHeightString) && !(int.TryParse(scalingHeightString, out scalingHeight) && scalingHeight > 0))
                throw new ArgumentException("高さが不正です。");
            // As in Execute, checking comes first, so a folder with bad values reports the
            // failure, not the skip.
            if (file is DirectoryInfo)
                return "スキップ (フォルダーは対象外です。)";
            var originalFile = (FileInfo)file;
            // Only the extension map is used here, so no encoder type is touched.
            if (!imageFileExtensions.TryGetValue(imageFormat.Value, out string? extension))
                throw new InvalidOperationException("画像の拡張子を取得できません。");
            // Unlike Execute, a missing target folder is not created here.
            if (string.IsNullOrEmpty(directoryPath))
                directoryPath = originalFile.DirectoryName;
            else
                directoryPath = GetFullPath(path: directoryPath, baseFile: originalFile);
            string newFileName = Path.GetFileNameWithoutExtension(originalFile.FullName) + extension;
            string? newFilePath = directoryPath is null ? newFileName : Path.Combine(directoryPath, newFileName);
            return $"変換後のファイルのパス: {newFilePath}";
        }
        catch (Exception ex)
        {
            return $"失敗 ({ex.Message})";
        }
    }

    /// <summary>
    /// Numbers are stored as text because Execute and Test parse them; empty width and height mean
    /// no size, and deletion defaults to the recycle bin.
    /// </summary>
    public override Dictionary<string, object?> GetDefaultParameterValues()
    {
        return new Dictionary<string, object?>
        {
            { ImageFormatParameterKey, ImageFormat.Jpeg },
            { QualityLevelParameterKey, "90" },
            { DirectoryPathParameterKey, string.Empty },
            { DeleteOriginalFileParameterKey, false },
            { SendToRecycleBinParameterKey, true },
            { ScalingModeParameterKey, ScalingMode.None },
            { ScalingWidthParameterKey, string.Empty },
            { ScalingHeightParameterKey, string.Empty },
            { KeepRatioParameterKey, true },
            { ScalingAlgorythmParameterKey, ScalingAlgorythm.Fant }
        };
    }

    /// <summary>
    /// Quality, width and height are String so the host keeps empty values, which mean no size.
    /// </summary>
    public override ParameterType GetParameterType(string key)
    {
        return key switch
        {
            ImageFormatParameterKey => ParameterType.Enum,
            QualityLevelParameterKey => ParameterType.String,
            DirectoryPathParameterKey => ParameterType.DirectoryPath,
            DeleteOriginalFileParameterKey or SendToRecycleBinParameterKey => ParameterType.Boolean,
            ScalingModeParameterKey => ParameterType.Enum,
            ScalingWidthParameterKey => ParameterType.String,
            ScalingHeightParameterKey => ParameterType.String,
            KeepRatioParameterKey => ParameterType.Boolean,
            ScalingAlgorythmParameterKey => ParameterType.Enum,
            _ => throw new ArgumentException($"サポートしていないキーを指定しました (キー: {key})。")
        };
    }

    /// <summary>
    /// Returns the display label the host shows for each key; an unknown key throws as in the other
    /// lookups.
    /// </summary>
    public override string GetParameterName(string key)
    {
        return key switch
        {
            ImageFormatParameterKey => "画像ファイル形式",
            QualityLevelParameterKey => "品質レベル (JPEG、HD Photo 形式)",
            DirectoryPathParameterKey => "変換先のフォルダーのパス",
            DeleteOriginalFileParameterKey => "変換元ファイルを削除する",
            SendToRecycleBinParameterKey => "ファイルをごみ箱に移動する",
            ScalingModeParameterKey => "サイズ変更",
            ScalingWidthParameterKey => "幅",
            ScalingHeightParameterKey => "高さ",
            KeepRatioParameterKey => "縦横比を維持する",
            ScalingAlgorythmParameterKey => "サイズ変更のアルゴリズム",
            _ => throw new ArgumentException($"サポートしていないキーを指定しました (キー: {key})。")
        };
    }

    /// <summary>
    /// Only text-entry keys and the ratio option carry help text; the enum and boolean keys return
    /// null.
    /// </summary>
    public override string? GetParameterDescription(string key)
    {
        return key switch
        {
            QualityLevelParameterKey => "0～100 の数値を指定できます。\n0 は最低品質、100 は最高品質 (HD Photo 形式では無損失) です。",
            DirectoryPathParameterKey => "絶対パス、相対パスを指定できます。相対パスはファイルの場所が基準になります。\n空の場合は変換元ファイルと同じフォルダーに変換します。",
            ScalingWidthParameterKey => "サイズ変更に使います。\n空か 1 以上の数値を指定できます。",
            ScalingHeightParameterKey => "サイズ変更に使います。\n空か 1 以上の数値を指定できます。",
            KeepRatioParameterKey => "サイズ変更に使います。\n\n縦横比を維持する場合\n- 幅のみ (高さのみ) を指定すると幅の (高さの) 割合でサイズ変更します。\n- 幅と高さを指定するとその四角に内接するようにサイズ変更します。\n\n縦横比を維持しない場合\n- 幅のみ (高さのみ) を指定すると幅のみ (高さのみ) をサイズ変更します。\n- 幅と高さを指定するとそれに合わせてサイズ変更します。",
            ImageFormatParameterKey or ScalingModeParameterKey or ScalingAlgorythmParameterKey or SendToRecycleBinParameterKey or DeleteOriginalFileParameterKey => null,
            _ => throw new ArgumentException($"サポートしていないキーを指定しました (キー: {key})。")
        };
    }

    /// <summary>
    /// The true keys are exactly the five that Test reads, so the host can tell which parameters
    /// affect its preview.
    /// </summary>
    public override bool UsesForTest(string key)
    {
        return key switch
        {
            ImageFormatParameterKey => true,
            QualityLevelParameterKey => true,
            DirectoryPathParameterKey => true,
            ScalingModeParameterKey => false,
            ScalingWidthParameterKey => true,
            ScalingHeightParameterKey => true,
            DeleteOriginalFileParameterKey => false,
            SendToRecycleBinParameterKey => false,
            ScalingAlgorythmParameterKey => false,
            KeepRatioParameterKey => false,
            _ => throw new ArgumentException($"サポートしていないキーを指定しました (キー: {key})。")
        };
    }
}

/// <summary>
/// The converter supplies the display text for each format.
/// </summary>
[TypeConverter(typeof(ImageFormatConverter))]
public enum ImageFormat
{
    Bmp,
    Gif,
    Jpeg,
    Png,
    Tiff,
    /// <summary>
    /// Saved with the .wdp extension and the WmpBitmapEncoder.
    /// </summary>
    Wmp
}

/// <summary>
/// Turns a format into its display text for string or object targets; every other conversion goes
/// to the base converter.
/// </summary>
public class ImageFormatConverter : TypeConverter
{
    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (value is ImageFormat imageFormat && (destinationType == typeof(object) || destinationType == typeof(string)))
            return imageFormat switch
            {
                ImageFormat.Bmp => "BMP 形式",
                ImageFormat.Gif => "GIF 形式",
                ImageFormat.Jpeg => "JPEG 形式",
                ImageFormat.Png => "PNG 形式",
                ImageFormat.Tiff => "TIFF 形式",
                ImageFormat.Wmp => "HD Photo 形式",
                _ => throw new NotSupportedException($"不正な {nameof(ImageFormat)} の値です (値: {imageFormat})。"),
            };
        else
            return base.ConvertTo(context, culture, value!, destinationType);
    }
}

/// <summary>
/// None bypasses GetNewImageSize entirely; the other three decide, together with the given sizes,
/// whether an image is resized.
/// </summary>
[TypeConverter(typeof(ScalingModeConverter))]
public enum ScalingMode
{
    None,
    Scale,
    ScaleUp,
    ScaleDown
}

/// <summary>
/// Same conversion as for formats, for the scaling mode labels.
/// </summary>
public class ScalingModeConverter : TypeConverter
{
    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
       if (value is ScalingMode scalingMode && (destinationType == typeof(object) || destinationType == typeof(string)))
            return scalingMode switch
            {
                ScalingMode.None => "しない",
                ScalingMode.Scale => "する",
                ScalingMode.ScaleUp => "拡大のみ",
                ScalingMode.ScaleDown => "縮小のみ",
                _ => throw new NotSupportedException($"不正な {nameof(ScalingMode)} の値です (値: {scalingMode})。"),
            };
        else
            return base.ConvertTo(context, culture, value!, destinationType);
    }
}

/// <summary>
/// Each value maps to a WPF BitmapScalingMode in ScaleImage.
/// </summary>
[TypeConverter(typeof(ScalingAlgorythmConverter))]
public enum ScalingAlgorythm
{
    Linear,
    NearestNeighbor,
    Fant
}

/// <summary>
/// Same conversion as for formats, for the interpolation labels.
/// </summary>
public class ScalingAlgorythmConverter : TypeConverter
{
    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (value is ScalingAlgorythm scalingAlgorythm && (destinationType == typeof(object) || destinationType == typeof(string)))
            return scalingAlgorythm switch
            {
                ScalingAlgorythm.Linear => "線形補間",
                ScalingAlgorythm.NearestNeighbor => "最近傍補間",
                ScalingAlgorythm.Fant => "Fant",
                _ => throw new NotSupportedException($"不正な {nameof(ScalingAlgorythm)} の値です (値: {scalingAlgorythm})。"),
            };
        else
            return base.ConvertTo(context, culture, value!, destinationType);
    }
}
