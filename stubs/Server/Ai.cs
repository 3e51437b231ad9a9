/*
 * Stand-in for the AI service (POST AI?text=&id=, body: the current spec or nothing). No model is
 * asked: the spec is computed from the words of the prompt. Without a current spec it makes a new
 * workflow (object, states, transitions, properties named or implied by the words); with one it
 * applies "add/remove state|property|transition ..." commands to it. The answer is a spec in the
 * project's own format (WorkflowSerializer), or "Error: ..." when the words give nothing to do.
 */
using System.Text.RegularExpressions;
using Welrodex.App.Model;
using Welrodex.App.Model.Validators;
using static Welrodex.StandIn.Server.JsonExtensions;

namespace Welrodex.StandIn.Server;

public static class AiStandIn
{
    /// <summary>States implied by a word of the prompt, with the transition that reaches each.</summary>
    static readonly (string[] Words, (string State, string Verb)[] Steps)[] Topics =
    [
        (["rent", "rental", "lease", "hire"], [("Available", "Create"), ("Rented", "Rent"), ("Returned", "Return")]),
        (["sell", "sale", "shop", "buy", "market", "marketplace", "order"], [("Listed", "List"), ("Sold", "Buy"), ("Delivered", "Deliver")]),
        (["auction", "bid", "bidding"], [("Open", "Open"), ("Bidding", "Bid"), ("Closed", "Close")]),
        (["vote", "voting", "poll", "election"], [("Proposed", "Propose"), ("Voting", "StartVoting"), ("Decided", "Decide")]),
        (["task", "todo", "ticket", "issue", "job"], [("Open", "Create"), ("InProgress", "Start"), ("Done", "Finish")]),
        (["loan", "lend", "borrow", "credit"], [("Requested", "Request"), ("Funded", "Fund"), ("Repaid", "Repay")]),
        (["invoice", "bill", "payment"], [("Issued", "Issue"), ("Paid", "Pay")]),
        (["ticketing", "event", "concert"], [("Issued", "Issue"), ("Used", "Use")]),
    ];

    static readonly string[] StopWords = ["a", "an", "the", "for", "of", "with", "and", "or", "to", "in", "on", "my", "that", "which",
        "smart", "contract", "workflow", "create", "make", "build", "app", "dapp", "please", "where", "who", "can", "is", "are", "be"];

    public static void MapAi(this WebApplication app)
    {
        var store = app.Services.GetRequiredService<Store>();
        app.MapPost("AI", async (HttpRequest c, string? text, string? id) =>
        {
            var spec = await new StreamReader(c.Body).ReadToEndAsync();
            var user = store.CurrentUser(c);
            if (user != null && user.Profile.Int("AiCredits") <= 0)
                return Results.Text("Error: No AI credits left. Subscribe to get more.");
            string answer;
            try
            {
                answer = Generate(text ?? "", spec, null);
            }
            catch (Exception e)
            {
                return Results.Text("Error: " + e.Message);
            }
            // Each answered prompt uses one AI credit.
            if (user != null && !answer.StartsWith("Error:"))
                lock (store.Lock) user.Profile["AiCredits"] = user.Profile.Int("AiCredits") - 1;
            return Results.Text(answer);
        });
    }

    /// <summary>The spec for the prompt: a new workflow, or the current spec changed as the prompt says.</summary>
    public static string Generate(string prompt, string? currentSpec, string? projectName)
    {
        var words = Regex.Matches(prompt ?? "", @"[A-Za-z][A-Za-z0-9]*").Select(m => m.Value).ToList();
        if (words.Count == 0)
            return "Error: Please describe the smart contract you want.";
        var serializer = new WorkflowSerializer();
        if (!string.IsNullOrWhiteSpace(currentSpec))
        {
            var workflow = serializer.Deserialize(currentSpec, new WorkflowFeatures());
            return Modify(workflow, prompt) ? serializer.Serialize(workflow)
                : "Error: Say what to change, e.g. \"add state Shipped\", \"add property Price\", \"add transition Ship from Paid to Shipped\" or \"remove state Shipped\".";
        }
        return serializer.Serialize(New(prompt, words, projectName));
    }

