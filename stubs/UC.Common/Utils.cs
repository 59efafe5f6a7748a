// Stand-in for the host framework: dictionary helpers.
using System.Collections.Generic;

namespace UC.Common.Utils
{
    public static class DictionaryUtils
    {
        public static Dictionary<TKey, TValue> CreateDictionaryAndAdd<TKey, TValue>(TKey key, TValue value)
        {
            return new Dictionary<TKey, TValue> { { key, value } };
        }

        public static Dictionary<string, string> CreateStringDictionaryAndAdd(string key, string value)
        {
            return CreateDictionaryAndAdd(key, value);
        }
    }
}
