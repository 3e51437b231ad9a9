namespace Welrodex.App.Model;

/// <summary>A deployment of a workflow: the metadata as it was deployed (spec, chain, kind, address).</summary>
public class WorkflowDeployment : WorkflowMetadata
{
}
