using System.Text.Json.Serialization;
using Welrodex.Model.Helpers;

namespace Welrodex.App.Model;

/// <summary>An audit of a workflow: its priced scope, stage and history.</summary>
public class Audit
{
    public string Id { get; set; }
    public string WorkflowId { get; set; }
    public AuditStage Stage { get; set; }

    [JsonIgnore]
    public string Status => EnumExtensions.GetEnumDescription(Stage);

    public int? Score { get; set; }

    /// <summary>Commit of the audited code in the audit repository.</summary>
    public string CommitId { get; set; }

    /// <summary>The standard items (lines of code, payments ...).</summary>
    public List<AuditItem> Scope { get; set; } = new();

    /// <summary>The auditor's add-ons offered or ordered with this audit.</summary>
    public List<AuditItem> AddOns { get; set; } = new();

    public IList<AuditHistory> History { get; set; } = new List<AuditHistory>();

    /// <summary>Standard items followed by the add-ons.</summary>
    public IEnumerable<AuditItem> GetScope() => Scope.Concat(AddOns);
}
