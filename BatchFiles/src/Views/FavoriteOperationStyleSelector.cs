/*
 * Chooses a style for each entry in a list that mixes marker strings with favourite-operation node
 * view models. The "SaveAs" and "Separator" strings each get their own style, and any node view
 * model gets SaveStyle. Any other string or type falls through to the base selector.
 */
using MyLibrary;
using System.Windows;
using System.Windows.Controls;
using ViewModels = BatchFiles.ViewModels;

namespace BatchFiles.Views
{
    internal class FavoriteOperationStyleSelector : StyleSelector
    {
        /// <summary>
        /// The string cases below compare by exact, case-sensitive equality, so marker items must
        /// match these constants exactly.
        /// </summary>
        public const string SaveAs = "SaveAs";
        public const string Separator = "Separator";
        public Style? SaveAsStyle { get; set; }
        public Style? SeparatorStyle { get; set; }
        public Style? SaveStyle { get; set; }

        public override Style? SelectStyle(object item, DependencyObject container)
        {
            switch (item)
            {
                case string:
                    switch (item)
                    {
                        case SaveAs:
                            return SaveAsStyle
                                ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("SaveAsStyle を設定していません。");
                        case Separator:
                            return SeparatorStyle
                                ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("SeparatorStyle を設定していません。");
                    }
                    // A string that matches neither marker leaves the switch and reaches the base
                    // selector.
                    break;
                case ViewModels.FavoriteOperationNodeViewModel:
                    return SaveStyle
                        ?? throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug("SaveStyle を設定していません。");
            }
            // The base StyleSelector returns no style, so such items keep their default look.
            return base.SelectStyle(item, container);
        }
    }
}
