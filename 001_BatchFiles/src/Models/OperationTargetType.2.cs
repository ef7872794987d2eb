using System.ComponentModel;

namespace BatchFiles.Models;

/// <summary>
/// Whether the item itself, its children or its grandchildren are operated on.
/// </summary>
[TypeConverter(typeof(OperationTargetTypeConverter))]
enum OperationTargetType
{
    File,
    ChildFiles,
    GrandchildFiles,
}
