namespace Welrodex.App.Model;

/// <summary>An update of an audit: a new stage (with report and comment) or a review score.</summary>
public class AuditHistory
{
    public string AuditId { get; set; }

    /// <summary>Null for a review.</summary>
    public AuditStage? Stage { get; set; }

    public int? Score { get; set; }

    /// <summary>IPFS CID of the report.</summary>
    public string Report { get; set; }

    public string Comment { get; set; }
    public DateTimeOffset Time { get; set; }
}
