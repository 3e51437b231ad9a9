using System.Text;

namespace Welrodex.App.Model;

/// <summary>Turns display names into URL parts and contract member names.</summary>
public static class MemberHelper
{
    /// <summary>Lower-case letters and digits, every other run of characters becoming one '-': "My Page" gives "my-page".</summary>
    public static string GetUrl(this string name)
    {
        var url = new StringBuilder();
        foreach (var c in name ?? string.Empty)
        {
            if (char.IsLetterOrDigit(c))
                url.Append(char.ToLowerInvariant(c));
            else if (url.Length > 0 && url[^1] != '-')
                url.Append('-');
        }
        return url.ToString().TrimEnd('-');
    }

    /// <summary>
    /// Joins the words of a name, each starting upper-case, with the separator: "token address" gives
    /// "tokenAddress", or "TokenAddress" with firstLower false.
    /// </summary>
    public static string ToMemberCase(this string name, bool firstLower = true, string separator = "")
    {
        var words = (name ?? string.Empty).Split(c => !char.IsLetterOrDigit(c));
        var member = string.Join(separator, words.Select(w => char.ToUpperInvariant(w[0]) + w[1..]));
        if (firstLower && member.Length > 0)
            member = char.ToLowerInvariant(member[0]) + member[1..];
        return member;
    }

    private static string[] Split(this string text, Func<char, bool> isSeparator) =>
        new string(text.Select(c => isSeparator(c) ? ' ' : c).ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
}
