namespace Welrodex.App.Model;

/// <summary>The caller's address, passed to a call of another flow.</summary>
public class CallerAddressProperty : AddressProperty
{
    public CallerAddressProperty() => Name = ":caller";
}
