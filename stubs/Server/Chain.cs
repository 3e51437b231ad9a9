// Stand-in for the blockchains the wallets reach (the EVM networks and NEAR) and for the chain API's subscription
// route. Contracts are deployed from code the compiler stand-in (Compiler.cs) kept; each deployment gets an address
// and is recorded per chain id. Calls run the contract's source: transitions load or create an item (id, status,
// owner, properties), check its state and roles and set its next state; token contracts keep balances. Every change
// is kept as history. All in memory. Also stands in for the explorers and faucets that networks.json names.
// Protocol (used by stubs/js/wallet.js), JSON with PascalCase names, errors as { Error } with status 200:
//   POST /chain/{chainId}/deploy { From, Bytecode (hex) | Wasm (base64), Address?, Name? } -> { Address, TxHash }
//   POST /chain/{chainId}/call   { From, To, Method, Args {}, Value? }                     -> { Result, TxHash? }
//   POST /chain/sign             { Account, Message }                                     -> { Signature }
//   GET  /chain/subscription?island= (and /subscription)                                  -> { island, validUntil: 0 } (never valid)
//   GET  /explorer/{island}/address|profile|tx/{id}, /faucet/{island}: plain pages of what the chain holds for an
//        address (a contract or an account) or a transaction, and of what it needs for funds (none).
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Welrodex.Model.Services;
using static Welrodex.StandIn.Server.JsonExtensions;

/// <summary>One change made on a contract: a transition on an item, a token transfer, a deployment.</summary>
public record ChainChange(string TxHash, long Block, DateTimeOffset Time, string From, string Method, string? ItemId, JsonObject? Item, string? Value);

public sealed class ChainContract
{
    public string ChainId = "", Address = "", Name = "", Owner = "";
    public DateTimeOffset Created = DateTimeOffset.UtcNow;
    public List<ChainChange> History { get; } = [];
    internal ContractCode Code = null!;
    internal List<JsonObject> Items = [];
    internal JsonObject Globals = new();
    internal readonly Dictionary<string, BigInteger> Balances = new(StringComparer.OrdinalIgnoreCase);
    internal readonly Dictionary<string, BigInteger> Allowances = new(StringComparer.OrdinalIgnoreCase);
}

public class ChainRevert(string message) : Exception(message);

/// <summary>The chain stand-in's state, readable by other stand-in routes (e.g. Token/History, Workflow/ItemHistory).</summary>
public static class ChainState
{
    internal static readonly object Lock = new();
    static readonly Dictionary<string, Dictionary<string, ChainContract>> Chains = new(StringComparer.OrdinalIgnoreCase);
    static long _block;
    public static readonly NetworkService Networks = new();

    /// <summary>The contract at an address on any chain, or null.</summary>
    public static ChainContract? Find(string? address)
    {
        lock (Lock) return address == null ? null : Chains.Values.Select(c => c.GetValueOrDefault(address)).FirstOrDefault(c => c != null);
    }

    /// <summary>Token balances of the contract at <paramref name="address"/>, in whole tokens (scaled by its decimals).</summary>
    public static IReadOnlyList<(string Address, decimal Amount)> GetBalances(string address)
    {
        lock (Lock)
        {
            var contract = Find(address);
            if (contract == null) return [];
            var decimals = int.TryParse(contract.Code.Constants.GetValueOrDefault("decimals"), out var d) ? d : 18;
            var scale = Enumerable.Repeat(10m, Math.Min(decimals, 28)).Aggregate(1m, (a, b) => a * b);
            return contract.Balances.Where(b => b.Value != 0).Select(b => (b.Key, (decimal)b.Value / scale)).ToList();
        }
    }

    /// <summary>The changes made to one item of the contract at <paramref name="address"/>, oldest first.</summary>
    public static IReadOnlyList<ChainChange> GetItemHistory(string address, string id)
    {
        lock (Lock) return Find(address)?.History.Where(h => h.ItemId == id).ToList() ?? [];
    }

