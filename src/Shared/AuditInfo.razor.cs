/*
 * Receives the workflow metadata and a plain-text flag from its parent, and has a
 * NavigationManager injected.
 */
using Microsoft.AspNetCore.Components;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;

namespace Welrodex.Client.Lib.Shared;

public partial class AuditInfo
{
    [Parameter]
    public WorkflowMetadata WorkflowMetadata { get; set; }
    
    [Parameter]
    public bool PlainText { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }
}
