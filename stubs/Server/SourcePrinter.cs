// Stand-in for the product API's contract code generator (behind Compile/*/Print, see Compiler.cs): prints plain
// Solidity, NEAR JS-SDK or AssemblyScript source from a WorkflowMetadata (its Spec: states, transitions,
// properties) or a TokenMetadata. The transition bodies use a few fixed statement forms (load or create the item,
// require/assert on its state and roles, assign parameters, set the next state) that the chain stand-in runs.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

static class SourcePrinter
{
    record Prop(string Name, string Member, string Kind, bool Global, bool Transient, bool Restricted);
    record State(int Id, string Name, string Const);
    record Transition(string Name, string Member, State? From, State? To, State? Fallback, string? Condition,
        List<Prop> Params, string Access, List<string> Roles, bool Payable, List<string> Notes);

    // PropertyType order, used when a property carries only its numeric Type.
    static readonly string[] PropertyTypes = ["Text", "Integer", "Decimal", "DateTime", "Enum", "Date", "Money", "Address", "Boolean", "Blob", "Image", "File", "ForeignKey", "HtmlText", "UnlimitedText"];

    class Model
    {
        public string Title = "", Contract = "", Object = "", Symbol = "";
        public int Decimals = 18;
        public string Supply = "0";
        public bool IsToken, Erc20;
        public List<State> States = [];
        public List<Prop> Props = [];
        public List<Transition> Transitions = [];
        public IEnumerable<Prop> Fields => Props.Where(p => !p.Global && !p.Transient && !p.Restricted && p.Member is not ("id" or "status" or "owner"));
        public IEnumerable<Prop> Globals => Props.Where(p => p.Global && !p.Restricted);
        /// <summary>The item's properties with a getter get{Name}(id), as the dapp composer offers them.</summary>
        public IEnumerable<Prop> ItemProps => Props.Where(p => !p.Global && !p.Transient && !p.Restricted);
        public IEnumerable<Prop> Lists => Props.Where(p => p.Restricted);
    }

