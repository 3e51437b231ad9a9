namespace Welrodex.App.Model.Services;

/// <summary>
/// The fixed lists the editors offer: standard properties, icons and transition events.
/// The chains/interfaces part is in MetadataService.Chains.cs, the dapp/token part in MetadataService.Group.cs.
/// </summary>
public partial class MetadataService
{
    /// <summary>The standard properties, in display order; the read-only ones every workflow has.</summary>
    public IEnumerable<PropertyDefinition> GetPropertyDefinitions()
    {
        yield return new PropertyDefinition { Name = "Id", Description = "The number of the item", Type = PropertyType.Integer, IsReadOnly = true };
        yield return new PropertyDefinition { Name = "Name", Description = "The name of the item", Type = PropertyType.Text };
        yield return new PropertyDefinition { Name = "Description", Description = "A longer text about the item", Type = PropertyType.UnlimitedText };
        yield return new PropertyDefinition { Name = "Price", Description = "The price of the item", Type = PropertyType.Money };
        yield return new PropertyDefinition { Name = "Image", Description = "A picture of the item", Type = PropertyType.Image };
    }

    /// <summary>The icons of workflows; the first is the default of a new one.</summary>
    public IEnumerable<WorkflowIcon> GetIcons()
    {
        yield return new WorkflowIcon("document", "Document");
        yield return new WorkflowIcon("box", "Box");
        yield return new WorkflowIcon("money", "Money");
        yield return new WorkflowIcon("ticket", "Ticket");
        yield return new WorkflowIcon("user", "User");
        yield return new WorkflowIcon("house", "House");
        yield return new WorkflowIcon("car", "Car");
        yield return new WorkflowIcon("star", "Star");
    }

    /// <summary>New events of each type a transition can raise.</summary>
    public IEnumerable<TransitionEvent> GetEventTypes()
    {
        yield return new IssueInvoiceTransitionEvent();
    }
}
