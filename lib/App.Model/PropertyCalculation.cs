namespace Welrodex.App.Model;

/// <summary>A formula (Condition) computing Property: a validation (Boolean), a calculation or a call condition.</summary>
public class PropertyCalculation : IHaveCalculation
{
    public Property Property { get; set; }
    public string Condition { get; set; }
}
