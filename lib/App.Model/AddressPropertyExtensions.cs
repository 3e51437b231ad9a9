namespace Welrodex.App.Model;

public static class AddressPropertyExtensions
{
    /// <summary>The addresses, then the contract owner.</summary>
    public static IEnumerable<AddressProperty> WithOwnerAddress(this IEnumerable<AddressProperty> addresses) =>
        addresses.Append(new AddressProperty { Name = "contract owner" });

    /// <summary>The addresses, then the workflow (contract) and the contract owner.</summary>
    public static IEnumerable<AddressProperty> WithWorkflowAndOwnerAddress(this IEnumerable<AddressProperty> addresses) =>
        addresses.Append(new AddressProperty { Name = "workflow" }).WithOwnerAddress();
}
