namespace Welrodex.Model;

public static class WalletHelpers
{
    /// <summary>Shortens a long address to its start and end, e.g. 0x1234…abcd.</summary>
    public static string FormatAddress(string address, string ellipsis = "…")
    {
        if (string.IsNullOrEmpty(address) || address.Length <= 12)
            return address;
        return $"{address[..6]}{ellipsis}{address[^4..]}";
    }
}
