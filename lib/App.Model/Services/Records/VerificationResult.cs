namespace Welrodex.App.Model.Services.Records;

/// <summary>The result of checking a sign-in token (or of setting the e-mail): the profile, or an error.</summary>
public class VerificationResult
{
    public bool IsSuccessful { get; set; }
    public string Error { get; set; }
    public ProfileMetadata Profile { get; set; }
}
