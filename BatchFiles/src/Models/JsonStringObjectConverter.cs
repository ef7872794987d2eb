/*
 * Writes the loosely typed values stored as operation parameters to JSON and reads them back. Each
 * value becomes an object with a "$type" string naming its type. That string is followed by a
 * "$value" string, or, for OperationTarget and FileFilter, one string property per member. Enums
 * from plugin assemblies also carry the assembly name after ", ", so Read can look the type up
 * among the loaded plugins. When that lookup fails, the value is kept as an UnknownEnumValue, and
 * Write emits it again with its stored type name and value.
 */
using BatchFiles.Models.OperationCommands;
using MyLibrary;
using System.ComponentModel;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BatchFiles.Models;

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
    // Collects every property as a string, so the input must be a flat object whose values are
    // strings or null; any other token makes GetString throw. A repeated name overwrites the
    // earlier value.
    Dictionary<string, string?> dictionary = new Dictionary<string, string?>();
    if (reader.TokenType != JsonTokenType.StartObject)
      throw ExceptionExtensions.CreateJsonExceptionForDebug("StartObject を期待する位置で不正な要素を見つけました。");
    reader.Read();
    for (; reader.TokenType == JsonTokenType.PropertyName; reader.Read())
    {
      string key = reader.GetString() ?? throw ExceptionExtensions.CreateJsonExceptionForDebug("プロパティの名前が null です。");
      reader.Read();
      dictionary[key] = reader.GetString();
    }
    if (reader.TokenType != JsonTokenType.EndObject)
      throw ExceptionExtensions.CreateJsonExceptionForDebug("EndObject を期待する位置で不正な要素を見つけました。");
    // A missing "$type" makes the dictionary indexer throw KeyNotFoundException, and a null one
    // throws a JsonException.
    string typeName = dictionary[TypePropertyName] ?? throw ExceptionExtensions.CreateJsonExceptionForDebug("型の名前が null です。");
    // For example, "Ns.Color, Plugin" splits into the type name "Ns.Color" and the assembly name
    // "Plugin". A name without the separator is resolved with Type.GetType and must succeed.
    string[] typeNameParts = typeName.Split(TypeNameSeparator);
    Type? type = null;
    if (typeNameParts.Length == 1)
    {
      type = Type.GetType(typeName);
      if (type == null)
        throw ExceptionExtensions.CreateJsonExceptionForDebug("不明な型です (型: " + typeName + ")。");
    }
    else
    {
      // Only the first plugin assembly whose name matches is searched. If the type is not there,
      // or no assembly matches, the value becomes an UnknownEnumValue.
      foreach (Assembly pluginAssembly in OperationCommandExtensions.PluginAssemblies)
      {
        if (pluginAssembly.GetName().Name == typeNameParts[1])
        {
          type = pluginAssembly.GetType(typeNameParts[0]);
          break;
        }
      }
      if (type == null)
        type = typeof(UnknownEnumValue);
    }
    if (type != null)
    {
      if (type == typeof(bool))
      {
        if (bool.TryParse(dictionary[ValuePropertyName], out bool result))
          return result;
        throw ExceptionExtensions.CreateJsonExceptionForDebug("bool 型の値が不正です (値: " + dictionary[ValuePropertyName] + ")。");
      }
      if (type == typeof(string))
        return dictionary[ValuePropertyName];
      if (type.IsEnum)
      {
        // Enum.TryParse also accepts numeric text, so "3" parses even when no member has that
        // value.
        if (Enum.TryParse(type, dictionary[ValuePropertyName], out object? enumValue))
          return enumValue;
        throw ExceptionExtensions.CreateJsonExceptionForDebug("列挙型の値が不正です (値: " + dictionary[ValuePropertyName] + ")。");
      }
      if (type == typeof(OperationTarget))
      {
        OperationTargetType targetType;
        TargetFileSortProperty sortProperty;
        ListSortDirection sortDirection;
        // Rebuilds the target from three enum names stored as separate properties; if any of them
        // fails to parse, the read throws.
        if (!Enum.TryParse<OperationTargetType>(dictionary["Type"], out targetType) || !Enum.TryParse<TargetFileSortProperty>(dictionary["SortProperty"], out sortProperty) || !Enum.TryParse<ListSortDirection>(dictionary["SortDirection"], out sortDirection))
          throw ExceptionExtensions.CreateJsonExceptionForDebug($"{nameof(OperationTarget)} 型の値が不正です (Type: {dictionary["Type"]}、" + $"SortProperty: {dictionary["SortProperty"]}、SortDirection: {dictionary["SortDirection"]}。");
        return new OperationTarget(targetType, sortProperty, sortDirection);
      }
      if (type == typeof(FileFilter))
      {
        FileFilterType filterType;
        string? filterPattern;
        // FilterPattern must be present and non-null, but an empty string is accepted.
        if (!Enum.TryParse<FileFilterType>(dictionary["FilterType"], out filterType) || (filterPattern = dictionary["FilterPattern"]) == null)
          throw ExceptionExtensions.CreateJsonExceptionForDebug($"{nameof(FileFilter)} 型の値が不正です" + $"(FilterType: {dictionary["FilterType"]}、FilterPattern: {dictionary["FilterPattern"]})。");
        return new FileFilter(filterType, filterPattern);
      }
      if (type == typeof(UnknownEnumValue))
        return new UnknownEnumValue(typeName, dictionary[ValuePropertyName]);
    }
    // Reached for any resolved type that none of the branches above handles.
    throw ExceptionExtensions.CreateJsonExceptionForDebug("サポートしていない型です (型: " + typeName + ")。");
  }

  public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
  {
    // A bool or string is written with its full type name and its ToString text, so true becomes
    // {"$type":"System.Boolean","$value":"True"}, which bool.TryParse reads back.
    if (value is bool || value is string)
    {
      writer.WriteStartObject();
      Write(writer, TypePropertyName, value.GetType().FullName);
      Write(writer, ValuePropertyName, value.ToString());
      writer.WriteEndObject();
    }
    else if (value is Enum)
    {
      Type type = value.GetType();
      writer.WriteStartObject();
      writer.WritePropertyName(TypePropertyName);
      // Only enums from plugin assemblies get the assembly name appended. Other enums depend on
      // Type.GetType finding them by full name alone.
      if (OperationCommandExtensions.PluginAssemblies.Contains(type.Assembly))
        writer.WriteStringValue(type.FullName + TypeNameSeparator + type.Assembly.GetName().Name);
      else
        writer.WriteStringValue(type.FullName);
      Write(writer, ValuePropertyName, value.ToString());
      writer.WriteEndObject();
    }
    else if (value is OperationTarget target)
    {
      writer.WriteStartObject();
      Write(writer, TypePropertyName, value.GetType().FullName);
      Write(writer, "Type", target.Type.ToString());
      Write(writer, "SortProperty", target.SortProperty.ToString());
      Write(writer, "SortDirection", target.SortDirection.ToString());
      writer.WriteEndObject();
    }
    else if (value is FileFilter filter)
    {
      writer.WriteStartObject();
      Write(writer, TypePropertyName, value.GetType().FullName);
      Write(writer, "FilterType", filter.FilterType.ToString());
      Write(writer, "FilterPattern", filter.FilterPattern);
      writer.WriteEndObject();
    }
    else if (value is UnknownEnumValue unknownEnumValue)
    {
      writer.WriteStartObject();
      Write(writer, TypePropertyName, unknownEnumValue.MissingTypeName);
      Write(writer, ValuePropertyName, unknownEnumValue.Value);
      writer.WriteEndObject();
    }
    else
    {
      throw ExceptionExtensions.CreateNotSupportedExceptionForDebug("サポートしていない型です (型: " + value.GetType().FullName + ")。");
    }
  }

  /// <summary>
  /// プロパティを書き込む。
  /// </summary>
  /// <param name="writer"> 書き込み先。 </param>
  /// <param name="name"> プロパティの名前。 </param>
  /// <param name="value"> プロパティの値。 </param>
  private static void Write(Utf8JsonWriter writer, string name, string? value)
  {
    writer.WritePropertyName(name);
    writer.WriteStringValue(value);
  }
}
