/*
 * Stores string pairs for a URL in a list. Set skips blank keys and replaces any pair with the
 * same key, so keys set through it stay unique. Get returns the first match, or null when there is
 * none.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welrodex.Client.Lib.Data;

public class DappSession
{
    public DappSession()
    {
        Pairs = new List<DappSessionPair>();
    }

    public string Url { get; set; }
    public List<DappSessionPair> Pairs { get; init; }

    public void Set(string key, string value)
    {
        if (string.IsNullOrWhiteSpace(key))
            return;
        // Removing before adding moves an updated key to the end of the list.
        Pairs.RemoveAll(x => x.Key == key);
        Pairs.Add(new DappSessionPair { Key = key, Value = value });
    }

    public string Get(string key)
    {
        return Pairs.FirstOrDefault(x => x.Key == key)?.Value;
    }

    public bool ContainsKey(string key)
    {
        return Pairs.Any(p => p.Key == key);
    }
}

public class DappSessionPair
{
    public string Key { get; set; }
    public string Value { get; set; }
}
