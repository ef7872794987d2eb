using BatchFiles.Models.OperationCommands;
using MyLibrary;
using System.ComponentModel;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BatchFiles.Models;

/// <summary>
/// Stores parameter values as objects whose properties are all strings, with "$type" selecting how
/// the value is rebuilt.
/// </summary>
internal class JsonStringObjectConverter : JsonConverter<object>
{
  private const string TypePropertyName = "$type";
  private const string ValuePropertyName = "$value";
  private const string TypeNameSeparator = ", ";

  public override object? Read(
    ref Utf8JsonReader reader,
    Type typeToConvert,
    JsonSerializerOptions options)
  {
    Dictionary<string, string?> dictionary = new Dictionary<string, string?>();
    if (reader.TokenType != JsonTokenType.StartObject)
      throw ExceptionExtensions.CreateJsonExceptionForDebug("StartObject を期待する位置で不正な要素を見つけました。");
    reader.Read();
    for (; reader.TokenType == JsonTokenType.PropertyName; reader.Read())
    {
      string key = reader.GetString() ?? throw ExceptionExtensions.CreateJsonExceptionForDebug("プロパティの名前が null です。");
      reader.Read();
      // Every property value must be a JSON string or null; other token types make GetString
      // throw.
      string? str = reader.GetString();
      dictionary[key] = str;
    }
    if (reader.TokenType != JsonTokenType.EndObject)
      throw ExceptionExtensions.CreateJsonExceptionForDebug("EndObject を期待する位置で不正な要素を見つけました。");
    string s = dictionary["$type"] ?? throw ExceptionExtensions.CreateJsonExceptionForDebug("型の名前が null です。");
    // A "Name, Assembly" form marks a plugin enum; a single name is resolved with Type.GetType.
    string[] strArray = s.Split(", ");
    Type? type = null;
    if (strArray.Length == 1)
    {
      type = Type.GetType(s);
      if (type == (Type?) null)
        throw ExceptionExtensions.CreateJsonExceptionForDebug("不明な型です (型: " + s + ")。");
    }
    else
    {
      foreach (Assembly pluginAssembly in OperationCommandExtensions.PluginAssemblies)
      {
        if (pluginAssembly.GetName().Name == strArray[1])
        {
          type = pluginAssembly.GetType(strArray[0]);
          break;
        }
      }
      // A plugin type that is missing is kept as UnknownEnumValue, so it can be written back
      // unchanged.
      if (type == (Type?) null)
        type = typeof (UnknownEnumValue);
    }
    if (type != (Type?) null)
    {
      if (type == typeof (bool))
      {
        if (bool.TryParse(dictionary["$value"], out bool result))
          return result;
        throw ExceptionExtensions.CreateJsonExceptionForDebug("bool 型の値が不正です (値: " + dictionary["$value"] + ")。");
      }
      if (type == typeof (string))
        return dictionary["$value"];
      if (type.IsEnum)
      {
        if (Enum.TryParse(type, dictionary["$value"], out object? enumValue))
          return enumValue;
        throw ExceptionExtensions.CreateJsonExceptionForDebug("列挙型の値が不正です (値: " + dictionary["$value"] + ")。");
      }
      if (type == typeof (OperationTarget))
      {
        OperationTargetType result1;
        TargetFileSortProperty result2;
        ListSortDirection result3;
        if (!Enum.TryParse<OperationTargetType>(dictionary["Type"], out result1) || !Enum.TryParse<TargetFileSortProperty>(dictionary["SortProperty"], out result2) || !Enum.TryParse<ListSortDirection>(dictionary["SortDirection"], out result3))
          throw ExceptionExtensions.CreateJsonExceptionForDebug($"{nameof (OperationTarget)} 型の値が不正です (Type: {dictionary["Type"]}、" + $"SortProperty: {dictionary["SortProperty"]}、SortDirection: {dictionary["SortDirection"]}。");
        return new OperationTarget(result1, result2, result3);
      }
      if (type == typeof (FileFilter))
      {
        FileFilterType result4;
        string? str1;
        if (!Enum.TryParse<FileFilterType>(dictionary["FilterType"], out result4) || (str1 = dictionary["FilterPattern"]) == null)
          throw ExceptionExtensions.CreateJsonExceptionForDebug($"{nameof (FileFilter)} 型の値が不正です" + $"(FilterType: {dictionary["FilterType"]}、FilterPattern: {dictionary["FilterPattern"]})。");
        return new FileFilter(result4, str1);
      }
      if (type == typeof (UnknownEnumValue))
        return new UnknownEnumValue(s, dictionary["$value"]);
    }
    throw ExceptionExtensions.CreateJsonExceptionForDebug("サポートしていない型です (型: " + s + ")。");
  }

  public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
  {
    if (value is bool || value is string)
    {
      writer.WriteStartObject();
      JsonStringObjectConverter.Write(writer, "$type", value.GetType().FullName);
      JsonStringObjectConverter.Write(writer, "$value", value.ToString());
      writer.WriteEndObject();
    }
    else if (value is Enum)
    {
      Type type = value.GetType();
      writer.WriteStartObject();
      writer.WritePropertyName("$type");
      // Only plugin enums carry the assembly name, matching the two-part form Read expects.
      if (OperationCommandExtensions.PluginAssemblies.Contains<Assembly>(type.Assembly))
        writer.WriteStringValue(type.FullName + ", " + type.Assembly.GetName().Name);
      else
        writer.WriteStringValue(type.FullName);
      JsonStringObjectConverter.Write(writer, "$value", value.ToString());
      writer.WriteEndObject();
    }
    else if (value is OperationTarget target)
    {
      writer.WriteStartObject();
      JsonStringObjectConverter.Write(writer, "$type", value.GetType().FullName);
      JsonStringObjectConverter.Write(writer, "Type", target.Type.ToString());
      JsonStringObjectConverter.Write(writer, "SortProperty", target.SortProperty.ToString());
      JsonStringObjectConverter.Write(writer, "SortDirection", target.SortDirection.ToString());
      writer.WriteEndObject();
    }
    else if (value is FileFilter filter)
    {
      writer.WriteStartObject();
      JsonStringObjectConverter.Write(writer, "$type", value.GetType().FullName);
      JsonStringObjectConverter.Write(writer, "FilterType", filter.FilterType.ToString());
      JsonStringObjectConverter.Write(writer, "FilterPattern", filter.FilterPattern);
      writer.WriteEndObject();
    }
    else if (value is UnknownEnumValue unknownEnumValue)
    {
      writer.WriteStartObject();
      JsonStringObjectConverter.Write(writer, "$type", unknownEnumValue.MissingTypeName);
      JsonStringObjectConverter.Write(writer, "$value", unknownEnumValue.Value);
      writer.WriteEndObject();
    }
    else
    {
      throw ExceptionExtensions.CreateNotSupportedExceptionForDebug("サポートしていない型です (型: " + value.GetType().FullName + ")。");
    }
  }

  /// <summary>
  ///             プロパティを書き込む。
  ///             </summary>
  /// <param name="writer"> 書き込み先。 </param>
  /// <param name="name"> プロパティの名前。 </param>
  /// <param name="value"> プロパティの値。 </param>
  private static void Write(Utf8JsonWriter writer, string name, string? value)
  {
    writer.WritePropertyName(name);
    writer.WriteStringValue(value);
  }
}
