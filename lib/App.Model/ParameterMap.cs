namespace Welrodex.App.Model;

/// <summary>Which Property (of this flow, or of the related flow at WorkflowUrl) fills a parameter of a called transition.</summary>
public class ParameterMap
{
    public Property ExternalParameter { get; set; }
    public Property Property { get; set; }
    /// <summary>None means this flow.</summary>
    public string WorkflowUrl { get; set; }
}
