namespace Welrodex.App.Model.Helpers;

/// <summary>A parsed formula: an element (Text) or a composition of elements. The type name styles its bubble.</summary>
public abstract class ConditionBase
{
    public string Text { get; protected set; }

    /// <summary>The elements in written order.</summary>
    public virtual IEnumerable<ConditionBase> ToListRecursive()
    {
        yield return this;
    }

    /// <summary>The formula as text: its elements separated by single spaces.</summary>
    public string Print(ConditionPrintStrategy strategy, Workflow workflow, IList<Workflow> related) =>
        string.Join(" ", ToListRecursive().Select(x => x.Text));
}
