namespace Welrodex.App.Model;

/// <summary>Issues an invoice of Amount in Currency for Article from From to To; InvoiceId optionally receives its id.</summary>
public class IssueInvoiceTransitionEvent : TransitionEvent
{
    public StringProperty Article { get; set; }
    public StringProperty Amount { get; set; }
    public StringProperty Currency { get; set; }
    public AddressProperty From { get; set; }
    public AddressProperty To { get; set; }
    public IntegerProperty InvoiceId { get; set; }
}
