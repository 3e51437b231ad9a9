using System.Text.Json.Serialization;

namespace Welrodex.Model;

/// <summary>The signed-in user, stored base64-encoded in local storage under "UserSession".</summary>
public class UserSession
{
    /// <summary>A service token and a user name are both needed, and the token must not have expired.</summary>
    [JsonIgnore]
    public bool IsAuthenticated => !string.IsNullOrWhiteSpace(Token) && !string.IsNullOrWhiteSpace(UserName) &&
                                   (Expiration == null || Expiration > DateTime.UtcNow);

    public LoginMethod? Method { get; set; }
    /// <summary>The service's verification token, sent as the bearer token.</summary>
    public string Token { get; set; }
    public string UserName { get; set; }
    public string Email { get; set; }
    public string Wallet { get; set; }
    public string ChainId { get; set; }
    public DateTime? Expiration { get; set; }
    public bool AaEnabled { get; set; }
    public ProfileClaims Claims { get; set; }
}
