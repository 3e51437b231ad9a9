namespace Welrodex.Model.Services;

/// <summary>A network as a browser wallet adds it (EIP-3085 wallet_addEthereumChain); NEAR uses its network id as ChainId.</summary>
public class NetworkDetails
{
    public string ChainId { get; set; }
    public string ChainName { get; set; }
    public NativeCurrency NativeCurrency { get; set; }
    public List<string> RpcUrls { get; set; } = new();
    public List<string> BlockExplorerUrls { get; set; } = new();
}

public class NativeCurrency
{
    public string Name { get; set; }
    public string Symbol { get; set; }
    public int Decimals { get; set; }
}
