using Welrodex.Model;

namespace Welrodex.App.Model.Validators;

/// <summary>Checks that the selected standards go together and that the workflow has what they need.</summary>
public class InterfacesValidator
{
    private static readonly string[] Nfts = { "ERC721", "NonTransferrableERC721", "ERC404", "NEP171" };

    private readonly Workflow _workflow;
    private readonly BlockchainKind _kind;

    public InterfacesValidator(Workflow workflow, BlockchainKind kind)
    {
        _workflow = workflow;
        _kind = kind;
    }

    public bool Validate(out List<string> issues)
    {
        issues = new List<string>();
        var nfts = _workflow.Interfaces.Where(Nfts.Contains).ToList();
        if (nfts.Count > 1)
            issues.Add($"Choose one of {string.Join(", ", nfts)}.");
        // The owner of an NFT is the owner of the state its object is in.
        if (nfts.Any() && !_workflow.States.Any(s => s.Owner != null))
            issues.Add($"{nfts.First()} needs an owner in at least one state.");
        return !issues.Any();
    }
}
