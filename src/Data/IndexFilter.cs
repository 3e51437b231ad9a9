/*
 * Listing filter with dapps, tokens and workflows shown by default, own-items-only off, and a tag
 * set that starts empty, never null.
 */
using System.Collections.Generic;

namespace Welrodex.Client.Lib.Data;

public class IndexFilter
{
    public bool ShowDapps { get; set; } = true;
    public bool OnlyMine { get; set; }
    public bool ShowTokens { get; set; } = true;
    public bool ShowWorkflows { get; set; } = true;
    public HashSet<string> Tags { get; set; }

    public IndexFilter()
    {
        Tags = new HashSet<string>();
    }
}
