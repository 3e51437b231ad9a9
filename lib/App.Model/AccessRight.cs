using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>Who may call a transition; a role is also set if not yet set.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(OpenAccessRight), "Open")]
[JsonDerivedType(typeof(OwnerAccessRight), "Owner")]
[JsonDerivedType(typeof(RestrictedAccessRight), "Restricted")]
[JsonDerivedType(typeof(MultipleAddressAccessRight), "MultipleAddress")]
[JsonDerivedType(typeof(WorkflowAccessRight), "Workflow")]
[JsonDerivedType(typeof(InternalAccessRight), "Internal")]
public abstract class AccessRight
{
}

/// <summary>Anyone.</summary>
public class OpenAccessRight : AccessRight
{
}

/// <summary>The contract owner.</summary>
public class OwnerAccessRight : AccessRight
{
}

/// <summary>The user in Address (set by this call if not yet set).</summary>
public class RestrictedAccessRight : AccessRight
{
    public AddressProperty Address { get; set; }
}

/// <summary>Any user of the Addresses ("has any role").</summary>
public class MultipleAddressAccessRight : AccessRight
{
    public IList<AddressProperty> Addresses { get; set; } = new List<AddressProperty>();
}

/// <summary>The contract of the flow at FlowUrl.</summary>
public class WorkflowAccessRight : AccessRight
{
    public string FlowUrl { get; set; }
}

/// <summary>Only the workflow itself.</summary>
public class InternalAccessRight : AccessRight
{
}
