namespace Welrodex.App.Model.Helpers;

/// <summary>How a condition is printed; Text is the form the user edits.</summary>
public enum ConditionPrintStrategy
{
    Text
}
