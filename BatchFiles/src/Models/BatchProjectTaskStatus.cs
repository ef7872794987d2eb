/*
 * States of a batch project task, separating user cancellation from other cancellation.
 */
namespace BatchFiles.Models;

enum BatchProjectTaskStatus
{
    WaitingToRun,
    Running,
    RanToCompletion,
    Canceled,
    CanceledByUser,
}
