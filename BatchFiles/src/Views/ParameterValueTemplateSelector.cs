/*
 * Chooses the editor template for a parameter from its ParameterType, with one template property
 * for each kind. Operation-defined parameters are further told apart by their key. An item that is
 * not a ParameterViewModel goes to the base selector. GetTemplate turns a template that was never
 * assigned into an exception that names the missing property.
 */
using BatchFiles.OperationCommands;
using MyLibrary;
using System.Windows;
using System.Windows.Controls;
using ViewModels = BatchFiles.ViewModels;

namespace BatchFiles.Views
{
    internal class ParameterValueTemplateSelector : DataTemplateSelector
    {
        public DataTemplate? BooleanTemplate { get; set; }
        public DataTemplate? EnumTemplate { get; set; }
        public DataTemplate? StringTemplate { get; set; }
        public DataTemplate? TemplateStringTemplate { get; set; }
        public DataTemplate? DirectoryPathTemplate { get; set; }
        public DataTemplate? FilePathTemplate { get; set; }
        public DataTemplate? PasswordTemplate { get; set; }
        public DataTemplate? TargetTemplate { get; set; }
        public DataTemplate? FilterTemplate { get; set; }
        public DataTemplate? UnknownTemplate { get; set; }

        public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        {
            if (item is ViewModels.ParameterViewModel parameterInfo)
            {
                // A type value with no case of its own, for example a new enum member, falls to
                // the default arm and throws.
                switch (parameterInfo.Type)
                {
                    case ParameterType.Boolean:
                        return GetTemplate(BooleanTemplate, nameof(BooleanTemplate));
                    case ParameterType.Enum:
                        return GetTemplate(EnumTemplate, nameof(EnumTemplate));
                    case ParameterType.String:
                        return GetTemplate(StringTemplate, nameof(StringTemplate));
                    case ParameterType.TemplateString:
                        return GetTemplate(TemplateStringTemplate, nameof(TemplateStringTemplate));
                    case ParameterType.DirectoryPath:
                        return GetTemplate(DirectoryPathTemplate, nameof(DirectoryPathTemplate));
                    case ParameterType.FilePath:
                        return GetTemplate(FilePathTemplate, nameof(FilePathTemplate));
                    case ParameterType.Password:
                        return GetTemplate(PasswordTemplate, nameof(PasswordTemplate));
                    // Operation-defined parameters are told apart by their key, and only "Target"
                    // and "Filter" are accepted; any other key goes to the invalid-type error.
                    case ParameterType.OperationDefined:
                        switch (parameterInfo.Key)
                        {
                            case "Target":
                                return GetTemplate(TargetTemplate, nameof(TargetTemplate));
                            case "Filter":
                                return GetTemplate(FilterTemplate, nameof(FilterTemplate));
                            default:
                                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"パラメーターの種類が不正です (種類: {parameterInfo.Type})。");
                        }
                    // Unknown has its own template, so a parameter of an unrecognised type still
                    // shows an editor instead of failing.
                    case ParameterType.Unknown:
                        return GetTemplate(UnknownTemplate, nameof(UnknownTemplate));
                    default:
                        throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"パラメーターの種類が不正です (種類: {parameterInfo.Type})。");
                }
            }
            // Items other than parameter view models get the base behaviour, which returns no
            // template.
            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// Passing nameof(...) keeps the error message in step with the property name. The method
        /// is internal static, so other selectors in the assembly can reuse it.
        /// </summary>
        internal static DataTemplate GetTemplate(DataTemplate? template, string templateName)
        {
            if (template == null)
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug(templateName + " を設定していません。");
            return template;
        }
    }
}
