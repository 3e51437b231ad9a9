namespace Welrodex.App.Model;

/// <summary>How the items of a workflow are listed.</summary>
public enum FlowLayout
{
    List,
    Grid
}
