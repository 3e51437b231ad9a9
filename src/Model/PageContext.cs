/*
 * What a dapp page's widgets share: the page, its parameters, the wallet and the flow of the dapp's chain.
 * It lives in this library because it holds ServiceClient and IFlow.
 */
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;

namespace Welrodex.App.Model;

public class PageContext
{
    public Page Page { get; set; }
    public IWallet Wallet { get; set; }
    public IFlow Flow { get; set; }
    public WorkflowGroupMetadata Group { get; set; }
    public IDictionary<string, object?> Parameters { get; set; } = new Dictionary<string, object?>();
    public ServiceClient ServiceClient { get; set; }
    public AuthenticationResult AuthenticationState { get; set; }

    /// <summary>Raised when a widget changed something the whole page shows.</summary>
    public event Action StateChanged;

    public void StateHasChanged() => StateChanged?.Invoke();

    public WorkflowMetadata GetMetadata(Workflow workflow) =>
        Group.Workflows.FirstOrDefault(x => x.Item2.Url == workflow?.Url).Item1;

    /// <summary>The id of the widget's item ("{workflow url}__id"); 0 (a new item) when the page has none.</summary>
    public int? GetId(WidgetLayoutItem item) => GetId($"{item.Workflow?.Url}__id") ?? 0;

    public int? GetId(string key) =>
        Parameters.TryGetValue(key, out var value) && int.TryParse(value?.ToString(), out var id) ? id : null;

    /// <summary>
    /// Fills the transition's parameters and payment amounts from the page parameters (named like the
    /// session keys, "{workflow url}__{property}", or like the property) and returns the names that got a value.
    /// </summary>
    public IEnumerable<string> ApplyParameters(Workflow workflow, Transition transition)
    {
        var applied = new List<string>();
        if (transition == null) return applied;

        var properties = transition.Properties
            .Concat(transition.Payment.Select(x => x.ValueProperty).Where(x => x != null))
            .Distinct();
        foreach (var property in properties)
        {
            if ((Parameters.TryGetValue(ServiceClient.GetKey(workflow, property), out var value) ||
                 Parameters.TryGetValue(property.Name, out value)) && value != null)
            {
                property.Value = value.ToString();
                applied.Add(property.Name);
            }
        }
        return applied;
    }
}
