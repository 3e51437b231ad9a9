namespace Welrodex.App.Model.Helpers;

/// <summary>What a cell of a diagram shows.</summary>
public enum SectorType
{
    State,
    Transition,
    Item,
    Image,
    End
}
