namespace Welrodex.App.Model;

/// <summary>What the contract generated for a workflow or token offers to its readers.</summary>
public class WorkflowFeatures
{
    public WorkflowFeatures()
    {
    }

    public WorkflowFeatures(ContractMetadata contract)
    {
    }

    /// <summary>Items can be filtered to those of the caller.</summary>
    public bool SupportsOnlyMine { get; set; } = true;

    /// <summary>Items can be read page by page.</summary>
    public bool SupportsPagination { get; set; } = true;
}
