using Welrodex.Model;

namespace Welrodex.App.Model;

/// <summary>The signed-in user's profile as the service keeps it.</summary>
public class ProfileMetadata
{
    public string Id { get; set; }

    /// <summary>The user this login is linked to, if any.</summary>
    public string MasterUserId { get; set; }

    public string Email { get; set; }
    public bool EmailVerified { get; set; }

    /// <summary>Null until the user answered.</summary>
    public bool? Newsletter { get; set; }

    /// <summary>The service's bearer token for this user, and its expiry.</summary>
    public string VerificationToken { get; set; }
    public DateTime? VerificationExpiry { get; set; }

    /// <summary>Gasless (account abstraction) transactions turned off.</summary>
    public bool AaDisabled { get; set; }

    public ProfileClaims Claims { get; set; }
    public bool IsAdmin => Claims.HasFlag(ProfileClaims.Admin);

    public SubscriptionStatus SubscriptionStatus { get; set; }
    public string PlanName { get; set; }
    public DateTimeOffset? PlanExpiry { get; set; }
    public int? AiCredits { get; set; }
    public int? WorkflowQuota { get; set; }

    public bool HasActiveSubscription() =>
        SubscriptionStatus == SubscriptionStatus.Active && (PlanExpiry == null || PlanExpiry > DateTimeOffset.UtcNow);

    /// <summary>True when the session's claims or gasless setting differ from the profile's.</summary>
    public bool HasUpdates(UserSession session) =>
        session.Claims != Claims || session.AaEnabled != !AaDisabled;
}
