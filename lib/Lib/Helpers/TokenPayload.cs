namespace Welrodex.Lib.Helpers;

/// <summary>Body of Profile/Verify: the login token ("Bearer ..."), the OAuth id token and the already known profile id.</summary>
public record TokenPayload(string Token, string VerifierToken, string MasterUserId);
