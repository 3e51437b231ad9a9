namespace Welrodex.App.Model.Services.Records;

/// <summary>The user's AI credits and subscription state.</summary>
public class CreditStatusResponse
{
    public int OneTimeCredits { get; set; }
    public int SubscriptionCredits { get; set; }
    public int UsedCredits { get; set; }

    /// <summary>Time left on the current lease.</summary>
    public TimeSpan LeaseTime { get; set; }

    public SubscriptionStatus Status { get; set; }
}
