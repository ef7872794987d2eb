/*
 * Outcome of one logged operation, converted to text by OperationResultConverter.
 */
using System.ComponentModel;

namespace BatchFiles.Models.Logging;

[TypeConverter(typeof(OperationResultConverter))]
enum OperationResult
{
    Success,
    Failed,
    Skipped,
}
