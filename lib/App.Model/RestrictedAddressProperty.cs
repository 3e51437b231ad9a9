namespace Welrodex.App.Model;

/// <summary>A list of addresses allowed to call, added to by "add&lt;Name&gt;".</summary>
public class RestrictedAddressProperty : AddressProperty
{
}
