/*
 * Reports whether the workflow's payment currency can be used on the chain selected in its
 * metadata, collecting readable issues instead of stopping at the first. A native currency must be
 * among the network service's currencies for the selected chain and kind, matched by symbol. A
 * token is refused on NEAR. On any other chain it is refused while its address still parses as a
 * Guid.
 */
using Welrodex.Model;
using Welrodex.Model.Services;

namespace Welrodex.App.Model.Validators;

/// <summary>Checks that the workflow's payment currency exists on the chain chosen for it.</summary>
public class ChainCompatibilityValidator
{
    private readonly WorkflowMetadata _metadata;
    private readonly Workflow _workflow;
    private readonly NetworkService _networkService;

    public ChainCompatibilityValidator(WorkflowMetadata metadata, Workflow workflow, NetworkService networkService)
    {
        _metadata = metadata;
        _workflow = workflow;
        _networkService = networkService;
    }

    public bool Validate(out List<string> issues)
    {
        issues = new List<string>();
        var currency = _workflow?.Currency;
        // With no currency the workflow pays in the native one, so there is nothing to check. With
        // no metadata there is no chain to check against.
        if (currency == null || _metadata == null) return true;

        var chain = _metadata.SelectedChain.ToString();
        if (currency.IsNative)
        {
            if (!_networkService.GetCurrencies(_metadata.SelectedChain, _metadata.SelectedBlockchainKind).Any(x => x.Symbol == currency.Symbol))
                issues.Add($"Currency {currency.Name} ({currency.Symbol}) is not available on {chain}.");
        }
        else if (_metadata.SelectedChain == Blockchain.NEAR)
        {
            issues.Add($"Payments in token {currency.Name} are not supported on NEAR.");
        }
        else if (Guid.TryParse(currency.Address, out _))
        {
            // A token id stands in for the address until the token is deployed to this chain.
            issues.Add($"Token {currency.Name} is not deployed on {chain}. Deploy the token first.");
        }

        return !issues.Any();
    }
}
