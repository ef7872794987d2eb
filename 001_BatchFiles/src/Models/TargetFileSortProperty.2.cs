using System.ComponentModel;

namespace BatchFiles.Models;

/// <summary>
/// None leaves the targets in their existing order.
/// </summary>
[TypeConverter(typeof(TargetFileSortPropertyConverter))]
enum TargetFileSortProperty
{
    None,
    Name,
    Type,
    Location,
    Size,
    CreationTime,
    LastWriteTime,
    TestResult,
}