    static Model Read(JsonObject meta)
    {
        var m = new Model { Object = meta.Text("Object") ?? meta.Text("Project") ?? "Item" };
        m.Contract = SourceText.Member(m.Object, false) + "Workflow";
        m.Symbol = meta.Text("Symbol") ?? "";
        var spec = meta.Text("Spec");
        if (spec == null)
        {
            m.IsToken = m.Erc20 = true;
            m.Title = $"Token {m.Object} ({m.Symbol})";
            m.Decimals = int.TryParse(meta.Text("Decimals"), out var d) ? d : 18;
            var supply = meta.Text("InitialMint") ?? meta.Text("InitialSupply") ?? "0";
            m.Supply = System.Numerics.BigInteger.TryParse(supply, out var s) ? (s * System.Numerics.BigInteger.Pow(10, m.Decimals)).ToString() : "0";
            return m;
        }
        m.Title = $"Workflow {meta.Text("Project") ?? m.Object}";
        var wf = SpecJson(spec) ?? new JsonObject();
        var ids = new Dictionary<string, JsonNode>();
        void Index(JsonNode? n)
        {
            if (n is JsonObject o) { if (o.Text("$id") is { } id) ids[id] = o; foreach (var p in o) Index(p.Value); }
            else if (n is JsonArray a) foreach (var x in a) Index(x);
        }
        Index(wf);
        JsonNode? Ref(JsonNode? n) => n.Text("$ref") is { } r && ids.TryGetValue(r, out var t) ? t : n;
        IEnumerable<JsonNode> List(JsonNode? n, string key) => (Ref(n).Get(key) is JsonObject o && o.Get("$values") is JsonArray v ? v : Ref(n).Get(key) as JsonArray ?? [])
            .Select(Ref).OfType<JsonNode>();

        if (List(wf, "Interfaces").Any(i => i.ToString() == "ERC404")) m.Erc20 = true;
        var names = new HashSet<string>();
        foreach (var s in List(wf, "States"))
        {
            var name = s.Text("Name") ?? "";
            var constName = "STATE_" + Regex.Replace(Regex.Replace(SourceText.Member(name, false), "(?<=[a-z0-9])([A-Z])", "_$1"), "^_", "").ToUpperInvariant();
            if (!names.Add(constName)) constName += "_" + s.Text("Id");
            m.States.Add(new State(int.TryParse(s.Text("Id"), out var id) ? id : m.States.Count, name, constName));
        }
        Prop ToProp(JsonNode p)
        {
            var t = p.Text("$type") ?? p.Text("Type") ?? "";
            t = Regex.Replace(t, @"\b\d+\b", x => int.Parse(x.Value) < PropertyTypes.Length ? PropertyTypes[int.Parse(x.Value)] : "").ToLowerInvariant();
            var kind = t.Contains("address") ? "address" : t.Contains("bool") ? "bool"
                : Regex.IsMatch(t, @"\bint|enum|foreign|timestamp|datetime|money|decimal|float|numeric|number") ? "uint" : "string";
            var name = p.Text("Name") ?? "";
            return new Prop(name, SourceText.Member(name), kind, p.Flag("IsGlobal"), p.Flag("Transient"), t.Contains("restricted"));
        }
        m.Props = List(wf, "Properties").Select(ToProp).Where(p => p.Member.Length > 0).ToList();
        State? FindState(JsonNode? n) => Ref(n) is { } s ? m.States.FirstOrDefault(x => x.Id.ToString() == s.Text("Id") && x.Name == (s.Text("Name") ?? x.Name)) ?? m.States.FirstOrDefault(x => x.Name == s.Text("Name")) : null;
        foreach (var t in List(wf, "Transitions"))
        {
            var to = Ref(t.Get("ToState"));
            var conditional = to.Get("TrueState") != null;
            var access = Ref(t.Get("AccessRight"));
            var accessType = (access.Text("$type") ?? "").ToLowerInvariant();
            var roles = (accessType.Contains("multiple") ? List(access, "Addresses") : accessType.Contains("restricted") && Ref(access.Get("Address")) is { } r ? [r] : [])
                .Select(x => SourceText.Member(x.Text("Name"))).Where(x => x.Length > 0).ToList();
            var notes = List(t, "Validations").Select(v => "validation: " + v.Text("Condition"))
                .Concat(List(t, "Calculations").Select(c => $"calculation: {Ref(c.Get("Property")).Text("Name")} = {c.Text("Condition")}"))
                .Concat(List(t, "Payment").Select(p => $"payment: {Ref(p.Get("ValueProperty")).Text("Name")} to {Ref(p.Get("AddressProperty")).Text("Name")}")).ToList();
            var name = t.Text("Name") ?? "";
            m.Transitions.Add(new Transition(name, SourceText.Member(name), FindState(t.Get("FromState")),
                FindState(conditional ? to.Get("TrueState") : to), conditional ? FindState(to.Get("FalseState")) : null, conditional ? to.Text("Condition") : null,
                List(t, "Properties").Select(ToProp).Where(p => p.Member.Length > 0).ToList(),
                accessType.Contains("owner") ? "owner" : accessType.Contains("internal") ? "internal" : roles.Count > 0 ? "role" : "open", roles, List(t, "Payment").Any(), notes));
        }
        return m;
    }

    /// <summary>The workflow of a Spec: the Spec itself when it is JSON, else what the model's WorkflowSerializer reads from it, as JSON.</summary>
    static JsonNode? SpecJson(string spec)
    {
        try { return JsonNode.Parse(spec); }
        catch (JsonException) { }
        var workflow = new Welrodex.App.Model.WorkflowSerializer().Deserialize(spec, null);
        return JsonSerializer.SerializeToNode(workflow, new JsonSerializerOptions { ReferenceHandler = ReferenceHandler.IgnoreCycles });
    }

