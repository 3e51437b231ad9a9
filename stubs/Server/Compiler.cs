// Stand-in for the compiler services and the source printers:
// - the solc service (compiler.example/solCompile) and the NEAR compiler for the JS SDK and AssemblyScript
//   (compiler.example/compile); the client's settings point those URLs at this server;
// - the product API's Compile/Solidity/Print, Compile/NearJs/Print and Compile/AssemblyScript/Print.
// Sources are printed plainly from the workflow's states, transitions and properties (or the token's name, symbol,
// decimals and supply). "Compiling" checks the source, derives the ABI from its declarations and keeps the source:
// the bytecode (hex) or wasm (base64) is the kept source's id, which the chain stand-in (Chain.cs) resolves and runs.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public static class CompilerStandIn
{
    static readonly ConcurrentDictionary<string, string> Sources = new();

    internal static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>The source kept under a compiled id, or null.</summary>
    public static string? GetSource(string id) => Sources.TryGetValue(id, out var s) ? s : null;

    public static WebApplication MapCompilerStandIn(this WebApplication app)
    {
        app.MapGet("/Compile/Solidity/Print", (HttpContext c, string? id, string? flatten) => Print(c, id, m => SourcePrinter.Solidity(m)));
        app.MapGet("/Compile/NearJs/Print", (HttpContext c, string? id) => Print(c, id, m => SourcePrinter.Near(m, js: true)));
        app.MapGet("/Compile/AssemblyScript/Print", (HttpContext c, string? id) => Print(c, id, m => SourcePrinter.Near(m, js: false)));

        // solc standard-JSON output for { sol, runs, version }
        app.MapPost("/solCompile", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            var sol = body?["sol"]?.GetValue<string>() ?? "";
            var error = CheckSource(sol, solidity: true);
            if (error != null)
            {
                var err = new { severity = "error", type = "ParserError", component = "general", message = error, formattedMessage = "ParserError: " + error + "\n --> contract.sol\n" };
                return Results.Json(new { error = (string?)null, data = new { errors = new[] { err }, contracts = new { } } }, Json);
            }
            var id = Keep(sol);
            var contracts = new JsonObject();
            foreach (Match declaration in Regex.Matches(SourceText.Code(sol), @"\bcontract\s+(\w+)"))
            {
                var name = declaration.Groups[1].Value;
                contracts[name] = new JsonObject
                {
                    ["abi"] = Abi(ContractBody(sol, name) ?? ""),
                    ["evm"] = new JsonObject { ["bytecode"] = new JsonObject { ["object"] = "0x" + Convert.ToHexString(Encoding.UTF8.GetBytes(id + ":" + name)).ToLowerInvariant() } }
                };
            }
            return Results.Json(new JsonObject { ["error"] = null, ["data"] = new JsonObject { ["errors"] = new JsonArray(), ["contracts"] = new JsonObject { ["contract.sol"] = contracts } } }, Json);
        });

        // One path serves both NEAR compilers: { files: {"main.ts": …} } (JS SDK) and { AsContract } (AssemblyScript).
        app.MapPost("/compile", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body) as JsonObject;
            if (body?["AsContract"] is { } asContract)
            {
                var source = asContract.GetValue<string>();
                var asError = CheckSource(source, solidity: false);
                return Results.Json(new { error = asError, data = asError == null ? Wasm(Keep(source)) : null }, Json);
            }
            var files = body?["files"] as JsonObject;
            var entry = body?["entrypoint"]?.GetValue<string>() ?? files?.FirstOrDefault().Key;
            var main = entry != null ? files?[entry]?.GetValue<string>() : null;
            var jsError = main == null ? "No source file given." : CheckSource(main, solidity: false);
            return Results.Json(jsError == null
                ? new { status = 1, error_type = (int?)null, stdout = "Build successful.", stderr = "", wasm_contract = Wasm(Keep(main!)) }
                : new { status = 2, error_type = (int?)1, stdout = "", stderr = jsError, wasm_contract = (string?)null }, Json);
        });
        return app;
    }

    static IResult Print(HttpContext c, string? id, Func<JsonObject, string> printer)
    {
        // The store of the app serving the request (several servers run side by side in the tests).
        var json = id == null ? null : c.RequestServices.GetRequiredService<Welrodex.StandIn.Server.Store>().FindMetadataJson(id);
        if (json == null || JsonNode.Parse(json) is not JsonObject metadata)
            return Results.NotFound("Contract not found");
        return Results.Text(printer(metadata), "text/plain");
    }

    static string Keep(string source)
    {
        var id = Guid.NewGuid().ToString("N");
        Sources[id] = source;
        return id;
    }

    static string Wasm(string id) => Convert.ToBase64String(Encoding.UTF8.GetBytes(id));

    /// <summary>Reads the compiled id (and contract name) back from a bytecode hex or a wasm base64 string.</summary>
    internal static (string Id, string? Contract)? ReadCode(string? bytecode, string? wasm)
    {
        try
        {
            var text = bytecode != null
                ? Encoding.UTF8.GetString(Convert.FromHexString(bytecode.StartsWith("0x") ? bytecode[2..] : bytecode))
                : Encoding.UTF8.GetString(Convert.FromBase64String(wasm ?? ""));
            var parts = text.Split(':');
            return Sources.ContainsKey(parts[0]) ? (parts[0], parts.Length > 1 ? parts[1] : null) : null;
        }
        catch (FormatException) { return null; }
    }

    static string? CheckSource(string source, bool solidity)
    {
        if (string.IsNullOrWhiteSpace(source)) return "Empty source.";
        if (solidity && !Regex.IsMatch(source, @"pragma\s+solidity")) return "Expected pragma, import directive or contract/interface/library/struct/enum/constant/function definition.";
        if (solidity ? !Regex.IsMatch(source, @"\bcontract\s+\w+[^{;]*\{") : !Regex.IsMatch(source, @"\b(function|class)\s+\w+")) return "No contract found in source.";
        var code = SourceText.Code(source);
        int braces = 0, parens = 0, line = 1;
        foreach (var ch in code)
        {
            if (ch == '\n') line++;
            braces += ch == '{' ? 1 : ch == '}' ? -1 : 0;
            parens += ch == '(' ? 1 : ch == ')' ? -1 : 0;
            if (braces < 0 || parens < 0) return $"Unexpected '{ch}' at line {line}.";
        }
        return braces != 0 || parens != 0 ? "Expected '" + (braces != 0 ? "}" : ")") + "' but got end of source." : null;
    }

    /// <summary>The text inside "contract Name { … }", or null.</summary>
    internal static string? ContractBody(string source, string name)
    {
        var m = Regex.Match(source, @"\bcontract\s+" + Regex.Escape(name) + @"\b[^{]*\{");
        if (!m.Success) return null;
        var end = SourceText.MatchClose(source, m.Index + m.Length - 1);
        return end < 0 ? null : source[(m.Index + m.Length)..end];
    }

    /// <summary>ABI from the contract's function, public variable and struct declarations.</summary>
    static JsonArray Abi(string body)
    {
        var structs = Regex.Matches(body, @"struct\s+(\w+)\s*\{([^}]*)\}").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        JsonObject Param(string decl)
        {
            var words = decl.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(w => w is not ("memory" or "storage" or "calldata" or "indexed")).ToArray();
            var type = words.Length > 0 ? words[0] : "";
            var name = words.Length > 1 ? words[^1] : "";
            var baseType = type.TrimEnd('[', ']');
            var p = new JsonObject { ["name"] = name, ["type"] = type, ["internalType"] = type };
            if (structs.TryGetValue(baseType, out var fields))
            {
                p["type"] = "tuple" + type[baseType.Length..];
                p["internalType"] = "struct " + type;
                p["components"] = new JsonArray(fields.Split(';').Where(f => f.Trim().Length > 0).Select(f => (JsonNode)Param(f.Trim())).ToArray());
            }
            return p;
        }
        JsonArray Params(string list) => new(list.Split(',').Where(p => p.Trim().Length > 0).Select(p => (JsonNode)Param(p.Trim())).ToArray());

        var abi = new JsonArray();
        foreach (Match m in Regex.Matches(body, @"\bfunction\s+(\w+)\s*\(([^)]*)\)([^{;]*)"))
        {
            var tail = m.Groups[3].Value;
            if (Regex.IsMatch(tail, @"\b(private|internal)\b")) continue;
            var returns = Regex.Match(tail, @"returns\s*\(([^)]*)\)");
            abi.Add(new JsonObject
            {
                ["type"] = "function", ["name"] = m.Groups[1].Value, ["inputs"] = Params(m.Groups[2].Value),
                ["outputs"] = Params(returns.Success ? returns.Groups[1].Value : ""),
                ["stateMutability"] = Regex.Match(tail, @"\b(view|pure|payable)\b") is { Success: true } s ? s.Value : "nonpayable"
            });
        }
        foreach (Match m in Regex.Matches(body, @"^\s*(mapping\s*\((\w+)\s*=>\s*(?:mapping\s*\((\w+)\s*=>\s*)?(\w+)\)?\)|[\w\[\]]+)\s+public\s+(?:constant\s+|immutable\s+)?(\w+)", RegexOptions.Multiline))
        {
            var mapping = m.Groups[2].Success;
            var keys = mapping ? new[] { m.Groups[2].Value, m.Groups[3].Value }.Where(k => k.Length > 0).Select(k => (JsonNode)Param(k)).ToArray() : [];
            abi.Add(new JsonObject
            {
                ["type"] = "function", ["name"] = m.Groups[5].Value, ["inputs"] = new JsonArray(keys),
                ["outputs"] = new JsonArray(Param(mapping ? m.Groups[4].Value : m.Groups[1].Value)), ["stateMutability"] = "view"
            });
        }
        return abi;
    }
}

