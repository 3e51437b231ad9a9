/*
 * Implements IFlow for NEAR by calling functions on a JavaScript MyLib object through IJSRuntime,
 * resolving the network from the metadata's island for the wallet's kind and the contract address
 * from the metadata. Reads get JSON strings back, which Newtonsoft turns into WorkflowItem objects
 * that are then linked to the caller's Workflow. Writes send a parameter dictionary that
 * FillParameters builds, keyed by member-case property names. To deploy, it prints contract source
 * through ServiceClient and picks the JavaScript or As path by whether the deserialized workflow
 * lists the JavascriptSDK interface. It then compiles that source at a compiler endpoint and
 * deploys the wasm through MyLib, with a spinner showing progress.
 */
using System.Collections.Concurrent;
using System.Numerics;
using Flurl.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Welrodex.App.Model;
using Welrodex.App.Model.Services.Records;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Model;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Services.Flow;

public class NearFlow : IFlow
{
    /// <summary>
    /// Resolves the network value that each MyLib data and deployment call receives as its first
    /// argument.
    /// </summary>
    private readonly NetworkService _networkService;
    /// <summary>
    /// Prints contract source, both for Print and as input to the compile requests.
    /// </summary>
    private readonly ServiceClient _serviceClient;

    public NearFlow(IJSRuntime jsRuntime, NavigationManager navigationManager, NetworkService networkService,
        ServiceClient serviceClient)
    {
        _networkService = networkService;
        _serviceClient = serviceClient;
        JsRuntime = jsRuntime;
        NavigationManager = navigationManager;
    }

    public IJSRuntime JsRuntime { get; }
    public NavigationManager NavigationManager { get; }


