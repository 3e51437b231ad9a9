using Welrodex.Model;

namespace Welrodex.App.Model.Services;

/// <summary>The contract standards each chain offers and the chains a workflow can go to.</summary>
public partial class MetadataService
{
    /// <summary>Always implemented; shown as a fixed entry of the standards chooser.</summary>
    private static readonly InterfaceDefinition Ownable = new("Ownable", "Ownable", "Ownable");

    private static readonly InterfaceDefinition[] EvmInterfaces =
    {
        new("ERC721", "ERC721 (NFT)", "ERC721"),
        new("NonTransferrableERC721", "Non-transferable ERC721 (soul-bound NFT)", "Non-transferable ERC721"),
        new("ERC404", "ERC404 (fractional NFT)", "ERC404"),
    };

    private static readonly InterfaceDefinition[] NearInterfaces =
    {
        new("NEP171", "NEP171 (NFT)", "NEP171"),
        new("JavascriptSDK", "JavaScript SDK contract", "JavaScript SDK"),
    };

    /// <summary>The chains that have a flow to deploy to.</summary>
    private static readonly Blockchain[] DeployableChains =
    {
        Blockchain.NEAR, Blockchain.Polygon, Blockchain.Aurora, Blockchain.Taraxa, Blockchain.Redbelly, Blockchain.Ethereum,
        Blockchain.Scroll, Blockchain.Avalanche, Blockchain.Evmos, Blockchain.Base, Blockchain.BTTC, Blockchain.Binance
    };

    /// <summary>The standards selectable on a chain.</summary>
    public IEnumerable<InterfaceDefinition> GetInterfaces(Blockchain chain, IList<string> dependencies) =>
        !DeployableChains.Contains(chain) ? Enumerable.Empty<InterfaceDefinition>()
        : chain == Blockchain.NEAR ? NearInterfaces
        : EvmInterfaces;

    /// <summary>The standards the workflow implements on its chain: Ownable and the selected ones.</summary>
    public ICollection<InterfaceDefinition> GetApplicableInterfaces(Workflow workflow, WorkflowMetadata metadata) =>
        new[] { Ownable }
            .Concat(GetInterfaces(metadata.SelectedChain, workflow.Dependencies).Where(x => workflow.Interfaces.Contains(x.ItemId)))
            .ToList();

    /// <summary>The chains offering every standard the workflow selected.</summary>
    public IEnumerable<Blockchain> GetSupportedChainsFor(Workflow workflow) =>
        DeployableChains.Where(chain => workflow.Interfaces.All(i => GetInterfaces(chain, workflow.Dependencies).Any(x => x.ItemId == i)));
}
