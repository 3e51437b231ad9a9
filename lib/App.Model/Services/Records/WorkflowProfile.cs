namespace Welrodex.App.Model.Services.Records;

/// <summary>The public profile of an account of a flow.</summary>
public class WorkflowProfile
{
    public string Image { get; set; }
    public string Name { get; set; }
    public string Wallet { get; set; }
    public string Url { get; set; }
}
