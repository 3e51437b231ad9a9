using System.Text.Json.Serialization;
using Welrodex.Model;
using Welrodex.Model.Helpers;

namespace Welrodex.App.Model;

/// <summary>A dapp: workflows composed into pages of widgets, with its own theme.</summary>
public class WorkflowGroupMetadata : AccountMetadata
{
    public string Name { get; set; }
    public string Description { get; set; }

    /// <summary>Route segment (dapp/{Url}, compose/{Url}), derived from the name.</summary>
    public string Url => string.IsNullOrWhiteSpace(Name) ? null : MemberHelper.GetUrl(Name);

    /// <summary>Owner's user id; null for the standard groups.</summary>
    public string User { get; set; }

    /// <summary>IPFS CID of the logo.</summary>
    public string Logo { get; set; }

    public string TextColor { get; set; }
    public string BackgroundColor { get; set; }
    public string PrimaryColor { get; set; }
    public string SecondaryColor { get; set; }

    public ComposerEditStep EditStep { get; set; }
    public bool IsDeployed { get; set; }
    public DateTimeOffset? DeployedAt { get; set; }

    /// <summary>Shown in the gallery.</summary>
    public bool IsPublic { get; set; }

    public IList<string> Tags { get; set; } = new List<string>();

    /// <summary>Urls of the included workflows (persisted); the workflows themselves are filled in on load.</summary>
    public IList<string> Urls { get; set; } = new List<string>();

    [JsonIgnore]
    public List<(WorkflowMetadata, Workflow)> Workflows { get; } = new();

    public List<Page> Pages { get; set; } = new();

    /// <summary>Includes a workflow; called again on every load, so an included url is replaced, not repeated.</summary>
    public void Add(WorkflowMetadata metadata, Workflow workflow)
    {
        if (!Urls.Contains(metadata.Url))
            Urls.Add(metadata.Url);
        Workflows.RemoveAll(x => x.Item1.Url == metadata.Url);
        Workflows.Add((metadata, workflow));
    }

    public void Remove(string url)
    {
        Urls.Remove(url);
        Workflows.RemoveAll(x => x.Item1.Url == url);
    }
}
