/*
 * Exercises the JSON string, hash, list and sorted-set extension methods on ConnectionMultiplexer
 * against a live Redis server. The RedisConnection fixture gives the class one shared connection,
 * while xUnit builds a new test-class instance for each test, so each test works on its own random
 * key that Dispose deletes afterwards. Without a reachable server the constructor assertion fails
 * every test with a message that names the address setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonUtilities.Configuration;
using StackExchange.Redis;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Opens the connection once per test class from REDIS_ADDRESS, falling back to the local
    /// default port, and closes it when xUnit disposes the fixture.
    /// </summary>
    public sealed class RedisConnection : IDisposable
    {
        public RedisConnection()
        {
            var address = Environment.GetEnvironmentVariable("REDIS_ADDRESS");
            if (string.IsNullOrEmpty(address))
            {
                address = "127.0.0.1:6379";
            }
            Multiplexer = ConnectionMultiplexer.Connect(LoadBalancingConfigurationManager.GetRedisConfigurationOptions(address, ""));
        }

        public ConnectionMultiplexer Multiplexer { get; }

        public void Dispose()
        {
            Multiplexer.Dispose();
        }
    }

    public class RedisTests : IClassFixture<RedisConnection>, IDisposable
    {
        private readonly ConnectionMultiplexer _redis;
        private readonly string _key = "cu-test-" + Guid.NewGuid().ToString("N");

        public RedisTests(RedisConnection connection)
        {
            _redis = connection.Multiplexer;
            Assert.True(_redis.IsConnected, "No Redis server answers at REDIS_ADDRESS (default 127.0.0.1:6379).");
        }

        public void Dispose()
        {
            _redis.GetDatabase().KeyDelete(_key);
        }

        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void StringValuesRoundTripAsJson()
        {
            // Values are stored as JSON text with property names as declared, and the untyped Get
            // returns a parsed JObject.
            Assert.True(_redis.Add(_key, new Item { Name = "a", Count = 2 }));
            var item = _redis.Get<Item>(_key);
            Assert.Equal(("a", 2), (item.Name, item.Count));
            Assert.Equal("{\"Name\":\"a\",\"Count\":2}", (string)_redis.GetDatabase().StringGet(_key));
            Assert.Equal(2, (long)((Newtonsoft.Json.Linq.JObject)_redis.Get(_key))["Count"]);

            // Adding to the same key overwrites the value and sets a time to live, which must lie
            // within the minute given.
            Assert.True(_redis.Add(_key, 5, TimeSpan.FromMinutes(1)));
            Assert.Equal(5, _redis.Get<int>(_key));
            Assert.InRange(_redis.GetDatabase().KeyTimeToLive(_key).Value.TotalSeconds, 1, 60);

            _redis.GetDatabase().KeyDelete(_key);
            // A missing key reads as null through both Get forms.
            Assert.Null(_redis.Get<Item>(_key));
            Assert.Null(_redis.Get(_key));
        }

        [Fact]
        public async Task HashCallsStoreReadCountAndDeleteFields()
        {
            await _redis.HashSetAsync(_key, new Dictionary<string, int> { ["a"] = 1, ["b"] = 2, ["c"] = 3 });
            Assert.True(await _redis.HashSetAsync(_key, "x1", 5));
            // With nx set, an existing field keeps its value of 5 and the call returns false.
            Assert.False(await _redis.HashSetAsync(_key, "x1", 6, nx: true));
            Assert.Equal(5, await _redis.HashGetAsync<int>(_key, "x1"));

            // The result follows the order of the requested fields, and a missing field yields the
            // type's default, 0.
            var some = await _redis.HashGetAsync<int>(_key, new List<string> { "b", "missing", "a" });
            Assert.Equal(new[] { "b", "missing", "a" }, some.Keys.ToArray());
            Assert.Equal(new[] { 2, 0, 1 }, some.Values.ToArray());
            var all = await _redis.HashGetAllAsync<int>(_key);
            Assert.Equal(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2, ["c"] = 3, ["x1"] = 5 }, all);
            Assert.Equal(new[] { "a", "b", "c", "x1" }, (await _redis.HashKeysAsync(_key)).OrderBy(k => k));
            Assert.Equal(new[] { 1, 2, 3, 5 }, (await _redis.HashValuesAsync<int>(_key)).OrderBy(v => v));
            Assert.Equal(new Dictionary<string, int> { ["x1"] = 5 }, _redis.HashScan<int>(_key, "x*"));

            Assert.Equal(7, await _redis.HashIncrementByAsync(_key, "x1", 2L));
            // Incrementing a missing field by a double creates it with that amount.
            Assert.Equal(2.5, await _redis.HashIncrementByAsync(_key, "new", 2.5));
            Assert.True(await _redis.HashExistsAsync(_key, "new"));
            Assert.True(await _redis.HashDeleteAsync(_key, "new"));
            Assert.False(await _redis.HashExistsAsync(_key, "new"));
            // The count covers only fields actually removed; the missing name adds nothing,
            // leaving c and x1.
            Assert.Equal(2, await _redis.HashDeleteAsync(_key, new[] { "a", "b", "missing" }));
            Assert.Equal(2, await _redis.HashLengthAsync(_key));
        }

        [Fact]
        public async Task ListIsFirstInFirstOutAndChecksItsArguments()
        {
            Assert.Equal(1, await _redis.ListAddToLeftAsync(_key, "one"));
            // Each value goes onto the left in turn, so "three" ends leftmost and the list reads
            // three, two, one after this call.
            Assert.Equal(3, await _redis.ListAddToLeftAsync<string>(_key, new[] { "two", "three" }));
            Assert.Equal(4, await _redis.ListAddToRightAsync(_key, "zero"));

            var popped = new List<string>();
            for (var i = 0; i < 4; i++)
            {
                popped.Add(await _redis.ListGetFromRightAsync<string>(_key));
            }
            Assert.Equal(new[] { "zero", "one", "two", "three" }, popped);
            Assert.Null(await _redis.ListGetFromRightAsync<string>(_key));

            // Popping the last item leaves no list, so a push conditioned on When.Exists adds
            // nothing and returns 0.
            Assert.Equal(0, await _redis.ListAddToRightAsync(_key, "x", When.Exists));
            await Assert.ThrowsAsync<ArgumentException>(() => _redis.ListAddToLeftAsync("", "x"));
            await Assert.ThrowsAsync<ArgumentNullException>(() => _redis.ListAddToRightAsync<string>(_key, null));
            await Assert.ThrowsAsync<ArgumentException>(() => _redis.ListGetFromRightAsync<string>(null));
        }

        [Fact]
        public async Task SortedSetOrdersByScoreAndRemovesMembers()
        {
            Assert.True(await _redis.SortedSetAddAsync(_key, "a", 3));
            Assert.True(await _redis.SortedSetAddAsync(_key, "b", 1));
            Assert.True(await _redis.SortedSetAddAsync(_key, "c", 2));
            // Re-adding "a" only moves its score to 0, so the call returns false.
            Assert.False(await _redis.SortedSetAddAsync(_key, "a", 0));

            Assert.Equal(new[] { "a", "b", "c" }, await _redis.SortedSetRangeByScoreAsync<string>(_key));
            // Scores 0 to 2 with the stop excluded select a (0) and b (1); descending order gives
            // b, a, and skipping one while taking one leaves a.
            Assert.Equal(new[] { "a" }, await _redis.SortedSetRangeByScoreAsync<string>(_key, 0, 2, Exclude.Stop, Order.Descending, 1, 1));

            Assert.True(await _redis.SortedSetRemoveAsync(_key, "c"));
            Assert.False(await _redis.SortedSetRemoveAsync(_key, "c"));
            // With no bounds every remaining member, a and b, is removed.
            Assert.Equal(2, await _redis.SortedSetRemoveRangeByScoreAsync(_key));
            Assert.Empty(await _redis.SortedSetRangeByScoreAsync<string>(_key));
        }
    }
}
