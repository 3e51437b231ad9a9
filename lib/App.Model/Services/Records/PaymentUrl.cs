namespace Welrodex.App.Model.Services.Records;

/// <summary>Where to pay, and the payment session to verify afterwards.</summary>
public class PaymentUrl
{
    public string Url { get; set; }
    public string SessionId { get; set; }
}
