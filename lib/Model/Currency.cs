using System.Text.Json.Serialization;

namespace Welrodex.Model;

/// <summary>A currency payments can use: a chain's native coin (no address) or a token at an address.</summary>
public class Currency
{
    public Currency()
    {
    }

    public Currency(string name, string symbol, string address, int decimals)
    {
        Name = name;
        Symbol = symbol;
        Address = address;
        Decimals = decimals;
    }

    public string Name { get; set; }
    public string Symbol { get; set; }
    public string Address { get; set; }
    public int Decimals { get; set; }

    [JsonIgnore, Newtonsoft.Json.JsonIgnore]
    public bool IsNative => string.IsNullOrWhiteSpace(Address);

    /// <summary>The key a currency is chosen by: the address of a token, the symbol of a native coin.</summary>
    public string GetIdentifier() => IsNative ? Symbol : Address;
}
