using Welrodex.App.Model.Helpers;

namespace Welrodex.App.Model.Nodes;

/// <summary>No formula.</summary>
public class EmptyCondition : ConditionBase
{
    public EmptyCondition() => Text = string.Empty;

    public override IEnumerable<ConditionBase> ToListRecursive() => Enumerable.Empty<ConditionBase>();
}

/// <summary>A property of the workflow.</summary>
public class PropertyCondition : ConditionBase
{
    public PropertyCondition(Property property)
    {
        Property = property;
        Text = property.Name;
    }

    public Property Property { get; }
}

/// <summary>A property of a related flow: "&lt;ObjectName&gt; Flow &lt;Property&gt;".</summary>
public class RelatedPropertyCondition : ConditionBase
{
    public RelatedPropertyCondition(Workflow workflow, Property property)
    {
        Workflow = workflow;
        Property = property;
        Text = workflow.ObjectName + " Flow " + property.Name;
    }

    public Workflow Workflow { get; }
    public Property Property { get; }
}

/// <summary>A value known to the contract: contract owner, now, caller, count, workflow balance, random value, empty.</summary>
public class KeywordCondition : ConditionBase
{
    public KeywordCondition(string keyword) => Text = keyword;
}

/// <summary>A number, a quoted text, true or false.</summary>
public class ConstantCondition : ConditionBase
{
    public ConstantCondition(string value) => Text = value;
}

/// <summary>An operator: arithmetic, comparison, and/or/not or a parenthesis.</summary>
public class OperatorCondition : ConditionBase
{
    public OperatorCondition(string op) => Text = op;
}

/// <summary>Elements combined by operators.</summary>
public class CompositeCondition : ConditionBase
{
    public CompositeCondition(IList<ConditionBase> parts)
    {
        Parts = parts;
        Text = string.Join(" ", parts.Select(x => x.Text));
    }

    public IList<ConditionBase> Parts { get; }

    public override IEnumerable<ConditionBase> ToListRecursive() => Parts.SelectMany(x => x.ToListRecursive());
}
