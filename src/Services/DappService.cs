/*
 * Runs the tasks attached to a group transition and resumes such a transition when the page is
 * reloaded with continuation data in its query string. The first RunMethodContinuation overload
 * merges new parameters into the page context, may store the item id as a session variable, calls
 * a web hook and then navigates to the first open-page task whose condition holds. The second
 * overload reads the current URL: an errorMessage parameter is shown to the user and ends
 * processing, while a signMeta value is a session storage key for data naming the page, widget and
 * transition to run through the first overload.
 */
namespace Welrodex.Client.Lib.Services;

using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Blazored.SessionStorage;
using Flurl.Http;
using Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Welrodex.App.Model;

public class DappService
{
    private readonly ServiceClient                          _client;
    private readonly ChainServiceClient                     _chainClient;
    private readonly ISessionStorageService                 _sessionStorage;
    private readonly NavigationManager                      _navigationManager;
    private readonly IJSRuntime _jsRuntime;

    public DappService(ServiceClient client, ChainServiceClient chainClient, ISessionStorageService sessionStorage, NavigationManager navigationManager, IJSRuntime jsRuntime)
    {
        _client            = client;
        _chainClient       = chainClient;
        _sessionStorage    = sessionStorage;
        _navigationManager = navigationManager;
        _jsRuntime         = jsRuntime;
    }

    public async Task RunMethodContinuation(PageContext pageContext, GroupTransition transition, int? id, WidgetLayoutItem layoutItem, params (string, string)[] newParameters)
    {
        if (transition == null)
            return;

        foreach (var kvp in newParameters)
        {
            // New values overwrite existing keys before the web hook URL and page conditions are
            // evaluated, so they take part in both.
            pageContext.Parameters[kvp.Item1] = kvp.Item2;
        }

        var saveIdTask = transition
           .Tasks.OfType<SaveSessionPropertyTask>()
           .FirstOrDefault();

        // A null id makes the comparison false, so only positive ids are stored, and only when the
        // transition has a save-session task and the layout item has a workflow.
        if (id > 0 && layoutItem.Workflow != null && saveIdTask != null)
        {
            await _client.SetSessionVariable(pageContext.Group, layoutItem.Workflow, id.Value.ToString());
        }

        var webHookTask = transition.Tasks.OfType<WebHookTask>().FirstOrDefault();

        if (!string.IsNullOrWhiteSpace(webHookTask?.Url))
        {
            string actionUrl = webHookTask.Url;

            foreach(var kvp in pageContext.Parameters)
            {
                // Each "{key}" placeholder becomes the escaped parameter value; for example
                // ".../items/{name}" with name "a b" becomes ".../items/a%20b". Null values become
                // empty, and placeholders without a matching parameter stay in the URL.
                actionUrl = actionUrl.Replace($"{{{kvp.Key}}}", Uri.EscapeDataString(kvp.Value?.ToString() ?? string.Empty));
            }

            // The chain endpoint prefix is tested first, so it wins if both prefixes match. Those
            // two clients receive the authentication state; any other URL gets a plain GET through
            // Flurl without it.
            if (actionUrl.StartsWith(_chainClient.ServiceEndpoint, StringComparison.InvariantCultureIgnoreCase))
            {
                await _chainClient.HttpGet(actionUrl, pageContext.AuthenticationState);
            }
            else if (actionUrl.StartsWith(_client.ServiceEndpoint, StringComparison.InvariantCultureIgnoreCase))
            {
                await _client.HttpGet(actionUrl, pageContext.AuthenticationState);
            }
            else
            {
                await actionUrl.GetAsync();
            }
        }

        foreach (var task in transition.Tasks.OfType<OpenPageTask>().ToList())
        {
            if (!string.IsNullOrWhiteSpace(task.Expression))
            {
                // Every "{name}" becomes a string lambda parameter; "{status} == 'done'" becomes
                // status == "done" after quotes are swapped and braces removed.
                var matches = Regex.Matches(task.Expression, "\\{[^}]+\\}");
                var names   = matches.SelectMany(x => x.Groups.Values).Select(g => g.Value).Distinct().Select(x => x.Trim('{', '}'));
                var parameters = names.Select(x => Expression.Parameter(typeof(string), x)).ToArray();

                var lambda = System.Linq.Dynamic.Core.DynamicExpressionParser.ParseLambda(parameters, typeof(bool),
                        task.Expression.Replace("'", "\"").Replace("{", string.Empty).Replace("}", string.Empty));

                object?[] args = parameters.Select(x =>
                {
                    // A parameter that is missing from the page context, or null, is passed to the
                    // lambda as null.
                    if (!pageContext.Parameters.TryGetValue(x.Name!, out var value))
                        return null;

                    if (value == null)
                        return null;

                    return value.ToString();
                }).Cast<object?>().ToArray();

                // A false or null result skips this task and tests the next one.
                if (!(bool)(lambda.Compile().DynamicInvoke(args) ?? false))
                    continue;
            }

            if (task?.Page != null)
            {
                // The id goes into the query string only when it was not stored in the session.
                var query = id > 0 && saveIdTask == null
                        ? $"?{layoutItem.Workflow?.Url}__id={id}"
                        : string.Empty;

                _navigationManager.NavigateToPreserveQueryString($"dapp/{pageContext.Group.Url}/{task.Page.Url}{query}", newParameters);

                // Only the first page whose condition holds is opened.
                break;
            }
        }

        // Runs whether or not navigation happened.
        pageContext.StateHasChanged();
    }

    public async Task RunMethodContinuation(PageContext pageContext)
    {
        var queryParameters = QueryHelpers.ParseQuery(_navigationManager.ToAbsoluteUri(_navigationManager.Uri).Query);

        string? rpcError    = queryParameters.TryGetValue("errorMessage", out var rpcErrorParameter) ? rpcErrorParameter.FirstOrDefault() : null;

        if (!string.IsNullOrWhiteSpace(rpcError))
        {
            async Task WaitAndShowRpcError()
            {
                await Task.Delay(1000);
                await _jsRuntime.InvokeVoidAsync("MyLib.ShowMessage", rpcError);
            }
            
            // The error is shown in the background after one second and not awaited, and the
            // method returns without running any continuation.
            Task.Run(WaitAndShowRpcError);
            
            return;
        }
        
        var signMeta     = queryParameters.TryGetValue("signMeta", out var signMetaParameter)     ? signMetaParameter.FirstOrDefault()     : null;

        if (!string.IsNullOrWhiteSpace(signMeta))
        {
            var continuationData = await _sessionStorage.GetItemAsync<TransitionContinuationData>(signMeta);

            if (continuationData != null)
            {
                var page = pageContext.Group.Pages.FirstOrDefault(p => p.Title == continuationData.PageTitle);
                var newLayoutItem = page?.GetWidgets().FirstOrDefault(x => x.Widget?.Id == continuationData.WidgetId);
                var groupTransition = newLayoutItem?.GetGroupTransitions().FirstOrDefault(x => x.Id == continuationData.GroupTransitionId);

                var id = continuationData.ItemId;

                // If the page, widget or transition named in the stored data is not found, nothing
                // runs.
                if (page != null && newLayoutItem != null && groupTransition != null)
                {
                    await RunMethodContinuation(pageContext, groupTransition, id, newLayoutItem);
                }
            }
        }
    }
}
