namespace Welrodex.App.Model.Services.Records;

/// <summary>Orders an audit of a workflow from an auditor, with the chosen add-ons.</summary>
public class AuditRequest
{
    public IList<AuditItem> AddOns { get; set; } = new List<AuditItem>();
    public string ReturnUrl { get; set; }
    public string AuditorId { get; set; }
    public string WorkflowId { get; set; }
}
