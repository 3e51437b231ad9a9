namespace Welrodex.App.Model;

/// <summary>A fungible token contract; its url is its id (route token/{Id}).</summary>
public class TokenMetadata : ContractMetadata
{
    public TokenMetadata()
    {
        Url = Id;
    }

    public int Decimals { get; set; } = 18;
    public long InitialSupply { get; set; }
}