    /// <summary>Dialect of the printed statements: Solidity, AssemblyScript or the NEAR JS SDK.</summary>
    record Dialect(string Require, string Sender, string Zero, string Load, string New, string Save, string This)
    {
        public static readonly Dialect Sol = new("require", "msg.sender", "address(0)", "Item storage item = _item(id);", "Item storage item = _newItem();", "", "");
        public static readonly Dialect As = new("assert", "context.sender", "\"\"", "const item = _item(id);", "const item = _newItem();", "_save(item);", "");
        public static readonly Dialect Js = new("assert", "near.predecessorAccountId()", "\"\"", "const item = this._item(id);", "const item = this._newItem();", "this._save(item);", "this.");
    }

    static IEnumerable<string> Body(Model m, Transition t, Dialect d)
    {
        foreach (var note in t.Notes) yield return "// " + note;
        yield return t.From == null ? d.New : d.Load;
        var fields = m.Fields.Select(f => f.Member).ToHashSet();
        if (t.From != null) yield return $"{d.Require}(item.status == {t.From.Const}, \"Invalid state for {t.Name}\");";
        if (t.Access == "owner") yield return $"{d.Require}(item.owner == {d.Sender}, \"Only the owner can {t.Name}\");";
        if (t.Access == "role")
        {
            foreach (var r in t.Roles.Where(fields.Contains)) yield return $"if (item.{r} == {d.Zero}) item.{r} = {d.Sender};";
            yield return $"{d.Require}({string.Join(" || ", t.Roles.Select(r => (fields.Contains(r) ? "item." : d.This) + r + " == " + d.Sender))}, \"Not allowed to {t.Name}\");";
        }
        foreach (var p in t.Params)
        {
            if (fields.Contains(p.Member)) yield return $"item.{p.Member} = {p.Member};";
            else if (m.Globals.Any(g => g.Member == p.Member)) yield return d == Dialect.As ? $"storage.set(\"{p.Member}\", {p.Member}_);" : $"{d.This}{p.Member} = {p.Member}_;";
        }
        if (t.To != null)
            yield return $"item.status = {t.To.Const};" + (t.Fallback != null ? $" // if ({t.Condition}), otherwise {t.Fallback.Const}" : "");
        if (d.Save.Length > 0) yield return d.Save;
        yield return "return item;";
    }

    static string ParamName(Model m, Prop p) => m.Globals.Any(g => g.Member == p.Member) ? p.Member + "_" : p.Member;

    /// <summary>What an audit of a workflow is priced on: the lines of its Solidity source, its payments and its custom operations (validations and calculations).</summary>
    public static (int Lines, int Payments, int CustomOperations) AuditCounts(JsonObject meta)
    {
        var m = Read(meta);
        var notes = m.Transitions.SelectMany(t => t.Notes).ToList();
        return (Solidity(m).Split('\n').Length, notes.Count(n => n.StartsWith("payment:")), notes.Count(n => !n.StartsWith("payment:")));
    }

    public static string Solidity(JsonObject meta) => Solidity(Read(meta));

