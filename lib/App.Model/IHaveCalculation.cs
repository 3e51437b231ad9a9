namespace Welrodex.App.Model;

/// <summary>Something with a formula (Condition) the Intellisense edits.</summary>
public interface IHaveCalculation
{
    string Condition { get; set; }
}
