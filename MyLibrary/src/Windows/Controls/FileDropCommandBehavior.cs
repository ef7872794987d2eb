/*
 * Attached property that runs an ICommand with the dropped file paths when files are dropped on a
 * Control. Setting the command subscribes the preview drag-over and drop handlers, and the drop
 * handler reads the command back from the sender, so one static pair of handlers serves every
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyLibrary.Windows.Controls;

public static class FileDropCommandBehavior
{
    public static readonly DependencyProperty FileDropCommandProperty =
        DependencyProperty.RegisterAttached("FileDropCommand", typeof(ICommand), typeof(FileDropCommandBehavior),
            new FrameworkPropertyMetadata(null, OnFileDropCommandChanged));

    public static ICommand? GetFileDropCommand(DependencyObject obj) =>
        (ICommand?)obj.GetValue(FileDropCommandProperty);

    public static void SetFileDropCommand(DependencyObject obj, ICommand? value) =>
        obj.SetValue(FileDropCommandProperty, value);

    /// <summary>
    /// Handlers are added when a command is first set and removed when it is cleared, so setting a
    /// second command does not add them twice; only Control targets are supported.
    /// </summary>
    private static void OnFileDropCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control control)
            return;

        // Only a change from no command to a command subscribes, so replacing one command with
        // another keeps a single subscription.
        if (e.NewValue is ICommand && e.OldValue is not ICommand)
        {
            control.PreviewDragOver += Control_PreviewDragOver;
            control.PreviewDrop += Control_PreviewDrop;
        }
        else if (e.NewValue is not ICommand)
        {
            control.PreviewDragOver -= Control_PreviewDragOver;
            control.PreviewDrop -= Control_PreviewDrop;
        }
    }

    private static void Control_PreviewDragOver(object sender, DragEventArgs e)
    {
        // Drags that carry no files are left unhandled, so other handlers decide their effects.
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            return;
        e.Handled = true;
        e.Effects = DragDropEffects.Copy;
    }

    private static void Control_PreviewDrop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            return;

        if (sender is not Control control || GetFileDropCommand(control) is not { } command)
            throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("コントロール、またはコマンドを取得できません。");

        e.Handled = true;
        // The command receives a string array of paths; a file drop of any other payload type is
        // marked handled but runs nothing.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            command.Execute(paths);
    }
}