    static string Solidity(Model m)
    {
        var sol = new Dictionary<string, string> { ["uint"] = "uint256", ["string"] = "string", ["bool"] = "bool", ["address"] = "address" };
        string Arg(Prop p) => sol[p.Kind] + (p.Kind == "string" ? " memory " : " ") + ParamName(m, p);
        var sb = new StringBuilder($"// SPDX-License-Identifier: MIT\n// {m.Title}\npragma solidity ^0.8.20;\n\ncontract {m.Contract} {{\n");
        if (!m.IsToken)
        {
            foreach (var s in m.States) sb.Append($"    uint256 public constant {s.Const} = {s.Id}; // {s.Name}\n");
            sb.Append("\n    struct Item {\n        uint256 id;\n        uint256 status;\n        address owner;\n");
            foreach (var f in m.Fields) sb.Append($"        {sol[f.Kind]} {f.Member};\n");
            sb.Append("    }\n\n    uint256 public count;\n    mapping(uint256 => Item) private items;\n");
            foreach (var g in m.Globals) sb.Append($"    {sol[g.Kind]} public {g.Member};\n");
            foreach (var l in m.Lists) sb.Append($"    address[] public {l.Member}List;\n");
        }
        sb.Append("    address public owner;\n");
        if (m.Erc20)
            sb.Append($"    string public constant name = \"{m.Object}\";\n    string public constant symbol = \"{m.Symbol}\";\n    uint8 public constant decimals = {m.Decimals};\n" +
                      $"    uint256 public constant INITIAL_SUPPLY = {m.Supply};\n    uint256 public totalSupply;\n" +
                      "    mapping(address => uint256) public balanceOf;\n    mapping(address => mapping(address => uint256)) public allowance;\n");
        sb.Append("\n    constructor() {\n        owner = msg.sender;\n" + (m.Erc20 && m.Supply != "0" ? "        _mint(msg.sender, INITIAL_SUPPLY);\n" : "") + "    }\n");
        foreach (var t in m.Transitions)
        {
            var args = (t.From != null ? new[] { "uint256 id" } : []).Concat(t.Params.Select(Arg));
            sb.Append($"\n    function {t.Member}({string.Join(", ", args)}) {(t.Access == "internal" ? "internal" : "public")}{(t.Payable ? " payable" : "")} returns (Item memory) {{\n");
            foreach (var line in Body(m, t, Dialect.Sol)) sb.Append("        " + line + "\n");
            sb.Append("    }\n");
        }
        foreach (var g in m.Globals)
            sb.Append($"\n    function get{SourceText.Member(g.Name, false)}() public view returns ({sol[g.Kind]}{(g.Kind == "string" ? " memory" : "")}) {{\n        return {g.Member};\n    }}\n");
        foreach (var p in m.ItemProps)
            sb.Append($"\n    function get{SourceText.Member(p.Name, false)}(uint256 id) public view returns ({sol[p.Kind]}{(p.Kind == "string" ? " memory" : "")}) {{\n        Item storage item = _item(id);\n        return item.{p.Member};\n    }}\n");
        foreach (var l in m.Lists)
            sb.Append($"\n    function add{SourceText.Member(l.Name, false)}(address {l.Member}) public {{\n        require(msg.sender == owner, \"Only the contract owner\");\n        {l.Member}List.push({l.Member});\n    }}\n");
        if (!m.IsToken)
            sb.Append("""

                    function getItem(uint256 id) public view returns (Item memory) {
                        return _item(id);
                    }

                    function getLatest(uint256 howMany) public view returns (Item[] memory result) {
                        uint256 n = howMany < count ? howMany : count;
                        result = new Item[](n);
                        for (uint256 i = 0; i < n; i++) result[i] = items[count - i];
                    }

                    function getPage(uint256 cursor, uint256 howMany, bool onlyMine) public view returns (Item[] memory result) {
                        result = new Item[](howMany);
                        uint256 found = 0;
                        for (uint256 id = cursor; id <= count && found < howMany; id++)
                            if (!onlyMine || items[id].owner == msg.sender) result[found++] = items[id];
                        assembly { mstore(result, found) }
                    }

                    function _newItem() private returns (Item storage item) {
                        count++;
                        item = items[count];
                        item.id = count;
                        item.owner = msg.sender;
                    }

                    function _item(uint256 id) private view returns (Item storage item) {
                        item = items[id];
                        require(item.id != 0, "Cannot find item with given id");
                    }

                """);
        // A workflow's ERC404 mint takes whole tokens (the right pane sends them unscaled); a token's takes its smallest units.
        if (m.Erc20)
            sb.Append($$"""

                    function transfer(address to, uint256 value) public returns (bool) {
                        _transfer(msg.sender, to, value);
                        return true;
                    }

                    function approve(address spender, uint256 value) public returns (bool) {
                        _approve(msg.sender, spender, value);
                        return true;
                    }

                    function mintERC20(uint256 newSupply) public returns (bool) {
                        require(msg.sender == owner, "Only the contract owner can mint");
                        _mint(msg.sender, newSupply{{(m.IsToken ? "" : " * 10 ** decimals")}});
                        return true;
                    }

                    function _transfer(address from, address to, uint256 value) private {
                        require(balanceOf[from] >= value, "ERC20: transfer amount exceeds balance");
                        balanceOf[from] -= value;
                        balanceOf[to] += value;
                    }

                    function _approve(address holder, address spender, uint256 value) private {
                        allowance[holder][spender] = value;
                    }

                    function _mint(address to, uint256 value) private {
                        totalSupply += value;
                        balanceOf[to] += value;
                    }

                """);
        return sb.Append("}\n").ToString();
    }

