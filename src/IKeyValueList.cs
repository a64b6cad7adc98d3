/*
 * Minimal string-keyed collection contract: add, clear, count, list keys and read a value by key.
 */
namespace CommonUtilities
{
    public interface IKeyValueList
    {
        void Clear();
        int Count { get; }
        void Add(string key, object value);
        object this[string key]{ get; }
        string[] Keys { get; }

    }
}
