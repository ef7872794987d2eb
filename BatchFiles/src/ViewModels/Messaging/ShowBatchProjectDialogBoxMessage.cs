/*
 * Request message carrying a batch project view model and a list of test files; its type argument
 * is BatchProjectViewModel.
 */
using BatchFiles.Models;
using MyLibrary.Mvvm.Messaging;

namespace BatchFiles.ViewModels.Messaging;

internal class ShowBatchProjectDialogBoxMessage : RequestMessage<BatchProjectViewModel>
{
    public ShowBatchProjectDialogBoxMessage(BatchProjectViewModel batchProject, List<TargetFile> testFiles)
    {
        BatchProject = batchProject;
        TestFiles = testFiles;
    }

    public BatchProjectViewModel BatchProject { get; }

    public List<TargetFile> TestFiles { get; }
}
