/*
 * Turns a formula's text into a flat sequence of condition elements, checking its grammar on the
 * way. The text is split into tokens; workflow property names, related-flow property names and
 * keywords are tokenized the same way, so a multi-word name matches a run of tokens. A single
 * left-to-right pass alternates between expecting an operand and expecting an operator, counts
 * parentheses, and throws at the first element out of place. The result is EmptyCondition for
 * blank input, the element itself when there is one, or a CompositeCondition of all elements in
 * written order.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Welrodex.App.Model.Nodes;

namespace Welrodex.App.Model.Helpers;

/// <summary>
/// Parses formulas such as "price * vat + 10" or "Status == 2 and caller == Buyer": property names
/// (several words allowed), "&lt;ObjectName&gt; Flow &lt;Property&gt;" of related flows, the keywords,
/// numbers, quoted texts, arithmetic, comparisons, and/or/not and parentheses.
/// A formula that cannot be parsed throws an exception telling why.
/// </summary>
public static class ConditionHelper
{
    /// <summary>
    /// Keywords are matched like names; a property with the same words comes first, since the
    /// stable sort keeps properties ahead of equal-length keywords.
    /// </summary>
    private static readonly string[] Keywords = { "contract owner", "now", "caller", "count", "workflow balance", "random value", "empty" };
    private static readonly string[] Constants = { "true", "false" };
    private static readonly string[] Binary = { "+", "-", "*", "/", "%", "==", "!=", "<=", ">=", "<", ">", "and", "or" };
    /// <summary>
    /// Alternatives in order: a quoted text with its quotes, a number with optional decimal part,
    /// two-character comparisons before single operators and parentheses, then any other run of
    /// characters; and, or and not arrive through that last alternative.
    /// </summary>
    private static readonly Regex TokenPattern = new(@"\s*(""[^""]*""|\d+(\.\d+)?|==|!=|<=|>=|[-+*/%<>()]|[^\s""()+\-*/%<>=!]+)", RegexOptions.Compiled);

    public static ConditionBase ToConditions(IHaveCalculation calculation, Property target, Workflow workflow, IList<Workflow> related)
    {
        var tokens = Tokenize(calculation?.Condition ?? string.Empty);
        if (!tokens.Any())
            return new EmptyCondition();

        // Each candidate pairs the name's tokens with a factory, so an element is only created
        // once all its words have matched.
        var names = new List<(string[] words, Func<ConditionBase> make)>();
        foreach (var property in workflow.Properties.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
            names.Add((Words(property.Name), () => new PropertyCondition(property)));
        foreach (var flow in related ?? new List<Workflow>())
        foreach (var property in flow.Properties.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
            names.Add((Words(flow.ObjectName + " Flow " + property.Name), () => new RelatedPropertyCondition(flow, property)));
        foreach (var keyword in Keywords)
            names.Add((Words(keyword), () => new KeywordCondition(keyword)));
        // Longest names first, so a two-word name is tried before a one-word name equal to its
        // first word, which would leave the second word as an unexpected operator.
        names = names.OrderByDescending(x => x.words.Length).ToList();

        var parts = new List<ConditionBase>();
        var depth = 0;
        // True at the start, after a binary operator and after a prefix; false after an operand or
        // ')'. Example: "price * vat + 10" gives price, *, vat, +, 10, five parts, ending with
        // false.
        var expectOperand = true;
        for (var i = 0; i < tokens.Count;)
        {
            var token = tokens[i];
            if (expectOperand)
            {
                // '(', unary '-' and 'not' are prefixes: they are added and an operand is still
                // expected; only '(' raises the depth.
                if (token == "(" || token == "-" || token.Equals("not", StringComparison.OrdinalIgnoreCase))
                {
                    depth += token == "(" ? 1 : 0;
                    parts.Add(new OperatorCondition(token.ToLowerInvariant()));
                    i++;
                    continue;
                }
                // Numbers are read with the invariant culture, so '.' is the decimal point
                // whatever the browser's locale.
                if (token.StartsWith('"') || decimal.TryParse(token, NumberStyles.Number, CultureInfo.InvariantCulture, out _)
                    || Constants.Contains(token, StringComparer.OrdinalIgnoreCase))
                {
                    parts.Add(new ConstantCondition(token.StartsWith('"') ? token : token.ToLowerInvariant()));
                    i++;
                }
                else
                {
                    // Takes the first candidate whose words all equal the next tokens ignoring
                    // case, without running past the end; with no match the default tuple has null
                    // words.
                    var match = names.FirstOrDefault(x => i + x.words.Length <= tokens.Count &&
                        x.words.Select((w, k) => string.Equals(w, tokens[i + k], StringComparison.OrdinalIgnoreCase)).All(y => y));
                    if (match.words == null)
                        throw new Exception($"Unknown element '{token}'");
                    parts.Add(match.make());
                    i += match.words.Length;
                }
                expectOperand = false;
            }
            else if (token == ")")
            {
                // A ')' must close an open '('; afterwards an operator is still expected, so
                // "(price) vat" fails on vat.
                if (--depth < 0)
                    throw new Exception("')' without '('");
                parts.Add(new OperatorCondition(token));
                i++;
            }
            else if (Binary.Contains(token, StringComparer.OrdinalIgnoreCase))
            {
                // Operators are lowercased, so "AND" and "and" produce the same element.
                parts.Add(new OperatorCondition(token.ToLowerInvariant()));
                expectOperand = true;
                i++;
            }
            else
            {
                throw new Exception($"Operator expected instead of '{token}'");
            }
        }
        // A trailing operator or prefix, as in "price +", leaves the parser still waiting for an
        // operand.
        if (expectOperand)
            throw new Exception("The formula is incomplete");
        if (depth > 0)
            throw new Exception("'(' without ')'");
        // A lone operand is returned as itself rather than wrapped in a composite.
        return parts.Count == 1 ? parts[0] : new CompositeCondition(parts);
    }

    private static string[] Words(string name) => Tokenize(name).ToArray();

    /// <summary>
    /// Keeps only the first group of each match, which drops the leading whitespace.
    /// </summary>
    private static List<string> Tokenize(string text) =>
        TokenPattern.Matches(text).Select(x => x.Groups[1].Value).Where(x => x.Length > 0).ToList();
}
