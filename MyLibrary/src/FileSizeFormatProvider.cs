/*
 * Formats a long byte count as bytes, KB, MB or GB in 1024-based units, for string.Format calls
 * that pass this provider, whose GetFormat returns itself as the formatter. Any argument that is
 * not a boxed long, including an int, becomes an empty string.
 */
using System;

namespace MyLibrary;

/// <summary>
/// ファイルサイズをフォーマットするプロバイダ。
/// </summary>
public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
{
    private static FileSizeFormatProvider? defaultInstance;
    public static FileSizeFormatProvider CurrentInfo => defaultInstance ?? (defaultInstance = new FileSizeFormatProvider());

    public object? GetFormat(Type? formatType) => formatType == typeof(ICustomFormatter) ? this : null;

    public string Format(string? format, object? arg, IFormatProvider? formatProvider)
    {
        switch (arg as long?)
        {
            case long size when size < 1024L:
                return GetSizeString(1, "バイト");

            case long size when size < 1024L * 1024:
                return GetSizeString(1024, "KB");

            case long size when size < 1024L * 1024 * 1024:
                return GetSizeString(1024 * 1024, "MB");

            case long:
                return GetSizeString(1024L * 1024 * 1024, "GB");

            default:
                return string.Empty;
        }

        // Example: 1536 is at least 1024 and below 1024², so 1536/1024 = 1.5, and the pattern
        // #,0.## gives "1.5 KB" under a culture that uses a period.
        string GetSizeString(long divisor, string unit) => $"{(decimal)(long)arg! / divisor:#,0.##} {unit}";
    }
}
