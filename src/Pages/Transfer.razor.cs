/*
 * Lets the signed-in user take over the workflow named in the route. The authentication result is
 * fetched once at initialization; each parameter pass then loads the workflow metadata and
 * deserializes its spec into a read-only preview. If the current user already owns the workflow,
 * it is saved with only the edit step reset. Otherwise it is saved only if it is marked claimable,
 * after ownership has moved to the current user. A successful save navigates to the workflow. Any
 * other outcome leaves the page showing the title, an optional error section and the preview.
 */
#nullable enable
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Pages;

[Authorize]
[Layout(typeof(MainLayout))]
[Route("/transfer/{Name?}")]
public class Transfer : ComponentBase
{
    /// <summary>
    /// Filled by OnInitializedAsync and read by OnParametersSetAsync, which relies on Blazor
    /// finishing initialization before the first parameter pass.
    /// </summary>
    private AuthenticationResult? _authState;
    private string? _error;
    private WorkflowMetadata? _workflowMetadata;
    private Workflow? _workflow;
    [Inject] AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] IJSRuntime JsRuntime { get; set; }
    [Inject] NavigationManager NavigationManager { get; set; }
    [Inject] ServiceClient Client { get; set; }
    [Inject] public AuthenticationStateProvider _authStateProvider { get; set; }
    [Parameter] public string? Name { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page renders nothing until the metadata has loaded, so the render that happens while
        // the service call is awaited is empty.
        if (_workflowMetadata == null)
            return;

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, "Transfer of ");
            titleBuilder.AddContent(3, _workflowMetadata!.Project);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");

        builder.OpenElement(5, "section");
        // Every element carries the component's scope attribute so that its isolated styles match.
        builder.AddAttribute(6, "b-6qfjoi7maz");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "col col-12");
        builder.AddAttribute(9, "b-6qfjoi7maz");
        builder.OpenElement(10, "h1");
        builder.AddAttribute(11, "b-6qfjoi7maz");
        builder.AddContent(12, _workflowMetadata?.Project);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Shown for the not-authenticated and not-claimable cases, under the heading and above the
        // preview.
        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenElement(13, "section");
            builder.AddAttribute(14, "b-6qfjoi7maz");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row");
            builder.AddAttribute(17, "b-6qfjoi7maz");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col col-12");
            builder.AddAttribute(20, "b-6qfjoi7maz");
            builder.AddContent(21, _error);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // The preview is passed EnableEditing false, so the workflow can be viewed here but not
        // changed.
        if (_workflow != null)
        {
            builder.OpenElement(22, "section");
            builder.AddAttribute(23, "b-6qfjoi7maz");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "row");
            builder.AddAttribute(26, "b-6qfjoi7maz");
            builder.OpenComponent<WorkflowBuilder>(27);
            builder.AddAttribute(28, "Workflow", _workflow);
            builder.AddAttribute(29, "EnableEditing", false);
            builder.AddAttribute(30, "WorkflowMetadata", _workflowMetadata);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _authState = await AuthenticationStateProvider.Authenticate();
    }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        _error = null;

        // A missing or blank route segment throws rather than filling the error section.
        if (string.IsNullOrWhiteSpace(Name))
            throw new ArgumentException("workflow");

        _workflowMetadata = await Client.GetWorkflowByUrl(Name,_authState);
        if (_workflowMetadata == null)
            throw new Exception("Cannot retrieve workflow!");
        // Deserialization runs before the authentication check, so a visitor who is not
        // authenticated still gets the preview alongside the "Not authenticated" message.
        _workflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec!, _workflowMetadata.Features);
        
        if (_authState == null || !_authState.IsAuthenticated)
        {
            _error = "Not authenticated";
            return;
        }

        // When the owner opens the link, only the edit step changes; the ownership fields are left
        // as they are before saving and opening.
        if (_authState.UserId == _workflowMetadata.User)
        {
            _workflowMetadata.EditStep = WorkflowEditStep.Design;
            if (!await Save())
                return;
            NavigationManager.OpenWorkflow(_workflowMetadata);
            return;
        }
        if (!_workflowMetadata.IsClaimable)
        {
            _error = "Workflow not claimable";
            return;
        }

        // The previous owner must be copied before User is overwritten on the next line, or
        // ClaimedFromUser would end up holding the new owner.
        _workflowMetadata.ClaimedFromUser = _workflowMetadata.User;
        _workflowMetadata.User = _authState.UserId;
        // Clearing the flag stops anyone else from claiming the workflow again once this save
        // succeeds.
        _workflowMetadata.IsClaimable = false;
        _workflowMetadata.EditStep = WorkflowEditStep.Design;

        if (!await Save())
            return;

        NavigationManager.OpenWorkflow(_workflowMetadata);
    }

    #region Save
    /// <summary>
    /// Returns true only when SaveWorkflow answers with a null, empty or whitespace string; for
    /// example, "" gives true and "denied" gives false. If the call throws, the exception message
    /// goes to the ShowMessage script function and the result is false, so the caller stays on this
    /// page.
    /// </summary>
    private async Task<bool> Save()
    {
        try
        {
            var response = await Client.SaveWorkflow(_workflowMetadata);
            return string.IsNullOrWhiteSpace(response);
        }
        catch (Exception e)
        {
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
        }

        return false;
    }
    #endregion
}