    /// <summary>The explorer's page of what the chain holds for an address (a contract, else an account) or, for "tx", a transaction.</summary>
    public static string Explore(string chainId, string what, string id)
    {
        static string H(object? o) => System.Net.WebUtility.HtmlEncode(o?.ToString());
        static string Table(IEnumerable<IEnumerable<object?>> rows) => "<table border=1>" + string.Concat(rows.Select(r => "<tr><td>" + string.Join("</td><td>", r.Select(H)) + "</td></tr>")) + "</table>";
        lock (Lock)
        {
            var contracts = Chains.GetValueOrDefault(chainId)?.Values.ToList() ?? [];
            var contract = what == "tx" ? null : contracts.FirstOrDefault(c => Same(c.Address, id));
            var changes = contracts.SelectMany(c => c.History.Select(h => (c, h))).Where(x => what == "tx" ? x.h.TxHash == id
                : contract != null ? x.c == contract : Same(x.h.From, id) || Same(x.h.Item?["owner"]?.ToString(), id));
            IEnumerable<object?[]> balances = what == "tx" ? [] : contract != null ? GetBalances(contract.Address).Select(b => new object?[] { b.Address, b.Amount })
                : contracts.SelectMany(c => GetBalances(c.Address).Where(b => Same(b.Address, id)).Select(b => new object?[] { c.Address, b.Amount }));
            return $"<h1>{(what == "tx" ? "Transaction" : contract != null ? "Contract" : "Account")} {H(id)}</h1><p>Network {H(chainId)}</p>"
                + (contract == null ? "" : $"<p>Name: {H(contract.Name)}, owner: {H(contract.Owner)}, created: {contract.Created:u}, items: {contract.Items.Count}</p>")
                + "<h2>Balances</h2>" + Table(balances.Prepend(["Address", "Amount"]))
                + "<h2>Transactions</h2>" + Table(changes.Select(x => new object?[] { x.h.TxHash, x.h.Block, x.h.Time.ToString("u"), x.c.Address, x.h.From, x.h.Method, x.h.Item?.ToJsonString(), x.h.Value })
                    .Prepend(["Transaction", "Block", "Time", "Contract", "From", "Method", "Item", "Value"]));
        }
    }

    /// <summary>A deterministic stand-in signature of a message by an account.</summary>
    public static string Sign(string account, string message)
    {
        string Hash(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
        // A wallet's real signature is a secp256k1 ECDSA signature that recovers to the signer's
        // key. Here it is two SHA-256 hex digests of the lower-cased account and the message,
        // joined in both orders, plus a fixed trailing byte. So the same account and message
        // always give the same text, and no key can be recovered from it.
        return "0x" + Hash(account.ToLowerInvariant() + "\n" + message) + Hash(message + "\n" + account.ToLowerInvariant()) + "1b";
    }

    /// <summary>
    /// On a chain a transaction hash is the Keccak-256 hash of the signed transaction. Here it is
    /// 32 random bytes, so it cannot be recomputed from the call.
    /// </summary>
    internal static string NewTx() => "0x" + Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    internal static ChainContract Deploy(string chainId, string from, string? bytecode, string? wasm, string? address, string? name)
    {
        var code = CompilerStandIn.ReadCode(bytecode, wasm) ?? throw new ChainRevert("Invalid contract code: it was not produced by the compiler.");
        var source = CompilerStandIn.GetSource(code.Id)!;
        lock (Lock)
        {
            var chain = Chains.TryGetValue(chainId, out var cs) ? cs : Chains[chainId] = new(StringComparer.OrdinalIgnoreCase);
            // An EVM contract address comes from the deployer and its nonce, or from a salt. It is
            // not drawn at random as here, and it cannot be named outright as Address allows. When
            // a given Address already holds a contract on the chain, that contract gets the new
            // code and keeps its items, globals and balances. This happens on every chain, whereas
            // the EVM refuses to deploy over existing code.
            address = string.IsNullOrWhiteSpace(address)
                ? wasm != null ? $"c{Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant()}.{from}" : "0x" + Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant()
                : address;
            // A NEAR account can be redeployed: new code, same state.
            var contract = chain.TryGetValue(address, out var existing) ? existing : chain[address] = new ChainContract { ChainId = chainId, Address = address, Owner = from };
            contract.Name = name ?? contract.Name;
            contract.Code = ContractCode.Parse(source, code.Contract);
            var run = new ContractRun(contract, from, new JsonObject(), null);
            run.Execute(contract.Code.Functions.GetValueOrDefault("constructor")?.Statements ?? []);
            Record(contract, from, "deploy", null, null, null);
            return contract;
        }
    }

    internal static (JsonNode? Result, string? TxHash) Call(string chainId, string from, string to, string method, JsonObject args, string? value)
    {
        lock (Lock)
        {
            // As on a chain, a call to an address without a contract (e.g. where the workflow is not deployed) runs nothing and answers nothing.
            if (Chains.GetValueOrDefault(chainId)?.GetValueOrDefault(to) is not { } contract) return (null, null);
            // A real chain still mines a reverted transaction, gives it a hash and charges its
            // gas. Here these copies taken before the run are put back, and the caller gets only
            // the error.
            var items = contract.Items.Select(i => i.DeepClone().AsObject()).ToList();
            var (globals, balances, allowances) = (contract.Globals.DeepClone().AsObject(), contract.Balances.ToList(), contract.Allowances.ToList());
            var run = new ContractRun(contract, from, args, value);
            try
            {
                var result = run.Invoke(method);
                return (result, run.Changed ? Record(contract, from, method, run.Item, value, run.Item?["id"]?.ToString()) : null);
            }
            catch (ChainRevert)
            {
                // A reverted call leaves no trace.
                (contract.Items, contract.Globals) = (items, globals);
                contract.Balances.Clear();
                contract.Allowances.Clear();
                foreach (var b in balances) contract.Balances[b.Key] = b.Value;
                foreach (var a in allowances) contract.Allowances[a.Key] = a.Value;
                throw;
            }
        }
    }

    static string Record(ChainContract contract, string from, string method, JsonObject? item, string? value, string? itemId)
    {
        var tx = NewTx();
        contract.History.Add(new ChainChange(tx, ++_block, DateTimeOffset.UtcNow, from, method, itemId, item?.DeepClone().AsObject(), value));
        return tx;
    }
}

/// <summary>A contract's source read into what the chain runs: functions (parameters, statements), constants, item fields.</summary>
sealed class ContractCode
{
    public record Function(string Name, List<string> Params, List<string> Statements, bool Callable);
    public Dictionary<string, Function> Functions = [];
    public Dictionary<string, string> Constants = [];
    public List<(string Name, string Type, string? Initial)> ItemFields = [];

