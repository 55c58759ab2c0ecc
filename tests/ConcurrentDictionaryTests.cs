/*
 * Checks ConcurrentDictionary.GetOrAdd under xUnit: a stored value wins over any factory, a null
 * key throws, threads racing on the same keys get identical instances, and a factory that inserts
 * its own key loses to that inner insert.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

public class ConcurrentDictionaryTests
{
    [Fact]
    public void GetOrAdd()
    {
        var dictionary = new ConcurrentDictionary<string, string>();
        Assert.Equal("a!", dictionary.GetOrAdd("a", key => key + "!"));
        // This factory would throw, so the test passing proves it is not invoked for an existing
        // key.
        Assert.Equal("a!", dictionary.GetOrAdd("a", key => throw new Exception()));
        Assert.Throws<ArgumentNullException>(() => dictionary.GetOrAdd(null, key => "x"));
    }

    [Fact]
    public void RacingThreads()
    {
        var dictionary = new ConcurrentDictionary<int, object>();
        var values = new object[4][];
        var start = new ManualResetEvent(false);
        var threads = Enumerable.Range(0, 4).Select(t => new Thread(() =>
        {
            start.WaitOne();
            values[t] = Enumerable.Range(0, 2000).Select(key => dictionary.GetOrAdd(key, _ => new object())).ToArray();
        })).ToList();
        threads.ForEach(thread => thread.Start());
        start.Set();
        threads.ForEach(thread => thread.Join());
        Assert.All(values, v => Assert.Equal(values[0], v));
    }

    [Fact]
    public void LostRace()
    {
        var dictionary = new ConcurrentDictionary<int, int>();
        // The inner call stores 2 for key 1, so the outer factory's 3 is discarded and 2 returned.
        Assert.Equal(2, dictionary.GetOrAdd(1, key => dictionary.GetOrAdd(1, _ => 2) + 1));
        Assert.Equal(4, dictionary.GetOrAdd(3, key => dictionary.GetOrAdd(5, _ => 6) - 2));
        Assert.Equal(4, dictionary.GetOrAdd(3, _ => 0));
        Assert.Equal(6, dictionary.GetOrAdd(5, _ => 0));
    }
}
