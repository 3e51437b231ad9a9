/*
 * Plain settable property bags with no logic, holding a login status, address, token and chain,
 * plus a nested user record with email, name, verifier and token fields.
 */
namespace Welrodex.Client.Lib.Helpers;

public class LoginStateUser
{
    public string aggregateVerifier { get; set; }
    public string email { get; set; }
    public string name { get; set; }
    public string idToken { get; set; }
    public string oAuthAccessToken { get; set; }
    public string oAuthIdToken { get; set; }
    public string verifierId { get; set; }
}

public class LoginState
{
    public string status { get; set; }
    public string address { get; set; }
    public string token { get; set; }
    public string chain { get; set; }

    public LoginStateUser user { get; set; }
}
