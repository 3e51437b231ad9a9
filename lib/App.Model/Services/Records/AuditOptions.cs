namespace Welrodex.App.Model.Services.Records;

/// <summary>An audit to be ordered (or updated) and the auditors who offer it, each with their price.</summary>
public class AuditOptions
{
    public Audit Audit { get; set; }
    public IList<AuditAndAuditor> Auditors { get; set; } = new List<AuditAndAuditor>();
}
