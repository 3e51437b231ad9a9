/*
 * A wallet-address property: a string property whose constructor sets Type to Address; the JSON
 * attributes let it, RestrictedAddressProperty and CallerAddressProperty round-trip under their
 * own discriminators.
 */
using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A user (wallet address).</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(AddressProperty), "Address")]
[JsonDerivedType(typeof(RestrictedAddressProperty), "RestrictedAddress")]
[JsonDerivedType(typeof(CallerAddressProperty), "CallerAddress")]
public class AddressProperty : StringProperty
{
    public AddressProperty() => Type = PropertyType.Address;

    /// <summary>A short form for display: "0x1234...abcd".</summary>
    public static string FormatAddress(string address) => Welrodex.Model.WalletHelpers.FormatAddress(address, "...");
}
