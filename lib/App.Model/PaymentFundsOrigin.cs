using System.ComponentModel;

namespace Welrodex.App.Model;

/// <summary>Where the money of a payment comes from; the description follows "from " in the editor.</summary>
public enum PaymentFundsOrigin
{
    /// <summary>Deposited by the caller with the transaction.</summary>
    [Description("transaction")] In,
    /// <summary>Taken from the caller's wallet by an approved allowance.</summary>
    [Description("wallet")] Out,
    /// <summary>Taken from the chosen address (FromAddressProperty).</summary>
    [Description("address")] Address,
    /// <summary>Only approves the allowance.</summary>
    [Description("allowance only")] SelfCallOnly
}