/// <summary>Small helpers over source text shared by the compiler and the chain stand-ins.</summary>
static class SourceText
{
    /// <summary>Index of the bracket closing the one at <paramref name="open"/>, or -1.</summary>
    public static int MatchClose(string s, int open)
    {
        char o = s[open], c = o == '{' ? '}' : o == '(' ? ')' : ']';
        var depth = 0;
        for (var i = open; i < s.Length; i++)
        {
            if (s[i] == '"') { i++; while (i < s.Length && s[i] != '"') i += s[i] == '\\' ? 2 : 1; continue; }
            if (s[i] == o) depth++;
            else if (s[i] == c && --depth == 0) return i;
        }
        return -1;
    }

    /// <summary>Member name as the client's ToMemberCase writes it: words joined, each capitalised; camel case unless <paramref name="firstLower"/> is false.</summary>
    public static string Member(string? name, bool firstLower = true) => Welrodex.App.Model.MemberHelper.ToMemberCase(name ?? "", firstLower);

    /// <summary>The source without comments and with empty string literals.</summary>
    public static string Code(string source) =>
        Regex.Replace(source, @"(?<!:)//[^\n]*|/\*.*?\*/|""(?:[^""\\]|\\.)*""", m => m.Value.StartsWith('"') ? "\"\"" : "", RegexOptions.Singleline);

    /// <summary>Case-insensitive member of a JSON object.</summary>
    public static JsonNode? Get(this JsonNode? node, string key) =>
        node is JsonObject o ? o.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Value : null;

    public static string? Text(this JsonNode? node, string key) => node.Get(key) is JsonValue v ? v.ToString() : null;

    public static bool Flag(this JsonNode? node, string key) => node.Get(key) is JsonValue v && v.ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
}
