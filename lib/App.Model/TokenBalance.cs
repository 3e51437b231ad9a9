namespace Welrodex.App.Model;

/// <summary>A holder's balance of a token.</summary>
public class TokenBalance
{
    public string Address { get; set; }
    public decimal Amount { get; set; }
}
