namespace Welrodex.Lib.Services;

/// <summary>A deployed contract: its address and ABI (JSON).</summary>
public class CompilationResult
{
    public string Abi { get; set; }
    public string ContractAddress { get; set; }
}
