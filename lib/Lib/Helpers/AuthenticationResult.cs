namespace Welrodex.Lib.Helpers;

/// <summary>The signed-in user as the pages and service clients see it; anonymous users have IsAuthenticated false.</summary>
public class AuthenticationResult
{
    public bool IsAuthenticated { get; set; }
    /// <summary>The "sub" claim: the master user id, or the profile id.</summary>
    public string UserId { get; set; }
    /// <summary>The Name claim: the e-mail, or the wallet address when there is none.</summary>
    public string Email { get; set; }
}