    public static string Near(JsonObject meta, bool js)
    {
        var m = Read(meta);
        var d = js ? Dialect.Js : Dialect.As;
        var type = new Dictionary<string, string> { ["uint"] = js ? "string" : "u128", ["string"] = "string", ["bool"] = js ? "boolean" : "bool", ["address"] = "string" };
        string Default(Prop p) => p.Kind == "bool" ? "false" : p.Kind == "uint" ? (js ? "\"0\"" : "u128.Zero") : "\"\"";
        var sb = new StringBuilder($"// {m.Title}\n" + (js
            ? "import { NearBindgen, near, call, view, LookupMap, assert } from \"near-sdk-js\";\n\n"
            : "import { context, storage, PersistentMap, PersistentVector, u128 } from \"near-sdk-as\";\n\n"));
        foreach (var s in m.States) sb.Append(js ? $"const {s.Const} = {s.Id}; // {s.Name}\n" : $"const {s.Const}: u32 = {s.Id}; // {s.Name}\n");
        sb.Append(js ? "\nclass Item {\n  id = 0;\n  status = 0;\n  owner = \"\";\n" : "\n@nearBindgen\nexport class Item {\n  id: u64 = 0;\n  status: u32 = 0;\n  owner: string = \"\";\n");
        foreach (var f in m.Fields) sb.Append($"  {f.Member}: {type[f.Kind]} = {Default(f)};\n");
        sb.Append("}\n\n");
        var indent = js ? "    " : "  ";
        if (js)
        {
            sb.Append($"@NearBindgen({{}})\nexport class {m.Contract} {{\n  items = new LookupMap<Item>(\"i\");\n  count = 0;\n");
            foreach (var g in m.Globals) sb.Append($"  {g.Member}: {type[g.Kind]} = {Default(g)};\n");
            foreach (var l in m.Lists) sb.Append($"  {l.Member}List: string[] = [];\n");
        }
        else
        {
            sb.Append("const items = new PersistentMap<u64, Item>(\"i\");\n");
            foreach (var l in m.Lists) sb.Append($"const {l.Member}List = new PersistentVector<string>(\"{l.Member}\");\n");
        }
        foreach (var t in m.Transitions)
        {
            var parameters = (t.From != null ? new[] { ("id", js ? "string" : "u64") } : []).Concat(t.Params.Select(p => (ParamName(m, p), type[p.Kind]))).ToList();
            sb.Append(js
                ? $"\n  @call({{{(t.Payable ? " payableFunction: true " : "")}}})\n  {(t.Access == "internal" ? "_" : "")}{t.Member}({{ {string.Join(", ", parameters.Select(p => p.Item1))} }}: {{ {string.Join("; ", parameters.Select(p => p.Item1 + ": " + p.Item2))} }}): Item {{\n"
                : $"\n{(t.Access == "internal" ? "" : "export ")}function {t.Member}({string.Join(", ", parameters.Select(p => p.Item1 + ": " + p.Item2))}): Item {{\n");
            foreach (var line in Body(m, t, d)) sb.Append(indent + line + "\n");
            sb.Append(js ? "  }\n" : "}\n");
        }
        foreach (var g in m.Globals)
            sb.Append(js ? $"\n  @view({{}})\n  get{SourceText.Member(g.Name, false)}(): {type[g.Kind]} {{\n    return this.{g.Member};\n  }}\n"
                : $"\nexport function get{SourceText.Member(g.Name, false)}(): string {{\n  return storage.getString(\"{g.Member}\") || \"\";\n}}\n");
        foreach (var p in m.ItemProps)
            sb.Append(js ? $"\n  @view({{}})\n  get{SourceText.Member(p.Name, false)}({{ id }}: {{ id: string }}): {type[p.Kind]} {{\n    const item = this._item(id);\n    return item.{p.Member};\n  }}\n"
                : $"\nexport function get{SourceText.Member(p.Name, false)}(id: u64): {type[p.Kind]} {{\n  const item = _item(id);\n  return item.{p.Member};\n}}\n");
        foreach (var l in m.Lists)
            sb.Append(js ? $"\n  @call({{}})\n  add{SourceText.Member(l.Name, false)}({{ address }}: {{ address: string }}): void {{\n    this.{l.Member}List.push(address);\n  }}\n"
                : $"\nexport function add{SourceText.Member(l.Name, false)}(address: string): void {{\n  {l.Member}List.push(address);\n}}\n");
        sb.Append(js ? """

              @view({})
              getItem({ id }: { id: string }): Item {
                return this._item(id);
              }

              @view({})
              getLatest({ howMany }: { howMany: number }): Item[] {
                const result: Item[] = [];
                for (let id = this.count; id > 0 && result.length < howMany; id--) result.push(this.items.get(String(id)));
                return result;
              }

              @view({})
              getPage({ cursor, howMany, onlyMine, account }: { cursor: number; howMany: number; onlyMine: boolean; account: string }): Item[] {
                const result: Item[] = [];
                for (let id = cursor; id <= this.count && result.length < howMany; id++) {
                  const item = this.items.get(String(id));
                  if (!onlyMine || item.owner == account) result.push(item);
                }
                return result;
              }

              _newItem(): Item {
                const item = new Item();
                item.id = ++this.count;
                item.owner = near.predecessorAccountId();
                return item;
              }

              _item(id: string): Item {
                const item = this.items.get(id);
                assert(item != null, "Cannot find item with given id");
                return item;
              }

              _save(item: Item): void {
                this.items.set(String(item.id), item);
              }
            }

            """ : """

            export function getItem(id: u64): Item {
              return _item(id);
            }

            export function count(): u64 {
              return storage.getPrimitive<u64>("count", 0);
            }

            export function getLatest(howMany: u64): Item[] {
              const result: Item[] = [];
              for (let id = count(); id > 0 && <u64>result.length < howMany; id--) result.push(items.getSome(id));
              return result;
            }

            export function getPage(cursor: u64, howMany: u64, onlyMine: bool, account: string): Item[] {
              const result: Item[] = [];
              for (let id = cursor; id <= count() && <u64>result.length < howMany; id++) {
                const item = items.getSome(id);
                if (!onlyMine || item.owner == account) result.push(item);
              }
              return result;
            }

            function _newItem(): Item {
              const item = new Item();
              item.id = count() + 1;
              storage.set<u64>("count", item.id);
              item.owner = context.sender;
              return item;
            }

            function _item(id: u64): Item {
              assert(items.contains(id), "Cannot find item with given id");
              return items.getSome(id);
            }

            function _save(item: Item): void {
              items.set(item.id, item);
            }

            """);
        return sb.ToString();
    }
}
