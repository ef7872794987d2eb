using System.Collections.Generic;
using System.Linq;

namespace MyLibrary;

public static class DictionaryExtensions
{
    /// <summary>
    /// 優先される Dictionary<TKey, TValue> と副 Dictionary<TKey, TValue> を結合した 結果を作成し、それを Dictionary<TKey, TValue> に変換します。
    /// 結合した後に探し出せるキーは、副 Dictionary のキーに優先されるようにします。
    /// </summary>
    /// <param name="primaryDictionary">優先される Dictionary</param>
    /// <param name="secondaryDictionary">副 Dictionary</param>
    public static Dictionary<TKey, TValue> Concat<TKey, TValue>(this Dictionary<TKey, TValue> primaryDictionary, Dictionary<TKey, TValue> secondaryDictionary) where TKey : notnull
        => primaryDictionary.UnionBy(secondaryDictionary, keyValuePair => keyValuePair.Key).ToDictionary();
}
