/*
 * Code-behind for an audit actions component, which keeps preset history entries for three audit
 * stages and a score. On start it authenticates and then loads the user's profile. PushUpdate
 * sends an entry for the current audit behind a spinner, stores the returned audit and resets the
 * presets. It then closes modals and notifies the parent.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Lib.Helpers;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Shared;

public partial class AuditActions
{
    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    [Inject]
    private Web3AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    private ServiceClient Client { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Parameter]
    public AuditAndAuditor Auditor { get; set; }

    [Parameter]
    public string WorkflowOpenLink { get; set; }

    [Parameter]
    public EventCallback OnUpdate { get; set; }

    /// <summary>
    /// Pending entries for each action; they are rebuilt after every successful push, so edits
    /// never carry over to the next update.
    /// </summary>
    private AuditHistory _auditDone;
    private AuditHistory _auditFix;
    private AuditHistory _auditUserFix;
    private AuditHistory _auditScore;
    private AuthenticationResult _authState;
    private ProfileMetadata _profile;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        InitializeAuditFields();
        // The profile lookup takes this authentication result, so the two calls must stay in this
        // order.
        _authState = await AuthenticationStateProvider.Authenticate();
        _profile = await AuthenticationStateProvider.GetProfile(_authState);
    }

    private void InitializeAuditFields()
    {
        _auditDone = new AuditHistory { Stage = AuditStage.PaidReturnedSuccess };
        _auditFix = new AuditHistory { Stage = AuditStage.PaidReturnedFailToBuilder };
        _auditUserFix = new AuditHistory { Stage = AuditStage.PaidReturnedFailToClient };
        // The score entry carries no stage, and its score starts at 5 each time the fields are
        // reset.
        _auditScore = new AuditHistory { Stage = null, Score = 5 };
    }

    private async Task PushUpdate(AuditHistory auditHistory)
    {
        // Ties the entry to the audit being shown, whatever id it held before.
        auditHistory.AuditId = Auditor.Audit.Id;
        await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Updating audit");
        try
        {
            // The server's copy of the audit replaces the local one.
            Auditor.Audit = await Client.PushAuditUpdate(auditHistory);
        }
        catch (Exception ex)
        {
            // On failure the spinner closes with the error text and false is passed to it. The
            // presets are left as they were, and the parent is not notified.
            await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", ex.Message, false);
            return;
        }
        InitializeAuditFields();
        // Not awaited, so the modals close half a second later while OnUpdate runs.
        Task.Run(async () =>
        {
            await Task.Delay(500);
            await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
        });
        await OnUpdate.InvokeAsync();
    }
}
