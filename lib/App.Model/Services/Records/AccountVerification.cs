namespace Welrodex.App.Model.Services.Records;

/// <summary>A wallet account proven by its signature of a payload.</summary>
public class AccountVerification
{
    public string Account { get; set; }
    public string Signature { get; set; }
    public string Payload { get; set; }
}
