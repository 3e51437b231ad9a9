using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>The stored document of a workflow: its details and its spec (the serialized Workflow).</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(WorkflowMetadata), "WorkflowMetadata")]
[JsonDerivedType(typeof(WorkflowDeployment), "WorkflowDeployment")]
public class WorkflowMetadata : ContractMetadata
{
    /// <summary>The display name; the Url is made from it.</summary>
    public string Project { get; set; }
    /// <summary>Markdown.</summary>
    public string Description { get; set; }
    /// <summary>The icon key (WorkflowIcon.Icon).</summary>
    public string Image { get; set; }
    /// <summary>The workflow in the spec format of WorkflowSerializer.</summary>
    public string Spec { get; set; }
    /// <summary>The spec as it was audited; set means "this workflow is audited".</summary>
    public string AuditedSpec { get; set; }
    /// <summary>The blob id of the audit report.</summary>
    public string AuditReport { get; set; }
    public string ClaimedFromUser { get; set; }
    /// <summary>A new workflow starts at its basics.</summary>
    public WorkflowEditStep EditStep { get; set; } = WorkflowEditStep.Basics;
    public IList<string> Tags { get; set; } = new List<string>();
    public FlowLayout Layout { get; set; }
    /// <summary>The price of a licence to clone it; none means free.</summary>
    public decimal? LicenseCost { get; set; }

    [JsonIgnore]
    public string TagsList => string.Join(", ", Tags);

    [JsonIgnore]
    public bool IsAudited => !string.IsNullOrWhiteSpace(AuditReport);

    [JsonIgnore]
    public WorkflowFeatures Features => new(this);

    /// <summary>Writes the details into the workflow, then the workflow into Spec.</summary>
    public void SyncToWorkflow(ref Workflow workflow)
    {
        workflow.ProjectName = Project;
        workflow.ObjectName = Object;
        workflow.Url = Url;
        Spec = new WorkflowSerializer().Serialize(workflow);
    }

    /// <summary>Takes the details from a workflow (an import or a copy) and stores it as Spec.</summary>
    public void SyncFromWorkflow(ref Workflow workflow)
    {
        Project = workflow.ProjectName;
        Object = workflow.ObjectName;
        Url = Project.GetUrl();
        workflow.Url = Url;
        Spec = new WorkflowSerializer().Serialize(workflow);
    }

    /// <summary>Replaces the workflow by a spec (e.g. made by the AI) and returns it.</summary>
    public Workflow UpdateFromSpec(string spec)
    {
        var workflow = new WorkflowSerializer().Deserialize(spec, Features);
        SyncToWorkflow(ref workflow);
        return workflow;
    }

    /// <summary>Makes this new workflow from a spec (e.g. made by the AI).</summary>
    public void NewFromSpec(string spec)
    {
        var workflow = new WorkflowSerializer().Deserialize(spec, Features);
        workflow.ProjectName += " " + Id.Substring(0, 8);
        SyncFromWorkflow(ref workflow);
    }
}
