using Microsoft.Extensions.Configuration;

namespace Welrodex.Client.Lib.Services.Flow;

/// <summary>
/// The compiler services the flows post contract sources to. The host calls Configure with its configuration
/// (keys Compilers:SolCompile, Compilers:AsCompile, Compilers:NearJsCompile); a missing key keeps the default.
/// </summary>
public static class CompilerEndpoints
{
    public static string SolCompile { get; private set; } = "https://compiler.example/solCompile";
    public static string AsCompile { get; private set; } = "https://compiler.example/compile";
    public static string NearJsCompile { get; private set; } = "https://compiler.example/compile";

    public static void Configure(IConfiguration configuration)
    {
        SolCompile = configuration["Compilers:SolCompile"] ?? SolCompile;
        AsCompile = configuration["Compilers:AsCompile"] ?? AsCompile;
        NearJsCompile = configuration["Compilers:NearJsCompile"] ?? NearJsCompile;
    }
}