    public static ContractCode Parse(string source, string? contractName)
    {
        var text = Regex.Replace(contractName != null ? CompilerStandIn.ContractBody(source, contractName) ?? source : source, @"(?<!:)//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
        var code = new ContractCode();
        var assemblyScript = source.Contains("near-sdk-as");
        foreach (Match m in Regex.Matches(text, @"\bconst(?:ant)?\s+(\w+)\s*(?::\s*\w+)?\s*=\s*([^;\n]+);"))
            code.Constants[m.Groups[1].Value] = m.Groups[2].Value.Trim().Trim('"');
        foreach (Match m in Regex.Matches(text, @"\b(?:struct|class)\s+\w+\s*\{([^{}]*)\}"))
        {
            var fields = m.Groups[1].Value.Split([';', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(f =>
            {
                var decl = f.Split('=', 2)[0].Trim();
                var initial = f.Contains('=') ? f.Split('=', 2)[1].Trim() : null;
                return decl.Contains(':') ? (decl.Split(':')[0].Trim(), decl.Split(':')[1].Trim(), initial) : (decl.Split(' ')[^1], decl.Split(' ')[0], initial);
            }).Where(f => f.Item1.Length > 0).ToList();
            if (fields.Any(f => f.Item1 == "status")) code.ItemFields = fields;
        }
        foreach (Match m in Regex.Matches(text, @"(?:(export\s+)?\bfunction\s+(\w+)|@(?:call|view)\s*\(\s*\{[^}]*\}\s*\)\s*(\w+)|\b(constructor))\s*\("))
        {
            var name = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : "constructor";
            var close = SourceText.MatchClose(text, m.Index + m.Length - 1);
            var open = close < 0 ? -1 : text.IndexOf('{', close);
            var end = open < 0 ? -1 : SourceText.MatchClose(text, open);
            if (end < 0) continue;
            var paramText = text[(m.Index + m.Length)..close].Trim();
            var pieces = paramText.StartsWith('{') ? paramText[1..SourceText.MatchClose(paramText, 0)].Split(',') : paramText.Split(',');
            var parameters = pieces.Select(p => p.Trim()).Where(p => p.Length > 0).Select(p => p.Contains(':') ? p.Split(':')[0].Trim() : p.Split(' ')[^1]).ToList();
            var tail = text[close..open];
            var callable = !name.StartsWith('_') && name != "constructor" && !Regex.IsMatch(tail, @"\b(private|internal)\b") && (!assemblyScript || m.Groups[1].Success);
            var statements = text[(open + 1)..end].Split(';').Select(s => Regex.Replace(s.Trim(), @"\s+", " ")).Where(s => s.Length > 0).ToList();
            code.Functions[name] = new Function(name, parameters, statements, callable);
        }
        return code;
    }
}

/// <summary>One call on a contract: runs builtin reads or the function's statements.</summary>
sealed class ContractRun(ChainContract contract, string from, JsonObject args, string? value)
{
    const string ZeroAddress = "0x0000000000000000000000000000000000000000";
    public JsonObject? Item;
    public bool Changed;
    ContractCode.Function? _function;
    JsonNode? _result;

    public JsonNode? Invoke(string method)
    {
        var items = contract.Items;
        switch (method)
        {
            case "count": return items.Count.ToString();
            case "getItem": return Load(Arg("id")).DeepClone();
            case "getLatest":
                return new JsonArray(items.AsEnumerable().Reverse().Take(Int(Arg("howMany") ?? Arg("count"), 16)).Select(i => i.DeepClone()).ToArray());
            case "getPage":
                var onlyMine = Arg("onlyMine")?.ToString() is "true" or "True";
                var account = Arg("account")?.ToString() ?? from;
                return new JsonArray(items.Skip(Math.Max(0, Int(Arg("cursor"), 1) - 1))
                    .Where(i => !onlyMine || string.Equals(i["owner"]?.ToString(), account, StringComparison.OrdinalIgnoreCase))
                    .Take(Int(Arg("howMany"), 50)).Select(i => i.DeepClone()).ToArray());
            case "balanceOf": return contract.Balances.GetValueOrDefault(Str(Arg("account") ?? Arg("owner") ?? args.FirstOrDefault().Value) ?? "").ToString();
            case "allowance": return contract.Allowances.GetValueOrDefault(Str(Arg("owner")) + "|" + Str(Arg("spender"))).ToString();
            case "totalSupply": return contract.Balances.Values.Aggregate(BigInteger.Zero, (a, b) => a + b).ToString();
            case "owner" when !contract.Code.Functions.ContainsKey("owner"): return contract.Globals["owner"]?.DeepClone() ?? contract.Owner;
        }
        if (contract.Code.Functions.TryGetValue(method, out var f))
        {
            if (!f.Callable) throw new ChainRevert($"Method {method} is not callable.");
            _function = f;
            Execute(f.Statements);
            return _result?.DeepClone();
        }
        // Constants and stored globals are also answered by their name, or by get followed by the
        // name, whatever their visibility. On an EVM chain, only public state variables and
        // constants get such getters.
        if (contract.Code.Constants.TryGetValue(method, out var constant)) return constant;
        if ((Global(method) ?? (method.StartsWith("get") ? Global(method[3..]) : null)) is { } g) return g.DeepClone();
        throw new ChainRevert($"Method {method} not found on contract {contract.Address}.");
    }

    public void Execute(IEnumerable<string> statements)
    {
        foreach (var s in statements)
        {
            if (_result != null) return;
            Statement(s);
        }
    }

    void Statement(string s)
    {
        Match m;
        if ((m = Regex.Match(s, @"^(?:require|assert)\s*\((.+),\s*""([^""]*)""\s*\)$")).Success)
        {
            if (!Condition(m.Groups[1].Value)) throw new ChainRevert("execution reverted: " + m.Groups[2].Value);
        }
        else if (Regex.IsMatch(s, @"^if\s*\(") && SourceText.MatchClose(s, s.IndexOf('(')) is var close and > 0)
        {
            if (Condition(s[(s.IndexOf('(') + 1)..close])) Statement(s[(close + 1)..].Trim());
        }
        else if (Regex.IsMatch(s, @"\bitem\s*=\s*(?:this\.)?_newItem\(\)$"))
        {
            Item = new JsonObject { ["id"] = contract.Items.Count + 1, ["status"] = 0, ["owner"] = from };
            foreach (var (name, type, initial) in contract.Code.ItemFields.Where(f => Item[f.Name] == null))
                Item[name] = initial is "true" or "false" || initial == null && type.Contains("bool") ? JsonValue.Create(initial == "true")
                    : JsonValue.Create(initial?.Replace("u128.Zero", "0").Trim('"') ?? (type.Contains("address") ? ZeroAddress : Regex.IsMatch(type, @"^u?int|^u\d") ? "0" : ""));
            contract.Items.Add(Item);
            Changed = true;
        }
        else if ((m = Regex.Match(s, @"\bitem\s*=\s*(?:this\.)?_item\((\w+)\)$")).Success) Item = Load(Eval(m.Groups[1].Value));
        else if ((m = Regex.Match(s, @"^item\.(\w+)\s*=\s*(.+)$")).Success && Item != null)
        {
            var key = Item.FirstOrDefault(p => string.Equals(p.Key, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).Key ?? m.Groups[1].Value;
            Item[key] = Eval(m.Groups[2].Value);
            Changed = true;
        }
        else if ((m = Regex.Match(s, @"^(?:this\.)?(\w+)\.push\((.+)\)$")).Success)
        {
            if (contract.Globals[m.Groups[1].Value] is not JsonArray list) contract.Globals[m.Groups[1].Value] = list = [];
            list.Add(Eval(m.Groups[2].Value));
            Changed = true;
        }
        else if ((m = Regex.Match(s, @"^(?:this\.)?_(mint|transfer|approve)\((.+)\)$")).Success) Token(m.Groups[1].Value, m.Groups[2].Value.Split(',').Select(a => Str(Eval(a)) ?? "").ToArray());
        else if ((m = Regex.Match(s, @"^return\s+(.+)$")).Success) _result = Eval(m.Groups[1].Value) ?? "";
        else if ((m = Regex.Match(s, @"^(?:storage\.set(?:<\w+>)?\(""(\w+)"",\s*(.+)\)|(?:this\.)?(\w+)\s*=\s*(.+))$")).Success)
        {
            contract.Globals[m.Groups[1].Success ? m.Groups[1].Value : m.Groups[3].Value] = Eval(m.Groups[1].Success ? m.Groups[2].Value : m.Groups[4].Value);
            Changed = true;
        }
    }

    void Token(string op, string[] operands)
    {
        // OpenZeppelin's ERC-20, whose revert message this copies, also refuses the zero address
        // and emits Transfer and Approval events. Neither happens here.
        var amount = operands.Length > 0 && BigInteger.TryParse(operands[^1], out var v) ? v : throw new ChainRevert("execution reverted: invalid amount");
        var balances = contract.Balances;
        switch (op)
        {
            case "mint": balances[operands[0]] = balances.GetValueOrDefault(operands[0]) + amount; break;
            case "approve": contract.Allowances[operands[0] + "|" + operands[1]] = amount; break;
            case "transfer":
                if (amount < 0 || balances.GetValueOrDefault(operands[0]) < amount) throw new ChainRevert("execution reverted: ERC20: transfer amount exceeds balance");
                balances[operands[0]] -= amount;
                balances[operands[1]] = balances.GetValueOrDefault(operands[1]) + amount;
                break;
        }
        Changed = true;
    }

    JsonObject Load(JsonNode? id) =>
        contract.Items.FirstOrDefault(i => i["id"]?.ToString() == Str(id)) ?? throw new ChainRevert("execution reverted: Cannot find item with given id");

    static JsonNode Number(string text) => long.TryParse(text, out var n) ? n : text;

    static int Int(JsonNode? n, int fallback) => int.TryParse(Str(n), out var i) ? i : fallback;

    static string? Str(JsonNode? n) => n is JsonValue v ? v.ToString() : n?.ToJsonString();

    JsonNode? Global(string name) => contract.Globals.Get(name);

    /// <summary>The argument passed for a parameter (matched without case, a trailing '_' dropped; a lone argument fits a lone parameter).</summary>
    JsonNode? Arg(string name)
    {
        var key = name.TrimEnd('_');
        var found = args.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
        if (found.Key == null && _function?.Params.Count == 1 && args.Count == 1) found = args.First();
        return found.Value is JsonValue v && v.ToString().StartsWith("bignumber_") ? v.ToString()["bignumber_".Length..] : found.Value?.DeepClone();
    }

    JsonNode? Eval(string expr)
    {
        expr = Regex.Replace(expr.Trim(), @"^this\.", "");
        Match m;
        // block.timestamp here is the clock at each evaluation, so two reads in one call can
        // differ by a second. On a chain it stays fixed for the whole block.
        return expr switch
        {
            "msg.sender" or "context.sender" or "context.predecessor" or "near.predecessorAccountId()" => from,
            "block.timestamp" or "context.blockTimestamp" or "near.blockTimestamp()" => DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            "msg.value" or "context.attachedDeposit" or "near.attachedDeposit()" => value ?? "0",
            "address(0)" => ZeroAddress,
            "true" or "false" => expr == "true",
            "item" => Item?.DeepClone(),
            _ when (m = Regex.Match(expr, @"^""(.*)""$")).Success => m.Groups[1].Value,
            _ when Regex.IsMatch(expr, @"^-?\d+$") => Number(expr),
            _ when (m = Regex.Match(expr, @"^(\w+) \* 10 \*\* (\w+)$")).Success => (BigInteger.Parse(Str(Eval(m.Groups[1].Value)) ?? "0") * BigInteger.Pow(10, Int(Eval(m.Groups[2].Value), 0))).ToString(),
            _ when (m = Regex.Match(expr, @"^item\.(\w+)$")).Success => Item.Get(m.Groups[1].Value)?.DeepClone(),
            _ when (m = Regex.Match(expr, @"^storage\.get\w*(?:<\w+>)?\(""(\w+)""")).Success => Global(m.Groups[1].Value)?.DeepClone(),
            _ when _function?.Params.Contains(expr) == true => Arg(expr),
            _ when contract.Code.Constants.TryGetValue(expr, out var c) => Number(c),
            _ when Global(expr) is { } g => g.DeepClone(),
            "owner" => contract.Owner,
            _ => null
        };
    }

    /// <summary>Conditions of the printed forms: clauses "a == b" / "a != b" joined by || and &&; other clauses hold.</summary>
    bool Condition(string condition) =>
        condition.Split("||").Any(any => any.Split("&&").All(clause =>
        {
            var m = Regex.Match(clause.Trim(), @"^(.+?)\s*(==|!=|>=|<=|>|<)\s*(.+)$");
            if (!m.Success) return true;
            string a = Str(Eval(m.Groups[1].Value)) ?? "", b = Str(Eval(m.Groups[3].Value)) ?? "";
            if (a == ZeroAddress) a = "";
            if (b == ZeroAddress) b = "";
            var cmp = BigInteger.TryParse(a, out var x) && BigInteger.TryParse(b, out var y) ? x.CompareTo(y) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            return m.Groups[2].Value switch { "==" => cmp == 0, "!=" => cmp != 0, ">=" => cmp >= 0, "<=" => cmp <= 0, ">" => cmp > 0, _ => cmp < 0 };
        }));
}

public static class ChainStandIn
{
    public static WebApplication MapChainStandIn(this WebApplication app)
    {
        var chain = app.MapGroup("/chain");
        chain.MapPost("/{chainId}/deploy", (string chainId, JsonObject body) => Answer(() =>
        {
            var contract = ChainState.Deploy(chainId, body.Text("From") ?? "", body.Text("Bytecode"), body.Text("Wasm"), body.Text("Address"), body.Text("Name"));
            return new JsonObject { ["Address"] = contract.Address, ["TxHash"] = contract.History[^1].TxHash };
        }));
        chain.MapPost("/{chainId}/call", (string chainId, JsonObject body) => Answer(() =>
        {
            var (result, tx) = ChainState.Call(chainId, body.Text("From") ?? "", body.Text("To") ?? "", body.Text("Method") ?? "", body.Get("Args") as JsonObject ?? new JsonObject(), body.Text("Value"));
            return new JsonObject { ["Result"] = result, ["TxHash"] = tx };
        }));
        chain.MapPost("/sign", (JsonObject body) => Results.Json(new { Signature = ChainState.Sign(body.Text("Account") ?? "", body.Text("Message") ?? "") }, CompilerStandIn.Json));
        // The chain API's subscription check: never valid. Served under /chain and at the root, where the client's
        // ChainServiceEndpoint may point.
        foreach (var route in new[] { "/chain/subscription", "/subscription" })
            app.MapGet(route, (string? island) => Results.Json(new { island, validUntil = 0L }, CompilerStandIn.Json));
        // The explorer and faucet pages of networks.json (BlockExplorerUrls, ProfileUrl, Faucet).
        app.MapGet("/explorer/{island}/{what}/{id}", (string island, string what, string id) =>
            Results.Content(ChainState.Explore(ChainState.Networks.GetNetwork(island)?.Details?.ChainId ?? island, what, id), "text/html"));
        app.MapGet("/faucet/{island}", (string island) => Results.Content($"<h1>Faucet of {System.Net.WebUtility.HtmlEncode(island)}</h1><p>The chain stand-in "
            + "keeps no coin balances and charges no gas: every account deploys and sends transactions without funds, so there is nothing to top up.</p>", "text/html"));
        return app;
    }

    static IResult Answer(Func<JsonObject> action)
    {
        try { return Results.Json(action(), CompilerStandIn.Json); }
        catch (ChainRevert e) { return Results.Json(new { Error = e.Message }, CompilerStandIn.Json); }
    }
}
