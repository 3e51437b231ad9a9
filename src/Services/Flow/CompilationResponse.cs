namespace Welrodex.Client.Lib.Services.Flow;

/// <summary>The reply of the Solidity compiler service: an error, or solc's standard JSON output in data.</summary>
public class CompilationResponse
{
    public string error { get; set; }
    public CompilationData data { get; set; }
}

public class CompilationData
{
    public List<CompilationError> errors { get; set; }
    /// <summary>Per source file, the compiled contracts by name.</summary>
    public Dictionary<string, Dictionary<string, CompiledContract>> contracts { get; set; }
}

public class CompilationError
{
    public string severity { get; set; }
    public string message { get; set; }
    public string formattedMessage { get; set; }
}

public class CompiledContract
{
    /// <summary>The ABI as the compiler gave it (a JSON array).</summary>
    public object abi { get; set; }
    public CompiledEvm evm { get; set; }
}

public class CompiledEvm
{
    public CompiledBytecode bytecode { get; set; }
}

/// <summary>Handed whole to MyLib.EthereumDeploy, which reads its object (the hex code).</summary>
public class CompiledBytecode
{
    public string @object { get; set; }
    public string opcodes { get; set; }
    public string sourceMap { get; set; }
}
