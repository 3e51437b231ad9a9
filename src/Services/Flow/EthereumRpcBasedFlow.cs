/*
 * Implements IFlow for EVM chains by calling the MyLib JavaScript functions with the network found
 * for the wallet's kind, the contract ABI and its address. Reads go through GetLatest, through
 * GetAll with its paging GetPage, and through LoadItem. Writes go through the two RunMethod
 * overloads, which turn properties into a parameter dictionary via FillDictionary. The transition
 * overload first settles token payments by reading each token's decimals and approving the
 * contract to spend them, and it sends native coin as the call's deposit. Script error texts pass
 * through ProcessError, which throws a readable message for any non-empty error; CompileAndDeploy
 * prints the Solidity source, compiles it remotely and deploys the bytecode.
 */
using Blazored.LocalStorage;
using Flurl.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using System.Numerics;
using System.Text.Json;
using System.Text.RegularExpressions;
using Welrodex.App.Model;
using Welrodex.App.Model.Services.Records;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Lib.Shared.Blockchain;
using Welrodex.Lib.Shared.Blockchain.EthereumRpcBasedWallet;
using Welrodex.Model;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Services.Flow
{
    public abstract partial class EthereumRpcBasedFlow : IFlow
    {
        private readonly NetworkService _networkService;
        private readonly ServiceClient _serviceClient;
        private readonly ILogger _log;
        private readonly WalletUpdateHandler _walletUpdateHandler;
        /// <summary>
        /// These capture the quoted value after the "hash", "from" and "sender" keys of an error
        /// text; ProcessError uses them for the explorer link and for the unfunded address.
        /// </summary>
        private Regex _hashMatchRegex = new Regex("\"hash\":\\s*\"([^\"]*)\"", RegexOptions.Compiled);
        private Regex _fromMatchRegex = new Regex("\"from\":\\s*\"([^\"]*)\"", RegexOptions.Compiled);
        private Regex _senderMatchRegex = new Regex("\"sender\":\\s*\"([^\"]*)\"", RegexOptions.Compiled);
        /// <summary>
        /// Takes the text between "Details:" and "Version:" that follows "Request body:";
        /// Singleline lets the match span line breaks.
        /// </summary>
        private Regex _contractValidationErrorRegex = new Regex("Request body:.*Details:(.*)Version:", RegexOptions.Compiled | RegexOptions.Singleline);

        protected EthereumRpcBasedFlow(IJSRuntime jsRuntime, NavigationManager navigationManager, NetworkService networkService, ServiceClient serviceClient, ILogger log, WalletUpdateHandler walletUpdateHandler)
        {
            _networkService = networkService;
            _serviceClient = serviceClient;
            _log = log;
            _walletUpdateHandler = walletUpdateHandler;
            JsRuntime = jsRuntime;
            NavigationManager = navigationManager;
        }

        public IJSRuntime JsRuntime { get; }
        public NavigationManager NavigationManager { get; }


        public async Task<IList<WorkflowItem>> GetLatest(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow)
        {
            var res = await JsRuntime.InvokeAsync<GetLatestResponse>("MyLib.GetLatestEthereum", _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)), workflowMetadata.Abi, workflowMetadata.GetAddress(wallet.Kind), 16);

            // A script error is rethrown, and a blank items string throws too; items whose id is
            // "0" are dropped.
            if (res.error != null)
            {
                throw new Exception(res.error);
            }

            if (!string.IsNullOrWhiteSpace(res.items))
            {
                var items = JsonConvert.DeserializeObject<WorkflowItem[]>(res.items).Where(x => x.GetString("id") != 0.ToString()).ToList();
                foreach (var item in items)
                {
                    item.Workflow = workflow;
                }
                return items;
            }
            else
            {
                throw new Exception("No items retrieved");
            }
        }

        public async Task<IList<WorkflowItem>> GetAll(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, bool onlyUserOwned)
        {
            var all = new List<WorkflowItem>();

            // The contract's count call decides where paging starts; an unparsable or missing
            // answer gives 1.
            var count = await RunMethod(wallet, workflowMetadata, "count", new List<Property>(), false);
            var cursor = (BigInteger.TryParse(count, out var parsedCount)) ? parsedCount : BigInteger.One;
            // Starting 49 below the count lets the first page of 50 reach it, e.g. a count of 120
            // starts the cursor at 71; counts below 50 start at 1.
            cursor -= BigInteger.Parse("49");
            if (cursor < BigInteger.One)
            {
                cursor = BigInteger.One;
            }

            while (true)
            {
                var items = await GetPage(wallet, workflowMetadata, workflow, cursor, 50, onlyUserOwned);

                // A null page is retried after one second with the same cursor.
                if (items == null)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    continue;
                }
                
                // Items without an id are dropped before the emptiness check, so a page made only
                // of such items ends the loop.
                items = items.Where(x => !string.IsNullOrWhiteSpace(x.GetString("id"))).ToList();
                all.AddRange(items);

                if (items.Any() == false)
                {
                    break;
                }

                var lastId = items.Last().GetString("id");
                // The next page starts just after the last id returned, which must parse as an
                // integer.
                cursor = BigInteger.Parse(lastId) + BigInteger.One;
            }

            return all;
        }

        public async Task AddRestrictedAddress(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, string account,
            RestrictedAddressProperty property)
        {
            // Adding to a restricted-address list is a contract call named "add " plus the
            // property's name, with that property as its one parameter and no item id.
            var transition = new Transition
            {
                Name = ("add " + property.Name)
            };
            transition.Properties.Add(property);

            await RunMethod(wallet, workflowMetadata, workflow, account, null, transition, null);
        }

        private async Task<IList<WorkflowItem>> GetPage(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, BigInteger cursor, long howMany, bool onlyMine)
        {
            GetLatestResponse res = null;
            try
            {
                // The last argument is 1 when the workflow's features support only-mine filtering
                // and 2 otherwise.
                res = await JsRuntime.InvokeAsync<GetLatestResponse>("MyLib.GetPageEthereum", _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)), workflowMetadata.Abi, workflowMetadata.GetAddress(wallet.Kind), cursor.ToString(), howMany, onlyMine, (workflowMetadata.Features.SupportsOnlyMine ? 1 : 2));
            }
            catch (Exception e)
            {
                // A wallet that is not ready shows a message and yields an empty page, which ends
                // GetAll's loop; other errors propagate.
                if (e.Message.Contains("not ready"))
                {
                    await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Wallet not ready - please check wallet status and refresh.");
                    return new List<WorkflowItem>();
                }
                throw;
            }

            if (res?.error != null)
            {
                throw new Exception(res.error);
            }

            if (!string.IsNullOrWhiteSpace(res.items))
            {
                var items = JsonConvert.DeserializeObject<WorkflowItem[]>(res.items).Where(x => x.GetString("id") != 0.ToString()).ToList();

                foreach (var item in items)
                {
                    item.Workflow = workflow;
                }
                return items;
            }
            else
            {
                throw new Exception("No items retrieved");
            }
            
        }

        /// <summary>
        /// Converts properties into the script call's arguments under member-cased names. Cases are
        /// tried in order, the first match wins, and types not listed add nothing. Dictionary.Add
        /// throws when two properties share a member-cased name.
        /// </summary>
        private void FillDictionary(IEnumerable<Property> properties, ref Dictionary<string, object> parameters)
        {
            foreach (var p in properties)
            {
                var name = p.Name.ToMemberCase();
                switch (p)
                {
                    case FloatProperty fp:
                        // Floats travel as text prefixed "bignumber_", with a null value sent as
                        // 0, e.g. 1.5 becomes "bignumber_1.5".
                        parameters.Add(name, "bignumber_" + (fp.Value ?? "0"));
                        break;
                    case StringProperty _:
                    case DateProperty _:
                        parameters.Add(name, p.Value ?? string.Empty);
                        break;
                    case IntegerProperty ip:
                        parameters.Add(name, ip.IntValue.ToString());
                        break;
                    case TimestampProperty tp:
                        parameters.Add(name, tp.GetSeconds());
                        break;
                    case NumericProperty _:
                        // long.Parse throws on a value that is not a whole number or lies outside
                        // the range of long.
                        parameters.Add(name, long.Parse(p.Value ?? 0.ToString()));
                        break;
                    case StructProperty sp:
                        var members = new Dictionary<string, object>();
                        // Struct members are converted by the same rules into a nested dictionary.
                        FillDictionary(sp.Members, ref members);
                        parameters.Add(name, members);
                        break;
                    case BooleanProperty bp:
                        parameters.Add(name, bp.BoolValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs a transition on an item, where a null or 0 id means a new item. It settles payments
        /// per currency, returns the reloaded item for off-chain transitions, and otherwise sends
        /// the call with any native deposit and returns the item the script gives back. A
        /// disconnected wallet gives null.
        /// </summary>
        public async Task<WorkflowItem> RunMethod(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, string account, BigInteger? id, Transition transition, string transactionKey)
        {
            if (!wallet.IsConnected)
            {
                return null;
            }

            string deposit = null;
            
            var network = _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind));

            // Find currencies for supported payments
            foreach (var currencyPayments in transition.Payment.GroupBy(x => new {tokenAddress = x.ValueProperty?.TokenAddress, currency = workflow.IsNativeCurrency ? string.Empty : (workflow.Currency?.Address) }))
            {
                // Each group is keyed by its token-address property and by the workflow's currency
                // address, which is empty for a native-currency workflow.
                var remoteTokenAddress = currencyPayments.Key.currency;
                var tokenAddressProperty = currencyPayments.Key.tokenAddress;
                if (tokenAddressProperty != null)
                {
                    // A global token address comes from the contract's getter named "get" plus the
                    // property's name, and an address typed into this transition is used as is.
                    // For an existing item, the getter is asked with its Id. Otherwise, including
                    // a null id, which compares as not above 0, it throws.
                    if (tokenAddressProperty.IsGlobal)
                    {
                        remoteTokenAddress = await RunMethod(wallet, workflowMetadata, "get" + tokenAddressProperty.Name.ToMemberCase(false), new List<Property>(), false);
                    }
                    else if (transition.Properties.Any(p => p.Name == tokenAddressProperty.Name && !string.IsNullOrWhiteSpace(tokenAddressProperty.Value)))
                    {
                        remoteTokenAddress = tokenAddressProperty.Value;
                    }
                    else if (id > 0)
                    {
                        remoteTokenAddress = await RunMethod(wallet, workflowMetadata, "get" + tokenAddressProperty.Name.ToMemberCase(false), new List<Property>
                        {
                            new IntegerProperty
                            {
                                Value = id.ToString(),
                                Name = "Id"
                            }
                        }, false);
                    }
                    else
                    {
                        throw new Exception("Cannot load token address for token " + tokenAddressProperty.Name);
                    }
                }

                // The native currency (no token, no currency address) is sent as the call's value: no decimals to read, nothing to approve.
                if (!string.IsNullOrWhiteSpace(remoteTokenAddress) || tokenAddressProperty == null)
                {
                    // Only incoming payments whose value is an item property or a parameter of
                    // this transition count as deposits.
                    var depositPayments = currencyPayments.Where(x => x.FundsOrigin == PaymentFundsOrigin.In && (x.ValueProperty.IsItemProperty() || transition.Properties.Contains(x.ValueProperty))).ToList(); 

                    if (!string.IsNullOrWhiteSpace(remoteTokenAddress))
                    {
                        // The token's decimals are read first and set on each deposit value before
                        // summing; a script error refreshes the wallet and throws.
                        var decimalsRes = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.RunCurrencyMethodEthereum", network, remoteTokenAddress, "decimals", new Dictionary<string, string>(), true);

                        if (decimalsRes.error != null)
                        {
                            _walletUpdateHandler.Update();
                            throw new Exception(decimalsRes.error);
                        }

                        foreach (var payment in depositPayments)
                        {
                            payment.ValueProperty.UpdateCurrencyDecimals(int.Parse(decimalsRes.item));
                        }
                    }

                    var depositPaymentsValue = MoneyProperty.Sum(depositPayments.Select(p => p.ValueProperty));
                    
                    // A deposit is sent as the call's value only for a group with neither a
                    // currency address nor a token property, i.e. native coin; token groups leave
                    // it null.
                    deposit = depositPayments.Any() && string.IsNullOrWhiteSpace(currencyPayments.Key.currency) && currencyPayments.Key.tokenAddress == null ? depositPaymentsValue : null;

                    var withdrawPayments = currencyPayments.Where(x => x.FundsOrigin == PaymentFundsOrigin.Out).ToList();
                    // The approval amount is the Sum over both the incoming and the outgoing
                    // payments of the group, and it stays null when the group has neither.
                    var withdrawPaymentsValue = MoneyProperty.Sum(depositPayments.Concat(withdrawPayments).Select(p => p.ValueProperty));
                    var withdrawValue = withdrawPayments.Any() || depositPayments.Any() ? withdrawPaymentsValue : null;
                    
                    if (withdrawValue != null && !string.IsNullOrWhiteSpace(remoteTokenAddress))
                    {
                        // An all-zero token address is refused with an error naming the token or
                        // the workflow's currency before any approval is asked.
                        if (remoteTokenAddress?.Trim() == "0x0000000000000000000000000000000000000000")
                        {
                            throw new Exception("No address known for token " + (tokenAddressProperty?.Name ?? workflow.Currency?.Name));
                        }

                        // The workflow contract is approved as spender for that amount before the
                        // transition runs, so it can move the tokens in the call.
                        var approvalRes = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.RunCurrencyMethodEthereum", network, remoteTokenAddress, "approve", new Dictionary<string, string>
                        {
                            { "spender", workflowMetadata.GetAddress(wallet.Kind) },
                            { "value", withdrawValue }
                        }, true);

                        if (approvalRes.error != null)
                        {
                            _walletUpdateHandler.Update();
                            throw new Exception(approvalRes.error);
                        }
                    }
                }
            }

            // Off-chain transitions on an existing item send no call: after any approvals above,
            // they just reload the item.
            if (transition.IsOffChainTransition() && id > 0)
            {
                return await LoadItem(wallet, workflowMetadata, workflow, id.Value);
            }

            var parameters = new Dictionary<string, object>();

            // Only transitions leaving a state carry the item id as a parameter; creating
            // transitions omit it.
            if (transition.FromState != null)
            {
                parameters.Add("id", id?.ToString());
            }

            FillDictionary(transition.Properties, ref parameters);

            // A null id turns into an empty string, which is what Nullable.ToString gives when
            // there is no value.
            var res = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.RunMethodEthereum", network, workflowMetadata.Abi, workflowMetadata.GetAddress(wallet.Kind), transition.Name.ToMemberCase(), parameters, deposit, id.ToString(), null, true);

            var error = res.error;
            // The wallet view is refreshed before ProcessError, so balances update even when the
            // transaction failed.
            _walletUpdateHandler.Update();

            // Flagging a deposit lets the paymaster-revert message remind the user to hold enough
            // balance.
            ProcessError(error, wallet, network, !string.IsNullOrWhiteSpace(deposit));

            if (!string.IsNullOrWhiteSpace(res.item))
            {
                var item = JsonConvert.DeserializeAnonymousType(res.item, new WorkflowItem(workflow));
                item.Workflow = workflow;
                return item;
            }

            throw new Exception("Operation completed");
        }

        /// <summary>
        /// Calls one contract method by name with converted parameters and returns the script's raw
        /// item text; isUpdate is passed through to the script, and a disconnected wallet gives
        /// null.
        /// </summary>
        public async Task<string> RunMethod(IWallet wallet, ContractMetadata workflowMetadata, string method, IList<Property> methodParams, bool isUpdate)
        {
            if (!wallet.IsConnected)
            {
                return null;
            }

            var parameters = new Dictionary<string, object>();

            FillDictionary(methodParams, ref parameters);

            var network = _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind));
            
            var res = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.RunMethodEthereum", network, workflowMetadata.Abi, workflowMetadata.GetAddress(wallet.Kind), method, parameters, null, null, null, isUpdate);

            var error = res.error;

            ProcessError(error, wallet, network);

            return res.item;
        }

        /// <summary>
        /// Has the wallet sign the payload through the script; both the account and the signature
        /// must come back, or it throws.
        /// </summary>
        public async Task<AccountVerification> GetVerifiedAccount(string payload, IWallet wallet)
        {
            var res = await JsRuntime.InvokeAsync<GetVerifiedAccountResponse>("MyLib.GetVerifiedAccountEthereum", _networkService.GetNetwork(wallet.Wallet.GetIsland(wallet.Kind)), payload);
            if (res.error != null)
            {
                throw new Exception(res.error);
            }

            if (string.IsNullOrWhiteSpace(res.account) || string.IsNullOrWhiteSpace(res.signature))
            {
                throw new Exception("Failed to verify account");
            }

            return new AccountVerification
            {
                Account = res.account,
                Signature = res.signature,
                Payload = payload
            };
        }

        public async Task<WorkflowItem> LoadItem(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, BigInteger id)
        {
            if (!wallet.IsConnected)
            {
                return null;
            }

            // Id 0 is a new item: no call is made, and an empty item with a dynamic id of 0 is
            // returned.
            if (id == 0)
            {
                var emptyItem = new WorkflowItem
                {
                    Workflow = workflow
                };
                ((dynamic)emptyItem).id = 0;
                return emptyItem;
            }

            var res = await JsRuntime.InvokeAsync<GetItemResponse>("MyLib.LoadEthereum", _networkService.GetNetwork(workflowMetadata.GetIsland(wallet.Kind)), workflowMetadata.Abi, workflowMetadata.GetAddress(wallet.Kind), id.ToString());
            if (res.error != null)
            {
                throw new Exception(res.error);
            }

            if (!string.IsNullOrWhiteSpace(res.item))
            {
                var item = JsonConvert.DeserializeObject<WorkflowItem>(res.item);
                item.Workflow = workflow;
                return item;
            }
            else
            {
                throw new Exception("No items retrieved");
            }
             
        }

        public async Task<IList<HistoryItem>> GetHistory(IWallet wallet, WorkflowMetadata workflowMetadata, Workflow workflow, BigInteger id, string island = null, string kind = null,
            string deploymentId = null)
        {
            if (!wallet.IsConnected)
            {
                return null;
            }
            // Id 0 has no history, so an empty list is returned without asking the service.
            if (id == 0)
            {
                return Enumerable.Empty<HistoryItem>().ToList();
            }

            return await _serviceClient.ItemHistory(workflowMetadata, id.ToString(), island, kind, deploymentId);
        }

        public async Task<IList<WorkflowProfile>> GetProfiles(IWallet wallet, WorkflowMetadata workflow, params string[] accounts)
        {
            // Returns an empty list after yielding once.
            await Task.Yield();

            return new List<WorkflowProfile>();
        }

        /// <summary>
        /// Compiles the printed Solidity on the remote compiler and deploys it from the wallet,
        /// returning the ABI and the contract address. Any failure, including the exceptions
        /// ProcessError throws, is logged and shown by hiding the spinner with its message, and the
        /// method then returns null.
        /// </summary>
        public async Task<CompilationResult> CompileAndDeploy(IWallet wallet, ContractMetadata metadata, AuthenticationStateProvider authenticationStateProvider, bool asUpgradeable)
        {
            try
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Compiling and deploying to testnet. Please wait this might take some time.");
                string abi;

                var authentication = await authenticationStateProvider.Authenticate();
                // The remote compiler requires a signed-in user.
                if (!authentication.IsAuthenticated)
                {
                    throw new Exception("Please log-in to use Welrodex compiler service or configure a local compiler");
                }

                var sol = await Print(metadata);

                int runs = 5;
                string version = "0.8.20";

                // Moonbase is compiled with 0.8.19, and every "0.8.20" in the source is replaced
                // so the source matches the version sent.
                if (metadata.SelectedChain == Blockchain.Moonbase)
                {
                    sol = sol.Replace("0.8.20", "0.8.19");
                    version = "0.8.19";
                }


                var res = await CompilerEndpoints.SolCompile.PostJsonAsync(new {sol, runs,version}).ReceiveJson<CompilationResponse>();
                
                // Any entry in errors, whatever its severity, shows the first formatted message
                // and stops with null.
                if (res.data?.errors?.Any() == true)
                {
                    await JsRuntime.InvokeVoidAsync("alert", "Error! " + res.data.errors.First().formattedMessage);
                    return null;
                }

                if (!string.IsNullOrWhiteSpace(res.error))
                {
                    await JsRuntime.InvokeVoidAsync("alert", "Error! " + res.error);
                    return null;
                }

                var contractClass = $"{metadata.Object.ToMemberCase(false)}Workflow";

                // The contract is taken from the first source file, choosing the first name that
                // contains the object's member-cased name followed by "Workflow".
                var contract = res.data.contracts.First().Value.FirstOrDefault(x => x.Key.Contains(contractClass)).Value;

                abi = JsonConvert.SerializeObject(contract.abi);

                var network = _networkService.GetNetwork(metadata.GetIsland(wallet.Kind));
                // The whole bytecode object goes to the script and is deployed under the workflow
                // URL, as upgradeable when asked.
                var jsRes = await JsRuntime.InvokeAsync<DeployResponse>("MyLib.EthereumDeploy", network, contract.evm.bytecode, metadata.Url, string.Empty, true, asUpgradeable);

                ProcessError(jsRes.Error, wallet, network);
                _walletUpdateHandler.Update();

                return new CompilationResult
                {
                    Abi = abi,
                    ContractAddress = jsRes.Destination
                };
            }
            catch (Exception e)
            {
                _walletUpdateHandler.Update();
                await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", e.Message, false);
                _log.LogError(e, e.Message);
                
                return null;
            }
        }

        /// <summary>
        /// Turns a non-empty script error into an exception with readable, sometimes HTML, text and
        /// does nothing for an empty one; checks run in order and the first match throws.
        /// </summary>
        private void ProcessError(string error, IWallet wallet, Network network, bool transactionHasDeposit = false)
        {
            if (!string.IsNullOrWhiteSpace(error))
            {
                var match = _hashMatchRegex.Match(error);

                // Insufficient funds get a special message only for MetaMask wallets; other wallet
                // kinds fall through to the later checks.
                if (error.Contains("INSUFFICIENT_FUNDS") || error.Contains("sender balance and deposit together"))
                {
                    if (wallet.Kind == WalletKind.MetaMask)
                    {
                        // The address named is the error's "from" value, else its "sender" value,
                        // else the logged-in user name.
                        var address = _fromMatchRegex.IsMatch(error) ? _fromMatchRegex.Match(error).Groups[1].Value : (_senderMatchRegex.IsMatch(error) ? _senderMatchRegex.Match(error).Groups[1].Value : wallet.LoggedInUsername);

                        var faucetLink = network.GetTopUpLink();
                        // Without a gas policy the message offers only the faucet link. With one,
                        // it also points to gasless transactions and adds the faucet link in lower
                        // case when there is one.
                        if (string.IsNullOrWhiteSpace(network.GasPolicy))
                        {
                            throw new Exception("Insufficient funds in wallet '" + address + "' to execute transaction. " + faucetLink);
                        }
                        throw new Exception("Insufficient funds in wallet '" + address + "' to execute transaction. Please subscribe to use <a href=\"https://docs.example/docs/gasless_transactions\" target=\"_blank\">gasless transactions</a> " + (string.IsNullOrWhiteSpace(faucetLink) ? string.Empty : ("or " + faucetLink?.ToLower())));
                    }
                }

                if (_contractValidationErrorRegex.IsMatch(error))
                {
                    throw new Exception("Execution failed: " + _contractValidationErrorRegex.Matches(error)[0].Groups[1].Value);
                }

                if (error.Contains("alchemy_requestGasAndPaymasterAndData") && error.Contains("user operation's call reverted: 0x"))
                {
                    throw new Exception("Transaction failed with bad request. " + (transactionHasDeposit ? "Make sure the wallet has enough balance to make the transfer." : ""));
                }

                // A transaction hash found in the error gives a link to that transaction on the
                // network's block explorer.
                if (match.Success)
                {
                    throw new Exception("Transaction failed. <a href=\"" + network.CreateTransactionUrl(match.Groups[1].Value) + "\" target=\"_blank\">Open block explorer</a>");
                }

                throw new Exception("Transaction failed: " + error);
            }
        }
    }
}