    static Workflow New(string prompt, List<string> words, string? projectName)
    {
        var lower = words.Select(w => w.ToLowerInvariant()).ToList();
        // "A rental for cars ..." gives the object Car and the project "Car Rental".
        var match = Regex.Match(prompt, @"\b(?:for|of)\s+(?:(?:a|an|the|my)\s+)?([A-Za-z]+)", RegexOptions.IgnoreCase);
        var objectName = Pascal(match.Success ? Singular(match.Groups[1].Value)
            : words.FirstOrDefault(w => !StopWords.Contains(w.ToLowerInvariant()) && w.Length > 2) ?? "Item");
        var topic = match.Success
            ? Regex.Matches(prompt[..match.Index], @"[A-Za-z]+").Select(x => x.Value).LastOrDefault(w => !StopWords.Contains(w.ToLowerInvariant()))
            : null;
        var workflow = new Workflow
        {
            ObjectName = ReservedKeywords.IsReserved(objectName) ? objectName + "Item" : objectName, // "Library" gives LibraryItem
            ProjectName = projectName ?? $"{objectName} {Pascal(topic ?? "Flow")}"
        };
        workflow.Url = MemberHelper.GetUrl(workflow.ProjectName);
        workflow.Properties.Add(new IntegerProperty { Name = "Id" });

        // States named in the prompt ("states A, B and C"), else the ones its topic implies.
        var named = List(prompt, "states?");
        var steps = named.Count > 0
            ? named.Select((s, i) => (State: Pascal(s), Verb: i == 0 ? "Create" : "To" + Pascal(s))).ToArray()
            : (Topics.FirstOrDefault(t => t.Words.Any(lower.Contains)).Steps ?? [("Created", "Create"), ("Active", "Activate"), ("Closed", "Close")]);
        State? previous = null;
        foreach (var (stateName, verb) in steps)
        {
            var state = new State { Id = workflow.States.Count, Name = stateName };
            workflow.States.Add(state);
            workflow.Transitions.Add(new Transition { Name = verb, FromState = previous, ToState = state });
            previous = state;
        }

        // Properties named in the prompt ("with a price, an owner and a deadline"), typed from their names.
        foreach (var name in List(prompt, "with|properties|property|fields?|has").Select(Pascal).Distinct())
            if (workflow.FindProperty(name) == null && !workflow.States.Any(s => Same(s.Name, name)) && name != "State" && name != "States" && !ReservedKeywords.IsReserved(name))
                workflow.Properties.Add(NewProperty(name));
        if (workflow.Properties.Count == 1)
            workflow.Properties.Add(NewProperty("Name"));
        // The creating transition takes every item property as a parameter.
        workflow.Transitions[0].Properties = workflow.Properties.Where(p => p.Name != "Id").ToList();
        return workflow;
    }

    /// <summary>Applies every "add/remove ..." command of the prompt; false when there was none.</summary>
    static bool Modify(Workflow workflow, string prompt)
    {
        var done = false;
        foreach (Match m in Regex.Matches(prompt, @"\b(add|remove|delete)\s+(?:a|an|the)?\s*(state|property|field|transition)s?\s+([A-Za-z][\w ,]*?)(?=\s+(?:from|to)\b|[.;]|$|\s+(?:and\s+)?(?:add|remove|delete)\b)(?:\s+from\s+(\w+))?(?:\s+to\s+(\w+))?", RegexOptions.IgnoreCase))
        {
            var add = m.Groups[1].Value.Equals("add", StringComparison.OrdinalIgnoreCase);
            var kind = m.Groups[2].Value.ToLowerInvariant();
            foreach (var name in Split(m.Groups[3].Value).Select(Pascal))
            {
                if (kind == "state")
                {
                    var state = workflow.States.FirstOrDefault(s => Same(s.Name, name));
                    if (add && state == null)
                    {
                        var last = workflow.States.LastOrDefault();
                        state = new State { Id = workflow.States.Count == 0 ? 0 : workflow.States.Max(s => s.Id) + 1, Name = name };
                        workflow.States.Add(state);
                        workflow.Transitions.Add(new Transition { Name = "To" + name, FromState = last, ToState = state });
                    }
                    else if (!add && state != null)
                    {
                        workflow.States.Remove(state);
                        foreach (var t in workflow.Transitions.Where(t => t.FromState == state || t.ToState?.GetState() == state).ToList())
                            workflow.Transitions.Remove(t);
                    }
                    else continue;
                }
                else if (kind == "transition")
                {
                    var transition = workflow.Transitions.FirstOrDefault(t => Same(t.Name, name));
                    if (add && transition == null)
                        workflow.Transitions.Add(new Transition
                        {
                            Name = name,
                            FromState = workflow.States.FirstOrDefault(s => Same(s.Name, m.Groups[4].Value)),
                            ToState = workflow.States.FirstOrDefault(s => Same(s.Name, m.Groups[5].Value)) ?? workflow.States.LastOrDefault()
                        });
                    else if (!add && transition != null)
                        workflow.Transitions.Remove(transition);
                    else continue;
                }
                else
                {
                    var property = workflow.FindProperty(name);
                    if (add && property == null && !ReservedKeywords.IsReserved(name))
                    {
                        property = NewProperty(name);
                        workflow.Properties.Add(property);
                        workflow.Transitions.FirstOrDefault(t => t.FromState == null)?.Properties.Add(property);
                    }
                    else if (!add && property != null && name != "Id")
                    {
                        workflow.Properties.Remove(property);
                        foreach (var t in workflow.Transitions)
                            foreach (var parameter in t.Properties.Where(x => x.Name == name).ToList())
                                t.Properties.Remove(parameter);
                    }
                    else continue;
                }
                done = true;
            }
        }
        return done;
    }

