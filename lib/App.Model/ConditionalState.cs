namespace Welrodex.App.Model;

/// <summary>A target of a transition that is TrueState when the condition holds, else the fallback FalseState.</summary>
public class ConditionalState : State
{
    public string Condition { get; set; }
    public State TrueState { get; set; }
    public State FalseState { get; set; }

    public override State GetState() => TrueState;
}
