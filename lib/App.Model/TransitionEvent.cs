using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>Something a transition does besides changing state.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(IssueInvoiceTransitionEvent), "IssueInvoice")]
public abstract class TransitionEvent
{
}
