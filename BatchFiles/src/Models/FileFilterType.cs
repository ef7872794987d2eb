/*
 * Kinds of file system entry a filter can select, converted through FileFilterTypeConverter.
 */
using System.ComponentModel;

namespace BatchFiles.Models;

[TypeConverter(typeof(FileFilterTypeConverter))]
enum FileFilterType
{
    None,
    Directory,
    EmptyDirectory,
    File,
}
