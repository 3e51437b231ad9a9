/*
 * Contract for workflow operations run through a wallet: reading the latest or all items, loading
 * one item with its history and participant profiles, running transitions and restricting
 * addresses. A second group works on contract metadata instead: compiling and deploying, printing
 * source, calling a named method with properties and verifying an account from a payload.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using Welrodex.App.Model;
using Welrodex.App.Model.Services.Records;
using Welrodex.Lib.Services;

namespace Welrodex.Client.Lib.Services.Flow;

public interface IFlow
{
    Task<IList<WorkflowItem>> GetLatest(
        IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow);

    /// <summary>
    /// onlyUserOwned is passed with the wallet so results can be narrowed to the caller's own
    /// items.
    /// </summary>
    Task<IList<WorkflowItem>> GetAll(
        IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, bool onlyUserOwned);

    Task AddRestrictedAddress(
        IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, string account, RestrictedAddressProperty property);

    /// <summary>
    /// id is nullable, so this signature also accepts a transition with no item id.
    /// </summary>
    Task<WorkflowItem> RunMethod(
        IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, 
        string account, 
        BigInteger? id, 
        Transition transition, string transactionKey);

    Task<WorkflowItem> LoadItem(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, BigInteger id);

    /// <summary>
    /// island, kind and deploymentId are optional and default to null.
    /// </summary>
    Task<IList<HistoryItem>> GetHistory(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow,
        BigInteger id, string island = null, string kind = null, string deploymentId = null);

    Task<IList<WorkflowProfile>> GetProfiles(IWallet wallet, WorkflowMetadata workflow, params string[] accounts);
    
    Task<CompilationResult> CompileAndDeploy(IWallet wallet, ContractMetadata contract, AuthenticationStateProvider authenticationStateProvider, bool asUpgradeable);
    /// <summary>
    /// flatten defaults to true.
    /// </summary>
    Task<string> Print(ContractMetadata contract, bool flatten = true);
    Task<string> RunMethod(IWallet wallet, ContractMetadata workflowMetadata, string method, IList<Property> methodParams, bool isUpdate);
    Task<AccountVerification> GetVerifiedAccount(string payload, IWallet wallet);
}
