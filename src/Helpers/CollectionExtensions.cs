/*
 * Adds a HashSet extension that flips a string's membership: it removes the string if present and
 * adds it otherwise.
 */
namespace Welrodex.Client.Lib.Helpers;

public static class CollectionExtensions
{
    public static void Toggle(this HashSet<string> set, string value)
    {
        if (set.Contains(value))
            set.Remove(value);
        else
            set.Add(value);
    }
}
