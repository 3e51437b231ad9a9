using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A page parameter and where its value comes from when the page opens.</summary>
public class PageProperty
{
    private Workflow _workflow;

    public string Name { get; set; }
    public PagePropertyType Type { get; set; }

    /// <summary>Url of <see cref="Workflow"/>; persisted, the workflow is linked again on load.</summary>
    public string WorkflowUrl { get; set; }

    [JsonIgnore]
    public Workflow Workflow
    {
        get => _workflow;
        set
        {
            _workflow = value;
            WorkflowUrl = value?.Url;
        }
    }

    /// <summary>Contract method that reads the value (Type Workflow).</summary>
    public string Method { get; set; }

    public List<PagePropertyParameter> Parameters { get; set; } = new();

    /// <summary>Property whose value is copied (Type Other).</summary>
    public string OtherPropertyName { get; set; }

    [JsonIgnore]
    public bool IsValid => !string.IsNullOrWhiteSpace(Name) && Type switch
    {
        PagePropertyType.Workflow => WorkflowUrl != null && !string.IsNullOrWhiteSpace(Method),
        PagePropertyType.Other => !string.IsNullOrWhiteSpace(OtherPropertyName),
        _ => true
    };
}
