namespace Welrodex.Model;

/// <summary>Outcome of a login attempt: an error, or the profile details still to ask for.</summary>
public class LoginResult
{
    public UserSession Session { get; set; } = new();
    public string Error { get; set; }
    public bool SetEmail { get; set; }
    public bool SetNewsletter { get; set; }
    public bool EmailNotVerified { get; set; }
    public string Email { get; set; }
}
