using System.Text.Json.Serialization;
using Welrodex.Model;

namespace Welrodex.App.Model;

/// <summary>A contract of a user: a workflow or a token.</summary>
public class ContractMetadata : AccountMetadata
{
    /// <summary>The object (contract) name; the Solidity class is Object.ToMemberCase(false) + "Workflow".</summary>
    public string Object { get; set; }
    public string Symbol { get; set; }
    /// <summary>The slug used in routes.</summary>
    public string Url { get; set; }
    public string Abi { get; set; }
    /// <summary>The owner's user id.</summary>
    public string User { get; set; }
    public bool IsDeployed { get; set; }
    public DateTimeOffset? DeployedAt { get; set; }
    /// <summary>Another user may claim it (transfer).</summary>
    public bool IsClaimable { get; set; }

    /// <summary>Raised by StateHasChanged after an edit.</summary>
    public event Action OnUpdate;

    public void StateHasChanged() => OnUpdate?.Invoke();
}