    static Property NewProperty(string name)
    {
        // The words of the name ("dueDate" -> due, date) decide its type.
        var words = Regex.Matches(name, @"[A-Z]?[a-z0-9]+|[A-Z]+(?![a-z])").Select(x => x.Value.ToLowerInvariant()).ToArray();
        Property property = words switch
        {
            _ when Has(words, "image", "photo", "picture", "logo") => new ImageProperty(),
            _ when Has(words, "price", "amount", "cost", "fee", "deposit", "salary", "budget", "payment", "bid") => new MoneyProperty(),
            _ when Has(words, "owner", "buyer", "seller", "tenant", "landlord", "address", "recipient", "receiver", "wallet", "user", "client", "customer", "voter", "bidder", "borrower", "lender") => new AddressProperty(),
            _ when Has(words, "date", "deadline", "due", "time", "start", "end", "expiry") => new TimestampProperty(),
            _ when Has(words, "count", "quantity", "number", "age", "year", "votes", "size", "days", "weight", "mileage") => new IntegerProperty(),
            _ when words.Length > 1 && words[0] == "is" || Has(words, "active", "paid", "approved", "verified") => new BooleanProperty(),
            _ => new StringProperty()
        };
        property.Name = name;
        return property;
    }

    static bool Has(string[] words, params string[] parts) => parts.Any(words.Contains);

    /// <summary>The comma/"and" separated words after the keyword, up to the end of the clause or the next keyword.</summary>
    static List<string> List(string prompt, string keyword) =>
        Regex.Matches(prompt, $@"\b(?:{keyword})\s*:?\s+(?=([A-Za-z][A-Za-z ,]*))", RegexOptions.IgnoreCase)
            .Select(m => Split(Regex.Split(m.Groups[1].Value, @"\b(?:and\s+)?(?:with|properties|property|fields?|states?|has)\b", RegexOptions.IgnoreCase)[0]))
            .FirstOrDefault(x => x.Count > 0) ?? new List<string>();

    static List<string> Split(string text) =>
        Regex.Split(text, @"\s*,\s*|\s+and\s+|\s+or\s+", RegexOptions.IgnoreCase)
            .Select(x => Regex.Replace(x.Trim(), @"^(?:a|an|the)\s+", "", RegexOptions.IgnoreCase))
            .Select(x => x.Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "")
            .Where(x => x.Length > 1 && !StopWords.Contains(x.ToLowerInvariant())).ToList();

    static string Singular(string word) => word.Length > 3 && word.EndsWith("s", StringComparison.OrdinalIgnoreCase) && !word.EndsWith("ss") ? word[..^1] : word;

    static string Pascal(string word) => word.Length == 0 ? word
        : string.Concat(word.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => char.ToUpperInvariant(w[0]) + w[1..]));
}
