namespace Welrodex.App.Model;

/// <summary>A payment made by a transition: ValueProperty to AddressProperty.</summary>
public class Payment
{
    public PaymentFundsOrigin FundsOrigin { get; set; }
    public MoneyProperty ValueProperty { get; set; }
    /// <summary>The recipient.</summary>
    public AddressProperty AddressProperty { get; set; }
    /// <summary>The payer, when FundsOrigin is Address.</summary>
    public AddressProperty FromAddressProperty { get; set; }
}
