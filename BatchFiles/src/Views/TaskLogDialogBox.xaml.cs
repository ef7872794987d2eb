/*
 * Code-behind for the task log window, plus a template selector for its log list. The selector
 * picks a template per item: MessageLogItem and OperationLogItem get their own templates, any
 * other ITaskLogItem type throws, and other objects fall back to the base selector.
 */
using BatchFiles.Models.Logging;
using MyLibrary;
using System.Windows;
using System.Windows.Controls;

namespace BatchFiles.Views
{
    /// <summary>
    /// TaskLogDialogBox.xaml の相互作用ロジック
    /// </summary>
    public partial class TaskLogDialogBox : Window
    {
        public TaskLogDialogBox()
        {
            InitializeComponent();
        }
    }

    internal class TaskLogItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? MessageLogItemTemplate { get; set; }
        public DataTemplate? OperationLogItemTemplate { get; set; }

        /// <summary>
        /// Both template properties must be set, usually from XAML; a matched item whose template
        /// is null throws the exception built by CreateInvalidOperationExceptionForDebug.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case MessageLogItem:
                    {
                        return MessageLogItemTemplate ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug(@$"{nameof(MessageLogItemTemplate)} を設定していません。");
                    }
                case OperationLogItem:
                    {
                        return OperationLogItemTemplate ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug(@$"{nameof(OperationLogItemTemplate)} を設定していません。");
                    }
                // This case follows the two concrete types, so only ITaskLogItem types with no
                // template of their own reach it.
                case ITaskLogItem taskLogItem:
                    {
                        throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug(@$"不明な {nameof(ITaskLogItem)} が見つかりました (型: {taskLogItem.GetType().FullName})。");
                    }
                // A null item matches none of the type patterns and also ends up here.
                default:
                    {
                        return base.SelectTemplate(item, container);
                    }
            }
        }
    }
}