    /// <summary>
    /// Calls MyLib.GetLatest with the fixed argument 16 and the contract address twice. A reported
    /// error throws, and so does a blank items string, so this method never returns an empty list
    /// from a blank reply.
    /// </summary>
    public async Task<IList<WorkflowItem>> GetLatest(IWallet wallet, WorkflowMetadata workflowMetadata,
        Workflow workflow)
    {
        var response = await JsRuntime.InvokeAsync<GetLatestResponse>("MyLib.GetLatest",
            _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)), 16,
            workflowMetadata.GetAddress(wallet.Kind), workflowMetadata.GetAddress(wallet.Kind));
        if (response.error != null) throw new Exception(response.error);
        if (!string.IsNullOrWhiteSpace(response.items))
        {
            var workflowItems = JsonConvert.DeserializeObject<WorkflowItem[]>(response.items).ToList();
            foreach (var workflowItem in workflowItems)
            {
                // Decoded items carry no Workflow, so each one is re-linked to the caller's
                // workflow.
                workflowItem.Workflow = workflow;
            }

            return workflowItems;
        }
        throw new Exception("No items retrieved");
    }

    /// <summary>
    /// Pages through items 50 at a time, starting at cursor 1, and accumulates every page. The loop
    /// ends only when GetPage returns an empty list. A blank items string makes GetPage throw
    /// instead, and that exception ends the loop.
    /// </summary>
    public async Task<IList<WorkflowItem>> GetAll(IWallet wallet, WorkflowMetadata workflowMetadata,
        Workflow workflow, bool onlyUserOwned)
    {
        var workflowItems = new List<WorkflowItem>();
        var cursor = 1L;
        while (true)
        {
            var result = await GetPage(wallet, workflowMetadata, workflow, cursor, 50, onlyUserOwned);
            workflowItems.AddRange(result);
            if (!result.Any())
            {
                break;
            }

            // The next cursor is the last item's id plus one: a page ending with id 50 makes the
            // next request start at 51. An id that is not numeric makes long.Parse throw.
            cursor = long.Parse(result.Last().GetString("id")) + 1;
        }

        return workflowItems;
    }

    /// <summary>
    /// Requests howMany items from cursor onward, passing onlyMine and the logged-in username
    /// through to MyLib.GetPage. Null entries in the decoded array are dropped before each item is
    /// linked to workflow, so a page of nulls becomes an empty list.
    /// </summary>
    public async Task<IList<WorkflowItem>> GetPage(IWallet wallet, WorkflowMetadata workflowMetadata,
        Workflow workflow, long cursor, long howMany,
        bool onlyMine)
    {
        var response = await JsRuntime.InvokeAsync<GetLatestResponse>("MyLib.GetPage",
            _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)), cursor, howMany, onlyMine,
            workflowMetadata.GetAddress(wallet.Kind), wallet.LoggedInUsername);

        if (response.error != null) throw new Exception(response.error);

        if (!string.IsNullOrWhiteSpace(response.items))
        {
            var workflowItems = JsonConvert.DeserializeObject<WorkflowItem[]>(response.items).Where(x => x != null)
                .ToList();

            foreach (var workflowItem in workflowItems)
            {
                workflowItem.Workflow = workflow;
            }

            return workflowItems;
        }

        throw new Exception("No items retrieved");
    }

    /// <summary>
    /// Invokes a contract method named "add" followed by the property name converted with
    /// ToMemberCase(false). It sends a single "address" argument holding the property value and
    /// passes account through. Any returned item is ignored, and only an error string throws.
    /// </summary>
    public async Task AddRestrictedAddress(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow,
        string account, RestrictedAddressProperty property)
    {
        var parameters = new Dictionary<string, object>();
        parameters.Add("address", property.Value);

        var response = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.RunMethod",
            _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)),
            workflowMetadata.GetAddress(wallet.Kind), account, "add" + property.Name.ToMemberCase(false), parameters
        );
        if (response.error != null) throw new Exception(response.error);
    }

    /// <summary>
    /// Runs a transition on an item and returns the item decoded from the reply. A reply with no
    /// error but a blank item throws.
    /// </summary>
    public async Task<WorkflowItem> RunMethod(IWallet wallet, WorkflowMetadata workflowMetadata,
        Workflow workflow, string account,
        BigInteger? id, Transition transition,
        string transactionKey)
    {
        var parameters = new Dictionary<string, object>();
        // The id is sent only when the transition has a FromState, so a transition with no
        // starting state goes out without an id.
        if (transition.FromState != null)
        {
            parameters.Add("id", id.ToString());
        }

        // Only payments whose funds come In are attached. For two In payments, MoneyProperty.Sum
        // of their values becomes the deposit, and Out payments are left out. With no In payments
        // the deposit is null.
        var payments = transition.Payment.Where(x => x.FundsOrigin == PaymentFundsOrigin.In).ToList();
        var paymentAmount = MoneyProperty.Sum(payments.Select(p => p.ValueProperty));
        string attachedDeposit = payments.Any() ? paymentAmount : null;

        // Transition properties go into the same dictionary after "id". Because Dictionary.Add
        // throws on a duplicate key, a property whose member-case name is "id" fails here.
        FillParameters(transition.Properties, parameters);
        var response = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.RunMethod",
            _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)),
            workflowMetadata.GetAddress(wallet.Kind), account, transition.Name.ToMemberCase(), parameters, transactionKey,
            attachedDeposit);
        if (response.error != null) throw new Exception(response.error);
        if (!string.IsNullOrWhiteSpace(response.item))
        {
            // DeserializeAnonymousType only uses the template instance for its type. The Workflow
            // is therefore set again on the decoded item.
            var workflowItem = JsonConvert.DeserializeAnonymousType(response.item,
                new WorkflowItem(workflow));
            workflowItem.Workflow = workflow;
            return workflowItem;
        }

        throw new Exception("No Item returned");
    }

    /// <summary>
    /// Calls a contract method by name with arguments built by FillParameters, passing the
    /// logged-in username as the account and null for the transaction key and deposit. It returns
    /// the raw item string, which may be null or blank without throwing.
    /// </summary>
    public async Task<string> RunMethod(IWallet wallet, ContractMetadata workflowMetadata,
        string method,
        IList<Property> methodParams,
        bool isUpdate)
    {
        // The name "owner" is answered locally with the contract address, and no bridge call is
        // made.
        if (method == "owner")
            return workflowMetadata.GetAddress(wallet.Kind);

        var parameters = new Dictionary<string, object>();
        FillParameters(methodParams, parameters);

        var response = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.RunMethod",
            _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)),
            workflowMetadata.GetAddress(wallet.Kind), wallet.LoggedInUsername, method, parameters, null, null
        );
        if (response.error != null) throw new Exception(response.error);
        return response.item;
    }


    public Task<AccountVerification?> GetVerifiedAccount(string payload, IWallet wallet)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// An id of 0 returns a placeholder item linked to workflow, with its dynamic id set to 0, and
    /// makes no bridge call. Any other id is sent to MyLib.GetItem as a decimal string together
    /// with the contract address twice, and a blank reply throws.
    /// </summary>
    public async Task<WorkflowItem?> LoadItem(IWallet wallet, WorkflowMetadata workflowMetadata,
        Workflow workflow, BigInteger id)
    {
        if (id == 0)
        {
            var emptyItem = new WorkflowItem { Workflow = workflow };
            ((dynamic)emptyItem).id = 0;
            return emptyItem;
        }

        var response = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.GetItem",
            _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)), id.ToString(),
            workflowMetadata.GetAddress(wallet.Kind), workflowMetadata.GetAddress(wallet.Kind)
        );
        if (response.error != null) throw new Exception(response.error);
        if (!string.IsNullOrWhiteSpace(response.item))
        {
            var workflowItem = JsonConvert.DeserializeAnonymousType(response.item,
                new WorkflowItem(workflow));
            workflowItem.Workflow = workflow;
            return workflowItem;
        }

        throw new Exception("No Item returned");
    }


    public Task<IList<HistoryItem>> GetHistory(IWallet wallet, WorkflowMetadata workflowMetadata,
        Workflow workflow, BigInteger id, string island = null, string kind = null, string deploymentId = null)
    {
        return Task.FromResult<IList<HistoryItem>>(new List<HistoryItem> { });
    }

    /// <summary>
    /// Static, so every NearFlow instance shares it. It is keyed by account, and
    /// ConcurrentDictionary lets concurrent calls read it without locking.
    /// </summary>
    private static IDictionary<string, WorkflowProfile> _cachedProfiles = new ConcurrentDictionary<string, WorkflowProfile>();

    public async Task<IList<WorkflowProfile>> GetProfiles(IWallet wallet,
        WorkflowMetadata workflow, params string[] accounts)
    {
        var workflowProfiles = new List<WorkflowProfile>();
        List<string> notYetLoadedProfiles = new();

        foreach (var account in accounts)
        {
            if (_cachedProfiles.TryGetValue(account, out var workflowProfile))
            {
                workflowProfiles.Add(workflowProfile);
            }
            else
            {
                notYetLoadedProfiles.Add(account);
            }
        }

        if (!notYetLoadedProfiles.Any())
        {
            return workflowProfiles;
        }

        var network = _networkService.GetNetwork(workflow.GetIsland(wallet.Kind));
        var response = await JsRuntime.InvokeAsync<GetProfileResponse>("MyLib.GetProfilesNear",
            network, notYetLoadedProfiles.Select(x => x + "/profile/**"));

        // On error the spinner is hidden with the message, and only the profiles gathered from the
        // dictionary are returned.
        if (!string.IsNullOrWhiteSpace(response.error))
        {
            await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", response.error, false);
            return workflowProfiles;
        }

        // Each fetched profile takes its image from GetUrl, which prefers an explicit url over the
        // IPFS gateway address, and takes its profile link from the network.
        return response.profiles?.Select(x => new WorkflowProfile
        {
            Image = x.image?.GetUrl(),
            Name = x.name,
            Wallet = x.wallet,
            Url = network.GetProfileUrl(x.wallet)
        }).ToList();
    }

    /// <summary>
    /// Only workflow metadata can be printed. Its spec is deserialized with its features, and the
    /// JavascriptSDK interface picks PrintNear over PrintNearAs. Any other contract type throws
    /// NotImplementedException.
    /// </summary>
    public async Task<string> Print(ContractMetadata contract, bool flatten = true)
    {
        if (contract is WorkflowMetadata workflowMetadata)
        {
            var deserializedWorkflow =
                new WorkflowSerializer().Deserialize(workflowMetadata.Spec, workflowMetadata.Features);
            if (deserializedWorkflow.Interfaces.Contains("JavascriptSDK"))
            {
                return await PrintJs(workflowMetadata);
            }
            return await PrintAs(workflowMetadata);
        }

        throw new NotImplementedException("Token generation not implemented on NEAR blockchain.");
    }

    public async Task<string> PrintJs(WorkflowMetadata workflowMetadata)
    {
        return await _serviceClient.PrintNear(workflowMetadata);
    }

    public async Task<string> PrintAs(WorkflowMetadata workflowMetadata)
    {
        return await _serviceClient.PrintNearAs(workflowMetadata);
    }

    public async Task<CompilationResult?> CompileAndDeploy(IWallet wallet, ContractMetadata metadata,
        AuthenticationStateProvider authenticationStateProvider, bool asUpgradeable)
    {
        // Uses the same dispatch as Print: JavascriptSDK workflows go to the JS path and other
        // workflows to the As path. Non-workflow metadata throws before any spinner is shown.
        if (metadata is WorkflowMetadata workflowMetadata)
        {
            var deserializedWorkflow =
                new WorkflowSerializer().Deserialize(workflowMetadata.Spec, workflowMetadata.Features);
            if (deserializedWorkflow.Interfaces.Contains("JavascriptSDK"))
            {
                return await CompileAndDeployJs(wallet, workflowMetadata, authenticationStateProvider);
            }
            return await CompileAndDeployAs(wallet, workflowMetadata, authenticationStateProvider);
        }

        throw new NotImplementedException("Tokens/coins not implemented for NEAR blockchain yet.");
    }

    /// <summary>
    /// Shows a spinner and requires an authenticated user. It posts the printed source as a single
    /// main.ts file to the compile endpoint, then deploys the returned wasm through
    /// MyLib.DeployContractFromWasm at the metadata's address. Any failure, including the log-in
    /// check, is caught, hides the spinner with the exception message, and yields a null result.
    /// </summary>
    public async Task<CompilationResult?> CompileAndDeployJs(IWallet wallet, WorkflowMetadata metadata,
        AuthenticationStateProvider authenticationStateProvider)
    {
        try
        {
            await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Compiling and deploying to " + metadata?.SelectedBlockchainKind.ToString().ToLower());
            if (!(await authenticationStateProvider.Authenticate()).IsAuthenticated)
                throw new Exception("Please log-in to use Welrodex compiler service or configure a local compiler");

            // The request waits up to 200 seconds, and a timeout throws into the catch below.
            var compileResponse = await CompilerEndpoints.NearJsCompile
                .WithTimeout(TimeSpan.FromSeconds(200))
                .PostJsonAsync(new CompileRequest
                {
                    Files = new Dictionary<string, string>
                    {
                        { "main.ts", await _serviceClient.PrintNear(metadata) }
                    }
                }).ReceiveJson<CompileResponse>();

            var contractName = await JsRuntime.InvokeAsync<string>("MyLib.DeployContractFromWasm", _networkService.GetNetwork(metadata.GetIsland(wallet.Kind)),
                metadata.GetAddress(wallet.Kind), compileResponse.WasmContract);
            await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", "Done!", true);
            return new CompilationResult
            {
                ContractAddress = contractName
            };
        }
        catch (Exception ex)
        {
            await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", ex.Message, false);
            return null;
        }
    }

    /// <summary>
    /// Follows the JS path's steps but sends the PrintAs output as AsContract. The dynamic reply's
    /// error and data fields are read as strings, so fields that are missing or not strings become
    /// null.
    /// </summary>
    public async Task<CompilationResult?> CompileAndDeployAs(IWallet wallet, WorkflowMetadata metadata,
        AuthenticationStateProvider authenticationStateProvider)
    {
        try
        {
            await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Compiling and deploying to " + metadata?.SelectedBlockchainKind.ToString().ToLower());
            if (!(await authenticationStateProvider.Authenticate()).IsAuthenticated)
                throw new Exception("Please log-in to use Welrodex compiler service or configure a local compiler");

            var printAs = await PrintAs(metadata);
            dynamic response = await CompilerEndpoints.AsCompile
                .WithTimeout(TimeSpan.FromSeconds(200)).PostJsonAsync(
                    new
                    {
                        AsContract = printAs
                    }
                ).ReceiveJson();
            var error = response.error as string;
            var wasm = response.data as string;
            // A non-empty compiler error is reported through an alert that is not awaited, and
            // null is returned before any deploy.
            if (!string.IsNullOrEmpty(error))
            {
                _ = JsRuntime.InvokeVoidAsync("alert", "Error! " + error);
                return null;
            }

            // The data string goes to MyLib.DeployContractFromJson, and the name it returns
            // becomes the contract address.
            var contractName = await JsRuntime.InvokeAsync<string>("MyLib.DeployContractFromJson", _networkService.GetNetwork(metadata.GetIsland(wallet.Kind)),
                metadata.GetAddress(wallet.Kind), wasm);
            await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", "Done!", true);
            return new CompilationResult
            {
                ContractAddress = contractName
            };
        }
        catch (Exception ex)
        {
            await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", ex.Message, false);
            return null;
        }
    }


    /// <summary>
    /// Converts each property into a bridge argument keyed by its member-case name. Float, string
    /// and date values pass as raw text, empty if null. Integers pass as decimal strings,
    /// timestamps as seconds in decimal, other numeric properties as a parsed long, and booleans as
    /// bool. Properties of any other type are skipped. Cases are tested in order, so a type that
    /// matches more than one takes the first.
    /// </summary>
    private static void FillParameters(IList<Property> properties, Dictionary<string, object> parameters)
    {
        foreach (var p in properties)
        {
            var memberCase = p.Name.ToMemberCase();
            switch (p)
            {
                case FloatProperty:
                case StringProperty:
                case DateProperty:
                    parameters.Add(memberCase, p.Value ?? string.Empty);
                    break;
                case IntegerProperty intProp:
                    parameters.Add(memberCase, intProp.IntValue.ToString());
                    break;
                case TimestampProperty time:
                    parameters.Add(memberCase, time.GetSeconds().ToString());
                    break;
                case NumericProperty:
                    // A null value parses as "0" and sends 0. A value with a fraction or one
                    // outside the long range makes long.Parse throw.
                    parameters.Add(memberCase, long.Parse(p.Value ?? 0.ToString()));
                    break;
                case BooleanProperty boolProp:
                    parameters.Add(memberCase, boolProp.BoolValue);
                    break;
            }
        }
    }
}
