/*
 * Shows the confirmation page for a deployed workflow contract, which is loaded by the URL segment
 * `Name`. `OnInitializedAsync` fetches the workflow metadata and deserializes its spec into
 * `_workflow`. Until that finishes, `BuildRenderTree` draws nothing. After that it renders the
 * project title, the editor steps, an explorer link and the run address for the selected
 * blockchain kind. The back button steps `EditStep` down, saves the metadata (synced with
 * `_workflow`) and reopens the editor. The run button navigates away without saving.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Model;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Pages;

[Authorize]
[Layout(typeof(MainLayout))]
[Route("/share/{Name?}")]
public class Share : ComponentBase
{
    #region Injected properties

    [Inject]
    public AuthenticationStateProvider _authStateProvider { get; set; }

    [Inject]
    public MetadataService _metadataService { get; set; }

    [Parameter]
    public string Name { get; set; }

    [Inject] NetworkService NetworkService { get; set; }

    [Inject] NavigationManager NavigationManager { get; set; }

    [Inject] ServiceClient Client { get; set; }

    #endregion

    /// <summary>
    /// Reads through `_workflowMetadata`, so it throws if used before the metadata has loaded. The
    /// null guard in `BuildRenderTree` keeps rendering from reaching it too early.
    /// </summary>
    private BlockchainKind Kind => _workflowMetadata.SelectedBlockchainKind;

    private WorkflowMetadata _workflowMetadata;
    /// <summary>
    /// Holds the spec deserialized from `_workflowMetadata`. `Save` passes it by ref to
    /// `SyncToWorkflow`, so that call may replace this instance.
    /// </summary>
    private Workflow _workflow;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The first render can happen while `OnInitializedAsync` is still awaiting the client, so
        // the page stays empty until the metadata arrives. This also stops `Kind` and the explorer
        // link from dereferencing null.
        if (_workflowMetadata == null)
        {
            return;
        }

        // The sequence numbers are fixed per call site and must stay distinct and in this order,
        // because the renderer compares them between renders to compute diffs.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Share workflow")));
        builder.CloseComponent();

        builder.OpenElement(3, "section");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col col-6");
        builder.OpenElement(8, "h1");
        builder.AddContent(9, _workflowMetadata?.Project);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col col-6 right");
        builder.OpenComponent<EditorSteps>(12);
        builder.AddAttribute(13, "WorkflowMetadata", _workflowMetadata);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "section");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");
        builder.AddMarkupContent(17, "<div class=\"col col-12\"><h2>Contract successfully deployed!</h2></div>");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col col-12");
        builder.OpenElement(20, "a");
        // The explorer URL is built in two steps. The network is resolved from the island that the
        // metadata records for the selected kind, and that network then formats the contract
        // address stored for the same kind.
        builder.AddAttribute(21, "href", NetworkService.GetNetwork(_workflowMetadata.GetIsland(Kind)).CreateExplorerUrl(_workflowMetadata?.GetAddress(Kind)));
        builder.AddContent(22, "View in blockchain explorer.");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(23, "<div class=\"col col-12\">\r\n            Contract available at:\r\n        </div>");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "col col-12");
        builder.OpenElement(26, "input");
        builder.AddAttribute(27, "type", "text");
        // The run address is placed in a text input rather than a link. It comes from the same
        // metadata, passing null for the two remaining arguments.
        builder.AddAttribute(28, "value", NavigationManager.GetRunUrl(_workflowMetadata, null, null));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "section");
        builder.AddAttribute(30, "class", "footer wideSection");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "row");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "col col-6 nowrap");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "createnew-frame123");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "createnew-textbtn1 buttonWithIcon likeAButton");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
        builder.AddMarkupContent(40, "<img src=\"_content/Welrodex.Client.Lib/assets/arrow_left_dark.svg\" alt=\"24arrowsmleftI27319521526\" class=\"createnew-image24arrowsmleft\">");
        builder.AddMarkupContent(41, "<span class=\"createnew-text25 smsm-Semibold\">Back to deployment</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "col col-6 right nowrap");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "createnew-textbtn3 likeAButton");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Run));
        builder.AddMarkupContent(47, "<span class=\"createnew-text27 smsm-Semibold\">Run</span>\r\n                <img src=\"_content/Welrodex.Client.Lib/assets/arrow_right_light.svg\" alt=\"24arrowsmrightI273193615111\" class=\"createnew-image24arrowsmright\">");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // A missing or blank route segment fails before any request is made, so the page never
        // tries to load a workflow without a key.
        if (string.IsNullOrWhiteSpace(Name))
        {
            throw new ArgumentException("workflow");
        }
        _workflowMetadata = await Client.GetWorkflowByUrl(Name);
        if (_workflowMetadata == null)
        {
            throw new Exception("Cannot retrieve workflow!");
        }
        // Workflows that have not reached the setup step are sent back to the editor. Execution
        // continues past the navigation request, so the spec below is still deserialized.
        if (_workflowMetadata.EditStep < WorkflowEditStep.Deploy)
        {
            NavigationManager.OpenWorkflow(_workflowMetadata);
        }
        // The spec is deserialized together with the workflow's features. `Save` later relies on
        // this instance.
        _workflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec, _workflowMetadata.Features);
    }

    /// <summary>
    /// The order is needed here. `EditStep` is decremented first so the saved metadata carries the
    /// earlier step. `OpenWorkflow` then receives that same metadata, so the editor opens one step
    /// back (for example, from `Setup` to the step before it).
    /// </summary>
    async Task PreviousPage()
    {
        _workflowMetadata.EditStep--;
        await Save();
        NavigationManager.OpenWorkflow(_workflowMetadata);
    }
    /// <summary>
    /// The metadata is synced with `_workflow` first, and only then is the metadata sent to the
    /// client for saving.
    /// </summary>
    async Task Save()
    {
        _workflowMetadata.SyncToWorkflow(ref _workflow);
        await Client.SaveWorkflow(_workflowMetadata);
    }

    /// <summary>
    /// Leaves for the run page without calling `Save`, so `EditStep` is unchanged.
    /// </summary>
    void Run()
    {
        NavigationManager.RunWorkflow(_workflowMetadata);
    }
}
