/*
 * Presents one entry of a shared parameter dictionary to the view. The key picks the entry, the
 * provider supplies its type, name, description, test flag and extra data, and the dictionary
 * holds the value itself. Typed accessors sit on top of Value, one group per parameter type. Each
 * accessor first checks Type and throws when the parameter is of another kind, so the view should
 * bind only the accessors that match Type. Compound values (file filters and operation targets)
 * are not edited in place: each setter builds a new object with one part changed and writes it
 * back through Value, which updates the dictionary and raises both notifications.
 */
using BatchFiles.Models;
using BatchFiles.OperationCommands;
using MyLibrary;
using MyLibrary.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BatchFiles.ViewModels
{
    /// <summary>
    /// バッチ処理のパラメーターのビューモデルです。
    /// </summary>
    internal class ParameterViewModel : ViewModel
    {
        /// <summary>
        /// パラメーターのディクショナリーを取得または設定します。
        /// </summary>
        private Dictionary<string, object> parameters;

        /// <summary>
        /// パラメーターの定義を提供するインターフェイスを取得または設定します。
        /// </summary>
        private IParameterDefinitionProvider parameterDefinitionProvider;

        /// <summary>
        /// <see cref="ParameterViewModel"/> のクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="parameters">パラメーターのディクショナリー。</param>
        /// <param name="parameterKey">パラメーターのキー。</param>
        /// <param name="parameterDefinitionProvider">パラメーターの定義を提供するインターフェイス。</param>
        public ParameterViewModel(Dictionary<string, object> parameters, string parameterKey, IParameterDefinitionProvider parameterDefinitionProvider)
        {
            // The dictionary is kept by reference, not copied, so writes through Value land in the
            // caller's dictionary and are visible to anything else holding it.
            this.parameters = parameters;
            this.Key = parameterKey;
            this.parameterDefinitionProvider = parameterDefinitionProvider;
        }

        /// <summary>
        /// パラメーターのキーを取得します。
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// パラメーターの種類を取得します。
        /// </summary>
        public ParameterType Type { get { return this.parameterDefinitionProvider.GetParameterType(this.Key); } }

        /// <summary>
        /// パラメーターの名前を取得します。
        /// </summary>
        public string Name { get { return this.parameterDefinitionProvider.GetParameterName(this.Key); } }

        /// <summary>
        /// パラメーターの説明を取得します。
        /// </summary>
        public string Description { get { return this.parameterDefinitionProvider.GetParameterDescription(this.Key); } }

        /// <summary>
        /// パラメーターがテスト用に使用されるかどうかを示す値を取得します。
        /// </summary>
        public bool IsTestParameter { get { return this.parameterDefinitionProvider.UsesForTest(this.Key); } }

        /// <summary>
        /// パラメーターのデータを取得します。
        /// </summary>
        public IDictionary<string, object> Data { get { return this.parameterDefinitionProvider.GetParameterData(this.Key); } }

        #region パラメーターの値
        /// <summary>
        /// パラメーターの値を取得または設定します。
        /// </summary>
        public object Value
        {
            // Reads the shared dictionary on every access; a key absent from it makes the
            // Dictionary indexer throw KeyNotFoundException, for the getter and the setter alike.
            get { return this.parameters[Key]; }
            set
            {
                // Both operands are typed object, so != compares references. A newly built
                // FileFilter or OperationTarget always counts as a change, and so does a freshly
                // boxed bool or enum, even when it equals the old value.
                if (value != this.parameters[Key])
                {
                    this.parameters[Key] = value;
                    // Only Value is announced here; the typed setters below raise their own
                    // property name after assigning through this setter.
                    NotifyPropertyChanged(nameof(Value));
                }
            }
        }
        #endregion

        #region ブール型の値
        #region テキスト
        /// <summary>
        /// 文字列に変換されたブール値を取得します。
        /// </summary>
        public string BoolValueAsString
        {
            // Has two failure paths: the parameter is not of Boolean type, or it is declared
            // Boolean but the stored value is null or not a bool.
            get
            {
                // パラメーターの種類がブール型でない場合
                if (Type != ParameterType.Boolean)
                {
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"{nameof(Boolean)} 型パラメーターではありません (キー: {Key}、種類: {Type})。");
                }
                // それ以外の場合

                bool boolValue;
                // パラメーターの値が bool 型である場合
                if (Value is bool parameterValue)
                {
                    boolValue = parameterValue;
                }
                // それ以外の場合
                else
                {
                    // Reached when the declared type is Boolean but the dictionary holds something
                    // else, such as null or a string.
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"{nameof(Boolean)} 型パラメーターの値が不正です (値: {Value})。");
                }

                // ブール値が偽である場合
                if (!boolValue)
                {
                    // False maps to "いいえ" and true to "はい"; these are the only two results.
                    return "いいえ";
                }
                // それ以外の場合
                else
                {
                    return "はい";
                }
            }
        }
        #endregion
        #endregion

        #region 列挙型の値
        #region テキスト
        /// <summary>
        /// 文字列に変換された列挙型の値を取得します。
        /// </summary>
        public string EnumValueAsString
        {
            // Falls back to ToString when the stored value is not an enum or its converter cannot
            // produce a string, and returns null when the value is null.
            get
            {
                // パラメーターの種類が列挙型でない場合
                if (Type != ParameterType.Enum)
                {
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"列挙型パラメーターではありません (キー: {Key}、種類: {Type})。");
                }
                // それ以外の場合

                // パラメーターの値の種類が列挙型である場合
                if (Value?.GetType() is { IsEnum: true } valueType)
                {
                    // Going through the type's TypeConverter lets a converter registered for that
                    // enum supply its own text; the standard EnumConverter yields the member name.
                    var typeConverter = TypeDescriptor.GetConverter(valueType);
                    // 文字列に変換できる場合
                    if (typeConverter != null && typeConverter.CanConvertTo(typeof(string)))
                    {
                        // The "as string" cast yields null if the converter returns something
                        // other than a string.
                        return typeConverter.ConvertTo(Value, typeof(string)) as string;
                    }
                }
                // それ以外の場合

                return Value?.ToString();
            }
        }

        /// <summary>
        /// 列挙型のすべての値を取得します。
        /// </summary>
        public IEnumerable EnumAllValues
        {
            // A null or non-enum value gives an empty array instead of throwing.
            get
            {
                // パラメーターの種類が列挙型でない場合
                if (Type != ParameterType.Enum)
                {
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"列挙型パラメーターではありません (キー: {Key}、種類: {Type})。");
                }
                // それ以外の場合

                // パラメーターの値の種類が列挙型である場合
                if (Value?.GetType() is { IsEnum: true } valueType)
                {
                    // The enum type comes from the stored value, not from the provider, so the
                    // result lists every member of whatever enum is stored; for a
                    // ListSortDirection value that is Ascending and Descending.
                    return valueType.GetEnumValues();
                }
                // それ以外の場合

                return Array.Empty<object>();
            }
        }
        #endregion
        #endregion

        #region パスワード
        /// <summary>
        /// パスワードの代わりに表示する文字列です。
        /// </summary>
        private const string PasswordValueMask = "表示しません";

        /// <summary>
        /// パスワード文字列を取得します。
        /// </summary>
        public string PasswordValueAsString
        {
            // Never reads Value. Any Password parameter yields the same fixed mask, so the stored
            // text is not returned through this property.
            get
            {
                // パラメーターの種類がパスワードでない場合
                if (Type != ParameterType.Password)
                {
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"パスワード型パラメーターではありません (キー: {Key}、種類: {Type})。");
                }
                // それ以外の場合

                return PasswordValueMask;
            }
        }
        #endregion

        #region 操作の対象
        /// <summary>
        /// 操作の対象のオブジェクトを取得します。
        /// </summary>
        private OperationTarget GetTargetValue()
        {
            // Operation targets and file filters are both declared as OperationDefined, so the
            // type check alone cannot tell them apart; the runtime type of Value decides. Throws
            // for any other kind, or when the value is null or a FileFilter.
            OperationTarget targetValue;
            // パラメーターの種類が操作の対象でなく、パラメーターの値が操作の対象でない場合
            if (Type != ParameterType.OperationDefined || Value is not OperationTarget parameterValue)
            {
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"操作の対象パラメーターではありません (キー: {Key}、種類: {Type})。");
            }
            // それ以外の場合
            else
            {
                targetValue = parameterValue;
            }

            return targetValue;
        }
        #endregion

        #region ファイルフィルター
        /// <summary>
        /// ファイルフィルターのオブジェクトを取得します。
        /// </summary>
        private FileFilter GetFilterValue()
        {
            // Mirror of GetTargetValue. Here the stored object must be a FileFilter, so an
            // OperationDefined parameter holding an OperationTarget throws.
            FileFilter filterValue;

            // パラメーターの種類がファイルフィルターでなく、パラメーターの値がファイルフィルターでない場合
            if (Type != ParameterType.OperationDefined || Value is not FileFilter parameterValue)
            {
                throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"フィルターパラメーターではありません (キー: {Key}、種類: {Type})。");
            }
            // それ以外の場合
            else
            {
                filterValue = parameterValue;
            }

            return filterValue;
        }

        /// <summary>
        /// ファイルフィルターの種類を取得または設定します。
        /// </summary>
        public FileFilterType FilterTypeValue
        {
            // Each read goes back to the dictionary, so it reflects the latest write made through
            // Value.
            get { return GetFilterValue().FilterType; }
            set
            {
                var filterValue = GetFilterValue();
                if (value != filterValue.FilterType)
                {
                    // Builds a replacement that keeps the current pattern. Assigning Value stores
                    // it and raises the Value notification before the FilterTypeValue one.
                    Value = new FileFilter(value, filterValue.FilterPattern);
                    NotifyPropertyChanged(nameof(FilterTypeValue));
                }
            }
        }

        /// <summary>
        /// ファイルフィルターのパターンを取得または設定します。
        /// </summary>
        public string FilterPatternValue
        {
            get { return GetFilterValue().FilterPattern; }
            set
            {
                var filterValue = GetFilterValue();
                // String != compares content, so assigning identical text changes nothing and
                // raises no notification.
                if (value != filterValue.FilterPattern)
                {
                    // Same replacement pattern as FilterTypeValue, keeping the filter type.
                    Value = new FileFilter(filterValue.FilterType, value);
                    NotifyPropertyChanged(nameof(FilterPatternValue));
                }
            }
        }
        #endregion

        #region ファイルの操作の対象
        /// <summary>
        /// 操作の対象の種類を取得または設定します。
        /// </summary>
        public OperationTargetType TargetTypeValue
        {
            // Every getter and setter in this group throws unless the parameter is
            // OperationDefined and holds an OperationTarget.
            get { return GetTargetValue().Type; }
            set
            {
                var options = GetTargetValue();
                if (value != options.Type)
                {
                    // Keeps the sort property and direction and changes only the target type.
                    this.Value = new OperationTarget(value, options.SortProperty, options.SortDirection);
                    NotifyPropertyChanged(nameof(TargetTypeValue));
                }
            }
        }

        #region 並べ替え順序
        /// <summary>
        /// 並べ替えに使用できる種類の一覧を取得します。
        /// </summary>
        public TargetFileSortProperty[] TargetSortPropertyAllValues
        {
            // Checks only the declared type, not the stored value, so it answers even for an
            // OperationDefined parameter that holds a file filter. It returns the same array
            // instance on every call.
            get
            {
                // パラメーターの種類が操作の対象でない場合
                if (Type != ParameterType.OperationDefined)
                {
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"操作の対象パラメーターではありません (キー: {Key}、種類: {Type})。");
                }
                // それ以外の場合

                return this.sortProperties;
            }
        }

        /// <summary>
        /// 並べ替えの種類を取得または設定します。
        /// </summary>
        public TargetFileSortProperty TargetSortPropertyValue
        {
            get { return GetTargetValue().SortProperty; }
            set
            {
                var option = GetTargetValue();
                if (value != option.SortProperty)
                {
                    // Keeps the target type and direction and changes only the sort property.
                    this.Value = new OperationTarget(option.Type, value, option.SortDirection);
                    NotifyPropertyChanged(nameof(TargetSortPropertyValue));
                }
            }
        }

        /// <summary>
        /// 並べ替えの方向を取得または設定します。
        /// </summary>
        public ListSortDirection TargetSortDirectionValue
        {
            get { return GetTargetValue().SortDirection; }
            set
            {
                var options = GetTargetValue();
                if (value != options.SortDirection)
                {
                    // Keeps the target type and sort property and changes only the direction.
                    this.Value = new OperationTarget(options.Type, options.SortProperty, value);
                    NotifyPropertyChanged(nameof(TargetSortDirectionValue));
                }
            }
        }

        /// <summary>
        /// 操作の対象の並べ替えに利用できるプロパティを取得します。
        /// </summary>
        private readonly TargetFileSortProperty[] sortProperties = { TargetFileSortProperty.None, TargetFileSortProperty.Name, TargetFileSortProperty.Type, TargetFileSortProperty.Location, TargetFileSortProperty.Size, TargetFileSortProperty.CreationTime, TargetFileSortProperty.LastWriteTime, };
        #endregion
        #endregion

        #region テンプレート文字列
        /// <summary>
        /// 文字列の指定子に対応する名前のディクショナリーを取得します。ディクショナリーのキーは指定子 (例: "%Name%")、値は名前 (例: "ファイル名") です。
        /// </summary>
        public Dictionary<string, string> TemplateStringSpecifiers
        {
            // A non-string entry or an odd number of parts yields an empty dictionary; the result
            // is never null.
            get
            {
                // パラメーターの種類がテンプレート文字列でない場合
                if (Type != ParameterType.TemplateString)
                {
                    throw ExceptionExtensions.CreateInvalidOperationExceptionForDebug($"テンプレート文字列パラメーターではありません (キー: {Key}、種類: {Type})。");
                }
                // それ以外の場合

                // "TemplateSpecifiers" が存在する場合
                if (Data[IParameterDefinitionProvider.TemplateSpecifiersDataKey] is string templateSpecifiers)
                {
                    // The expected format alternates specifier and display name, separated by '|'.
                    // For example, "%Name%|ファイル名|%Ext%|拡張子" splits into four parts.
                    var nameValuePairs = templateSpecifiers.Split('|');
                    // "TemplateSpecifiers" の文字列が "指定子|名前" の組み合わせの形式であり、2 で割り切れる場合
                    if (nameValuePairs != null && nameValuePairs.Length % 2 == 0)
                    {
                        // Chunk(2) pairs consecutive parts, giving { "%Name%" → "ファイル名", "%Ext%" →
                        // "拡張子" }. A specifier repeated in the string makes ToDictionary throw
                        // ArgumentException. An empty string splits into one empty part, which is
                        // odd, so it falls through to the empty dictionary.
                        return nameValuePairs.Chunk(2).ToDictionary(nameValuePair => nameValuePair[0], nameValuePair => nameValuePair[1]);
                    }
                }
                // それ以外の場合

                return new Dictionary<string, string>();
            }
        }
        #endregion
    }
}
