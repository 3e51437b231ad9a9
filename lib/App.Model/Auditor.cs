using System.ComponentModel.DataAnnotations;
using Welrodex.App.Model.Services.Records;

namespace Welrodex.App.Model;

/// <summary>An auditor's public profile and price list.</summary>
public class Auditor
{
    public string Id { get; set; }

    [Required]
    public string Name { get; set; }

    [Required]
    public string Description { get; set; }

    [Required]
    public string GitHubProfile { get; set; }

    [Required]
    public string Website { get; set; }

    /// <summary>X (Twitter) handle.</summary>
    public string XProfile { get; set; }

    /// <summary>The auditor's wallet address, verified by a signature.</summary>
    [Required]
    public AccountVerification VerifiedAccount { get; set; }

    /// <summary>IPFS CID of the logo.</summary>
    [Required]
    public string Logo { get; set; }

    /// <summary>IPFS CID of the badge.</summary>
    public string Badge { get; set; }

    /// <summary>Audits done in total.</summary>
    [Required]
    public int CountTotal { get; set; }

    /// <summary>Audits done on this platform.</summary>
    public int CountPlatform { get; set; }

    [Required]
    public int QueueHours { get; set; }

    [Required]
    public int DurationHours { get; set; }

    public decimal? Score { get; set; }
    public int? ScoreCount { get; set; }

    [ValidateComplexType]
    public List<AuditItem> AddOns { get; set; } = new();

    /// <summary>Working days until the audit is done (a workday is 8 hours).</summary>
    public int GetTime() => (int)Math.Ceiling((QueueHours + DurationHours) / 8m);
}
