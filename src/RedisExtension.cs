/*
 * Adds extension methods on ConnectionMultiplexer for Redis strings, hashes, lists and sorted
 * sets. Each method picks a database by index, zero by default, and passes the call on to the
 * matching IDatabase method. Values go through one shared RedisNewtonsoftSerializer on the way in
 * and again on the way out. A read therefore works only on data written with the same
 * serialization. Reads that find nothing return default(T) or null instead of throwing.
 */
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CommonUtilities
{
    public static class RedisExtension
    {
        /// <summary>
        /// A single static instance is shared by every method, so all values written through these
        /// helpers use the same byte format and can be read back by any of them.
        /// </summary>
        private static readonly RedisNewtonsoftSerializer _serializer = new RedisNewtonsoftSerializer();


        #region IDatabase 拓展方法

        #region String

        /// <summary>
        /// Stores without an expiry and overwrites any value already under the name; the bool is
        /// whatever StringSet reports.
        /// </summary>
        public static bool Add(this ConnectionMultiplexer connectionMultiplexer, string name, object value, int databaseIndex = 0)
        {
            return connectionMultiplexer.GetDatabase(databaseIndex).StringSet(name, _serializer.Serialize(value));
        }

        /// <summary>
        /// Same as the overload above, except the key expires once expiresIn has passed.
        /// </summary>
        public static bool Add(this ConnectionMultiplexer connectionMultiplexer, string name, object value, TimeSpan expiresIn, int databaseIndex = 0)
        {
            return connectionMultiplexer.GetDatabase(databaseIndex).StringSet(name, _serializer.Serialize(value), expiresIn);
        }

        public static T Get<T>(this ConnectionMultiplexer connectionMultiplexer, string name, int databaseIndex = 0)
        {
            var value = connectionMultiplexer.GetDatabase(databaseIndex).StringGet(name);
            // A missing key gives default(T). For example, Get<int> on an absent name returns 0,
            // which cannot be told apart from a stored 0.
            return !value.HasValue ? default(T) : _serializer.Deserialize<T>(value);
        }

        public static object Get(this ConnectionMultiplexer connectionMultiplexer, string name, int databaseIndex = 0)
        {
            var value = connectionMultiplexer.GetDatabase(databaseIndex).StringGet(name);
            // Missing keys give null; anything present is deserialized with object as the target
            // type.
            return !value.HasValue ? null : _serializer.Deserialize<object>(value);
        }

        #endregion String

        #region Hash



        #region HashDeleteAsync

        /// <summary>
        /// 删除hashKey中的对应的key对应的项
        /// </summary>
        /// <param name="hashKey">hashKey</param>
        /// <param name="key">key</param>
        /// <param name="commandFlags"></param>
        /// <returns></returns>
        public static Task<bool> HashDeleteAsync(this ConnectionMultiplexer connectionMultiplexer, string hashKey, string key, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // The result is true only if the field existed and was removed.
            return connectionMultiplexer.GetDatabase(databaseIndex).HashDeleteAsync(hashKey, key, commandFlags);
        }

        /// <summary>
        /// 删除hashKey中的对应的delets对应的项
        /// </summary>
        /// <param name="hashKey">hashKey</param>
        /// <param name="keys">keys</param>
        /// <param name="commandFlags"></param>
        /// <returns>删除的数量</returns>
        public static Task<long> HashDeleteAsync(this ConnectionMultiplexer connectionMultiplexer, string hashKey, IEnumerable<string> keys, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // All fields are sent in one HDEL as an array of RedisValue. The returned count covers
            // only fields that actually existed, so { "a", "missing" } yields 1 when just "a" was
            // present.
            return connectionMultiplexer.GetDatabase(databaseIndex).HashDeleteAsync(hashKey, keys.Select(x => (RedisValue)x).ToArray(), commandFlags);
        }

        #endregion HashDeleteAsync



        #region HashExistAsync

        public static Task<bool> HashExistsAsync(this ConnectionMultiplexer connectionMultiplexer, string hashKey, string key, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            return connectionMultiplexer.GetDatabase(databaseIndex).HashExistsAsync(hashKey, key, commandFlags);
        }

        #endregion HashExistAsync

        #region HashGetAsync

        /// <summary>
        /// 从hashKey对应的字典中获取key对应的value,如果不存在则返回default(T)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hashKey"></param>
        /// <param name="key"></param>
        /// <param name="commandFlags"></param>
        /// <returns></returns>
        public static async Task<T> HashGetAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string hashKey, string key, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context, which avoids blocking when callers wait on the task synchronously.
            RedisValue value = await connectionMultiplexer.GetDatabase(databaseIndex).HashGetAsync(hashKey, key, commandFlags).ConfigureAwait(false);
            return !value.HasValue ? default(T) : _serializer.Deserialize<T>(value);
        }

        /// <summary>
        /// 从hashKey对应的字典种批量获取keys对应的值的字典
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hashKey"></param>
        /// <param name="keys"></param>
        /// <param name="commandFlags"></param>
        /// <returns></returns>
        public static async Task<Dictionary<string, T>> HashGetAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string hashKey, IList<string> keys, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // Starts one HGET per key through the single-key overload so that all requests run at
            // the same time. Results line up with keys by index, which is why the same index is
            // used when building the dictionary.
            Task<T>[] tasks = new Task<T>[keys.Count];
            for (int index = 0; index < keys.Count; index++)
            {
                tasks[index] = HashGetAsync<T>(connectionMultiplexer, hashKey, keys[index], commandFlags, databaseIndex);
            }
            // If any request faults, WhenAll rethrows here and no partial dictionary is returned.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            // An empty key list gives an empty dictionary. A key listed twice makes Dictionary.Add
            // throw, even though both lookups succeeded.
            var result = new Dictionary<string, T>();
            for (int index = 0; index < tasks.Length; index++)
            {
                // Reading Result is non-blocking here because WhenAll has already completed every
                // task. A field that does not exist maps to default(T).
                result.Add(keys[index], tasks[index].Result);
            }
            return result;
        }

        #endregion HashGetAsync

        #region HashGetAllAsync

        /// <summary>
        /// 获取hashKey对应的所有的字段
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hashKey"></param>
        /// <param name="commandFlags"></param>
        /// <returns></returns>
        public static async Task<Dictionary<string, T>> HashGetAllAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string hashKey, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            var result = await connectionMultiplexer.GetDatabase(databaseIndex).HashGetAllAsync(hashKey, commandFlags).ConfigureAwait(false);
            // Hash field names are unique, so ToDictionary cannot hit a duplicate. Lookups in the
            // result are case-sensitive because of the ordinal comparer.
            return result.ToDictionary(x => x.Name.ToString(), x => _serializer.Deserialize<T>(x.Value), StringComparer.Ordinal);
        }

        #endregion HashGetAllAsync

        #region HashIncrementByAsync

        public static Task<long> HashIncrementByAsync(this ConnectionMultiplexer connectionMultiplexer, string hashKey, string key, long value, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // Increments the field by value, creating it at 0 first if it is missing, and returns
            // the value after the increment.
            return connectionMultiplexer.GetDatabase(databaseIndex).HashIncrementAsync(hashKey, key, value, commandFlags);
        }

        public static Task<double> HashIncrementByAsync(this ConnectionMultiplexer connectionMultiplexer, string hashKey, string key, double value, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // Floating-point variant of the increment, with the same missing-field behaviour; it
            // returns the new double value.
            return connectionMultiplexer.GetDatabase(databaseIndex).HashIncrementAsync(hashKey, key, value, commandFlags);
        }

        #endregion HashIncrementByAsync

        #region HashKeysAsync

        public static async Task<IEnumerable<string>> HashKeysAsync(this ConnectionMultiplexer connectionMultiplexer, string hashKey, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            var result = await connectionMultiplexer.GetDatabase(databaseIndex).HashKeysAsync(hashKey, commandFlags).ConfigureAwait(false);
            // Select is deferred, so the conversion to string happens each time the caller
            // enumerates the result.
            return result.Select(x => x.ToString());
        }

        #endregion HashKeysAsync

        #region HashLengthAsync

        public static Task<long> HashLengthAsync(this ConnectionMultiplexer connectionMultiplexer, string hashKey, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // A hash that does not exist reports length 0.
            return connectionMultiplexer.GetDatabase(databaseIndex).HashLengthAsync(hashKey, commandFlags);
        }

        #endregion HashLengthAsync

        #region HashSetAsync

        /// <summary>
        /// 设置hashKey对应的项
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hashKey"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="nx">当时 Not Exists 时才设置</param>
        /// <param name="commandFlags"></param>
        /// <returns></returns>
        public static Task<bool> HashSetAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string hashKey, string key, T value, bool nx = false, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // With nx false the field is always written, and the bool reports whether it was newly
            // created. With nx true an existing field is left untouched and the result is false.
            return connectionMultiplexer.GetDatabase(databaseIndex).HashSetAsync(hashKey, key, _serializer.Serialize(value), nx ? When.NotExists : When.Always, commandFlags);
        }

        /// <summary>
        /// 将字典存储到hashKey对应的字段中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hashKey"></param>
        /// <param name="values"></param>
        /// <param name="commandFlags"></param>
        /// <returns></returns>
        public static Task HashSetAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string hashKey, IDictionary<string, T> values, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // Each value is serialized separately. The lazy sequence is materialized by ToArray so
            // that all entries go in one HSET call.
            var entries = values.Select(kv => new HashEntry(kv.Key, _serializer.Serialize(kv.Value)));
            return connectionMultiplexer.GetDatabase(databaseIndex).HashSetAsync(hashKey, entries.ToArray(), commandFlags);
        }

        #endregion HashSetAsync

        #region HashValuesAsync

        public static async Task<IEnumerable<T>> HashValuesAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string hashKey, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            var result = await connectionMultiplexer.GetDatabase(databaseIndex).HashValuesAsync(hashKey, commandFlags).ConfigureAwait(false);
            // Deserialization is deferred. Each enumeration of the returned sequence deserializes
            // the values again.
            return result.Select(x => _serializer.Deserialize<T>(x));
        }

        #endregion HashValuesAsync

        #region HashScan

        /// <summary>
        /// 使用散列扫描查找扫描匹配pattern的序列
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="hashKey"></param>
        /// <param name="pattern"></param>
        /// <param name="pageSize"></param>
        /// <param name="commandFlags"></param>
        /// <returns></returns>
        public static Dictionary<string, T> HashScan<T>(this ConnectionMultiplexer connectionMultiplexer, string hashKey, string pattern, int pageSize = 10, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // HashScan returns a sequence that pages through the hash with HSCAN, pageSize entries
            // per round trip. Matching uses the Redis glob pattern on field names.
            var result = connectionMultiplexer.GetDatabase(databaseIndex).HashScan(hashKey, pattern, pageSize, commandFlags);

            // ToDictionary enumerates the scan to the end, so this call blocks until every page
            // has been fetched.
            return result.ToDictionary(x => x.Name.ToString(), x => _serializer.Deserialize<T>(x.Value), StringComparer.Ordinal);
        }

        #endregion HashScan

        #endregion Hash

        #region List

        public static Task<long> ListAddToLeftAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string key, T item, When when = When.Always, CommandFlags flags = CommandFlags.None, int databaseIndex = 0) where T : class
        {
            // The key is checked before anything is sent to Redis, so an empty key fails fast with
            // ArgumentException.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key cannot be empty.", nameof(key));
            }
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), "item cannot be null.");
            }

            // The item is serialized to bytes and pushed onto the head of the list. The returned
            // long is the list length after the push.
            byte[] value = _serializer.Serialize(item);
            return connectionMultiplexer.GetDatabase(databaseIndex).ListLeftPushAsync(key, value, when, flags);
        }

        public static Task<long> ListAddToRightAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string key, T item, When when = When.Always, CommandFlags flags = CommandFlags.None, int databaseIndex = 0) where T : class
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key cannot be empty.", nameof(key));
            }

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), "item cannot be null.");
            }

            byte[] value = _serializer.Serialize(item);
            // Same as the left push, but appends to the tail; when is passed through to the push
            // call unchanged.
            return connectionMultiplexer.GetDatabase(databaseIndex).ListRightPushAsync(key, value, when, flags);
        }

        public static Task<long> ListAddToLeftAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string key, T[] items, CommandFlags flags = CommandFlags.None, int databaseIndex = 0)
            where T : class
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key cannot be empty.", nameof(key));
            }

            // Only the array itself is checked. Null elements inside it are passed to the
            // serializer as they are.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items), "item cannot be null.");
            }

            // All items go in one LPUSH, and each is pushed to the head in turn. As a result [A,
            // B, C] ends up in the list as C, B, A.
            var value = items.Select(x => (RedisValue)_serializer.Serialize(x)).ToArray();
            return connectionMultiplexer.GetDatabase(databaseIndex).ListLeftPushAsync(key, value, flags);
        }

        public static async Task<T> ListGetFromRightAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string key, CommandFlags flags = CommandFlags.None, int databaseIndex = 0)
            where T : class
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key cannot be empty.", nameof(key));
            }
            // The pop removes the last element. An empty or missing list gives a null value, which
            // becomes a null result.
            var value = await connectionMultiplexer.GetDatabase(databaseIndex).ListRightPopAsync(key, flags).ConfigureAwait(false);

            // Together with ListAddToLeftAsync this forms a FIFO queue: after pushing A and then B
            // on the left, the first pop from the right returns A.
            return value == RedisValue.Null ? null : _serializer.Deserialize<T>(value);
        }

        #endregion List

        #region SortedSet

        public static Task<bool> SortedSetAddAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string key, T value, double score, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // A member is identified by its serialized bytes. Adding an equal value again only
            // updates its score, and the call returns false because no new member was added.
            var data = _serializer.Serialize(value);
            return connectionMultiplexer.GetDatabase(databaseIndex).SortedSetAddAsync(key, data, score, commandFlags);
        }

        public static Task<bool> SortedSetRemoveAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string key, T value, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // Removal matches on exact bytes, so the value must serialize exactly as it did when
            // it was added.
            var data = _serializer.Serialize(value);
            return connectionMultiplexer.GetDatabase(databaseIndex).SortedSetRemoveAsync(key, data, commandFlags);
        }

        /// <summary>
        /// The defaults cover every score. take = -1 means no limit, skip drops that many entries
        /// first, and exclude makes start and/or stop exclusive.
        /// </summary>
        public static async Task<IEnumerable<T>> SortedSetRangeByScoreAsync<T>(this ConnectionMultiplexer connectionMultiplexer, string key, double start = double.NegativeInfinity, double stop = double.PositiveInfinity, Exclude exclude = Exclude.None, Order order = Order.Ascending, long skip = 0, long take = -1, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            var values = await connectionMultiplexer.GetDatabase(databaseIndex).SortedSetRangeByScoreAsync(key, start, stop, exclude, order, skip, take, commandFlags).ConfigureAwait(false);

            // Null members map to default(T). Like the other sequence results, deserialization
            // runs lazily on enumeration.
            return values.Select(m => m == RedisValue.Null ? default(T) : _serializer.Deserialize<T>(m));
        }

        public static async Task<long> SortedSetRemoveRangeByScoreAsync(this ConnectionMultiplexer connectionMultiplexer, string key, double start = double.NegativeInfinity, double stop = double.PositiveInfinity, Exclude exclude = Exclude.None, CommandFlags commandFlags = CommandFlags.None, int databaseIndex = 0)
        {
            // Returns the number of members removed whose scores fell within start..stop, with the
            // given exclusions applied.
            return await connectionMultiplexer.GetDatabase(databaseIndex).SortedSetRemoveRangeByScoreAsync(key, start, stop, exclude, commandFlags).ConfigureAwait(false);
        }

        #endregion SortedSet



        #endregion IDatabase 拓展方法
    }
}
