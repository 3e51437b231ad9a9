namespace Welrodex.App.Model.Validators;

/// <summary>Names a property or object may not take: words of the generated contracts' languages and of formulas.</summary>
public static class ReservedKeywords
{
    private static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "address", "bool", "string", "bytes", "byte", "int", "uint", "int256", "uint256", "mapping", "function", "contract",
        "event", "emit", "modifier", "return", "returns", "public", "private", "internal", "external", "view", "pure",
        "payable", "memory", "storage", "calldata", "if", "else", "for", "while", "do", "break", "continue", "new", "delete",
        "this", "super", "msg", "block", "tx", "struct", "enum", "import", "library", "interface", "constant", "constructor",
        "true", "false", "null", "undefined", "var", "let", "const", "class", "default", "switch", "case", "try", "catch",
        "throw", "type", "object", "owner", "status", "caller", "now", "count", "random", "empty"
    };

    /// <summary>The name, as a contract member, is reserved.</summary>
    public static bool IsReserved(string name) => !string.IsNullOrWhiteSpace(name) && Keywords.Contains(name.ToMemberCase());
}
