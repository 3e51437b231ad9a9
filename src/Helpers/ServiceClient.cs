/*
 * Client for the backend web API used by the browser app. Each public method maps to one endpoint
 * path and returns the deserialized reply, a raw string or a success flag, and sends the caller's
 * AuthenticationResult where one is given. Workflows, workflow groups and tokens are also mirrored
 * in browser local storage. Saves write that cache in a finally block even when the request fails.
 * Reads fall back to the cache after calling SetOffline when a request fails with a fetch error or
 * AccessTokenNotAvailableException. List methods merge the server list with cache-only entries,
 * and groups stay bare metadata until FillGroup loads their workflows and links pages, widgets and
 * transitions to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Welrodex.App.Model;
using Welrodex.App.Model.Helpers;
using Welrodex.App.Model.Services.Records;
using Welrodex.Client.Lib.Data;
using Welrodex.Lib.Helpers;
using Welrodex.Model;
using Welrodex.Model.Exceptions;
using Welrodex.Model.Helpers;

namespace Welrodex.Client.Lib.Helpers
{
    /// <summary>
    /// Adds endpoint-specific calls and local-storage caching on top of ServiceClientBase, which
    /// supplies GetJson, GetString, Post, PostAndFetch, SetOnline and SetOffline.
    /// </summary>
    public class ServiceClient : ServiceClientBase
    {
        /// <summary>
        /// The same instance is handed to the base constructor. Here it holds 'workflow_&lt;id&gt;'
        /// and 'workflowgroup_&lt;id&gt;' items, indexed by the 'workflows' and 'workflowgroups'
        /// CacheKey lists, plus unindexed 'token_&lt;id&gt;' items and 'dapp_session__&lt;url&gt;'
        /// sessions.
        /// </summary>
        private ILocalStorageService _localStorage;
        /// <summary>
        /// Used only when saving a workflow hits the server's workflow limit, to show the subscribe
        /// prompt.
        /// </summary>
        private readonly SubscribeHandler _subscribeHandler;

        /// <summary>
        /// The two string arguments go to the base class unchanged; this class keeps only the
        /// storage service and the subscribe handler.
        /// </summary>
        public ServiceClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILocalStorageService localStorage, SubscribeHandler subscribeHandler) : base(httpClientFactory, configuration, localStorage, "WebAPI", "ServiceEndpoint")
        {
            _localStorage = localStorage;
            _subscribeHandler = subscribeHandler;
        }

        /// <summary>
        /// Builds an Audit locally without any request, as four standard scope items. Only the
        /// lines-of-code item has a fixed per-unit Cost and IsLoc set; the other three carry a
        /// LocPercentage instead. For example, GetMockAudit(500, 2, 3, 1) yields quantities 500, 2,
        /// 3 and 1, with Cost 10 on the first item and percentages 1.5, 0.5 and 1 on the rest.
        /// </summary>
        public Audit GetMockAudit(int linesOfCode, int payments, int booleanOperations, int externalCalls)
        {
            const int costPerLoc = 10;
            const decimal paymentPct = 1.5m;
            const decimal customPct = 0.5m;
            const int externalCallCost = 1;

            return new Audit()
            {
                Scope = new List<AuditItem>()
                {
                    new AuditItem()
                    {
                        IsStandard = true,
                        Cost = costPerLoc,
                        Name = "Lines of code",
                        Quantity = linesOfCode,
                        IsLoc = true,
                    },
                    new AuditItem()
                    {
                        IsStandard = true,
                        LocPercentage = paymentPct,
                        Name = "Nr of payments",
                        Quantity = payments,
                    },
                    new AuditItem()
                    {
                        IsStandard = true,
                        LocPercentage = customPct,
                        Name = "Nr of custom operations",
                        Quantity = booleanOperations,
                    },
                    new AuditItem()
                    {
                        IsStandard = true,
                        LocPercentage = externalCallCost,
                        Name = "External calls",
                        Quantity = externalCalls,
                    }
                }
            };
        }

        /// <summary>
        /// Auditor options for one workflow, selected by sending the workflow Id as the 'Id' query
        /// value.
        /// </summary>
        public async Task<AuditOptions> LoadAuditorsFor(WorkflowMetadata workflow, AuthenticationResult authenticationResult)
        {
            return await GetJson<AuditOptions>("Workflow/Auditors",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("Id", workflow.Id));
        }

        /// <summary>
        /// Deployment history for one workflow, selected by its Id in the same way.
        /// </summary>
        public async Task<IList<WorkflowDeployment>> GetWorkflowDeploymentHistory(WorkflowMetadata workflow, AuthenticationResult authenticationResult)
        {
            return await GetJson<IList<WorkflowDeployment>>("Workflow/DeploymentHistory",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("Id", workflow.Id));
        }

        /// <summary>
        /// The signed-in user's auditor profile, read with the caller's authentication.
        /// </summary>
        public async Task<Auditor> GetAuditor(AuthenticationResult authenticationResult)
        {
            return await GetJson<Auditor>("Profile/Auditor/Get",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        /// <summary>
        /// Returns the base Post's success flag; no AuthenticationResult is passed here.
        /// </summary>
        public async Task<bool> SaveAuditor(Auditor auditor)
        {
            return await Post("Profile/Auditor/Save",
                auditor, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        /// <summary>
        /// May return null, since the reply is read as a nullable string array.
        /// </summary>
        public async Task<string[]?> GetApiKeys(AuthenticationResult authenticationResult)
        {
            return await GetJson<string[]?>("Profile/GetKeys",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        /// <summary>
        /// Sent without an AuthenticationResult; the island name is the only query value.
        /// </summary>
        public async Task<string?> GetAlchemyTempKey(string island)
        {
            return await GetJson<string>("Profile/AlchemyTempKey", new JsonSerializerOptions().ConfigureWelrodexInheritance(), ( "island", island));
        }

        /// <summary>
        /// The reply is read as a SimpleRequest only for its Success flag; a null reply counts as
        /// false.
        /// </summary>
        public async Task<bool> RevokeKey(AuthenticationResult authenticationResult, string apiKey)
        {
            var result = await GetJson<SimpleRequest>("Profile/RevokeKey",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("apiKey", apiKey));

            return result?.Success ?? false;
        }

        /// <summary>
        /// The raw response body is returned as the new key, with no JSON parsing.
        /// </summary>
        public async Task<string> GenerateKey(AuthenticationResult authenticationResult)
        {
            return await GetString("Profile/GenerateKey",
                authenticationResult);
        }

        /// <summary>
        /// Both the return URL and the tier are sent as query values, and the URL comes back as
        /// plain text.
        /// </summary>
        public async Task<string> GenerateSubscribeUrl(AuthenticationResult authenticationResult, string returnUrl, string tier)
        {
            return await GetString("Profile/GetSubscribeUrl",
                authenticationResult, ("returnUrl", returnUrl), 
                ("tier", tier));
        }

        public async Task<string> GenerateBuyUrl(AuthenticationResult authenticationResult, string returnUrl)
        {
            return await GetString("Profile/GetBuyUrl",
                authenticationResult, ("returnUrl", returnUrl));
        }

        /// <summary>
        /// Any failure, including network and deserialization errors, turns into null, so callers
        /// cannot tell a missing profile from a failed request.
        /// </summary>
        public async Task<ProfileMetadata?> GetProfile(AuthenticationResult authenticationResult)
        {
            try
            {
                return await GetJson<ProfileMetadata>("Profile/Metadata",
                    authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance());
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Same null-on-any-error rule as GetProfile, with the body returned as text.
        /// </summary>
        public async Task<string?> PreparePayment(AuthenticationResult authenticationResult)
        {
            try
            {
                return await GetString("Profile/PreparePayment",
                    authenticationResult);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Same null-on-any-error rule; the return URL is sent as a query value.
        /// </summary>
        public async Task<string?> PrepareStripePaymentUrl(AuthenticationResult authenticationResult, string returnUrl)
        {
            try
            {
                return await GetString("Profile/PrepareStripePayment",
                    authenticationResult, ("returnUrl", returnUrl));
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// On any failure this returns a freshly constructed CreditStatusResponse rather than null,
        /// so callers always get an object, with its fields at their defaults in that case.
        /// </summary>
        public async Task<CreditStatusResponse> CreditStatus(AuthenticationResult authenticationResult)
        {
            try
            {
                return await GetJson<CreditStatusResponse>("Profile/CreditStatus",
                    authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance());
            }
            catch (Exception e)
            {
                return new CreditStatusResponse();
            }
        }

        /// <summary>
        /// flatten is sent through bool.ToString, so the query value is 'True' or 'False'.
        /// </summary>
        public async Task<string?> PrintSolidity(AccountMetadata account, bool flatten = true)
        {
            return await GetString("Compile/Solidity/Print",
                ("Id", account.Id), ("flatten", flatten.ToString()));
        }

        /// <summary>
        /// Returns the printed source as the raw response body.
        /// </summary>
        public async Task<string?> PrintNear(AccountMetadata account)
        {
            return await GetString("Compile/NearJs/Print",
                ("Id", account.Id));
        }

        /// <summary>
        /// The workflow Id and the return URL are sent as query values; no authentication argument
        /// is passed.
        /// </summary>
        public async Task<string?> GetPaymentUrl(AccountMetadata account, string returnUrl)
        {
            return await GetString("Workflow/GetPaymentUrl",
                ("Id", account.Id), ("ReturnUrl", returnUrl));
        }

        /// <summary>
        /// Posts an AuditRequest built from the workflow (account.Id), the chosen auditor's Id, the
        /// return URL and the add-on items, and reads back a PaymentUrl.
        /// </summary>
        public async Task<PaymentUrl?> PrepareAudit(AccountMetadata account, Auditor auditor, string returnUrl, IList<AuditItem> addOns)
        {
            return await PostAndFetch<AuditRequest, PaymentUrl?>("Workflow/PrepareAudit",
                new AuditRequest()
                {
                    AddOns = addOns,
                    ReturnUrl = returnUrl,
                    AuditorId = auditor.Id,
                    WorkflowId = account.Id
                }, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        /// <summary>
        /// Takes a payment session id and returns the started audit together with its auditor.
        /// </summary>
        public async Task<AuditAndAuditor?> StartAudit(string sessionId, AuthenticationResult authenticationResult)
        {
            return await GetJson<AuditAndAuditor>("Workflow/StartAudit",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("SessionId", sessionId));
        }

        /// <summary>
        /// Posts the whole AuditHistory and returns the Audit the server sends back.
        /// </summary>
        public async Task<Audit> PushAuditUpdate(AuditHistory auditHistory)
        {
            return await PostAndFetch<AuditHistory, Audit>("Workflow/PushAuditUpdate", auditHistory,
                new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        /// <summary>
        /// Only audit.Id is sent; no other field of the Audit goes to the server.
        /// </summary>
        public async Task<AuditOptions?> UpdateAudit(Audit audit, AuthenticationResult authenticationResult)
        {
            return await GetJson<AuditOptions?>("Workflow/UpdateAudit",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), 
                ("Id", audit.Id));
        }

        public async Task<IList<AuditAndAuditor>?> GetAudits(AuthenticationResult authState)
        {
            return await GetJson<IList<AuditAndAuditor>?>("Workflow/GetAudits",
                authState, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        /// <summary>
        /// The body must parse with bool.Parse, which accepts 'true' or 'false' in any case with
        /// surrounding whitespace. Any other text throws FormatException, and a null body throws
        /// ArgumentNullException.
        /// </summary>
        public async Task<bool> VerifyPayment(string paymentSession)
        {
            return bool.Parse(await GetString("Workflow/VerifyPayment", ("SessionId", paymentSession)));
        }

        public async Task<StringResponse?> CompileNear(AccountMetadata account, AuthenticationResult authenticationResult)
        {
            return await GetJsonResponse<StringResponse?>("Compile/NearJs/Compile",
                authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("Id", account.Id));
        }

        /// <summary>
        /// Same as PrintNear but for a different compile endpoint, returning the raw text.
        /// </summary>
        public async Task<string?> PrintNearAs(AccountMetadata account)
        {
            return await GetString("Compile/AssemblyScript/Print",
                ("Id", account.Id));
        }

        public async Task<HashSet<string>> GetTags(AuthenticationResult authenticationResult)
        {
            var response = await GetString("Workflow/GetTags", authenticationResult);
            // Splits the comma-separated reply into a set, so duplicates collapse: 'a,b,a' gives
            // {a, b}. An empty reply gives a set holding one empty string, because Split on an
            // empty string returns one empty element.
            return new HashSet<string>(response.Split(","));
        }

        public async Task<string> RunAiCommand(string command, WorkflowMetadata metadata, Workflow? workflow, AuthenticationResult authenticationResult)
        {
            // Posts the serialized workflow as the body, or an empty string when there is none,
            // with the command text and the metadata Id as query values. A null metadata sends an
            // empty id.
            var content = await PostString("AI", workflow == null ? string.Empty : (new WorkflowSerializer()).Serialize(workflow), ("text", command), ("id", metadata?.Id??string.Empty));
            // A blank reply means nothing was generated and becomes an exception with a fixed
            // message.
            if (string.IsNullOrWhiteSpace(content))
            {
                throw new Exception("Error: Generation failed.");
            }

            // A reply whose trimmed text starts with 'Error:' is raised with that text as the
            // exception message, so callers can show it as-is.
            if (content?.Trim().StartsWith("Error:") == true)
            {
                throw new Exception(content);
            }
            return content;
        }

        /// <summary>
        /// Returns null on success, or the error message when the request failed for network or
        /// access-token reasons; other exceptions propagate.
        /// </summary>
        public async Task<string?> SaveToken(TokenMetadata tokenMetadata)
        {
            string? returnValue = null;
            try
            {
                try
                {
                    await Post("Token/Upsert", tokenMetadata, new JsonSerializerOptions().ConfigureWelrodexInheritance());
                    SetOnline();
                }
                catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
                {
                    // The message is returned instead of thrown so the caller can carry on with
                    // the locally saved copy.
                    SetOffline();
                    returnValue = e.Message;
                }
            }
            finally
            {
                // Runs whether the request succeeded, failed with a handled error or threw, so the
                // local copy holds the latest edit in every case.
                await SaveTokenToLocalStorage(tokenMetadata);
            }
            return returnValue;
        }

        public async Task<IList<TokenBalance>?> GetTokenBalances(ContractMetadata tokenMetadata)
        {
            // An undeployed contract has no history, so an empty list is returned without a
            // request.
            if (!tokenMetadata.IsDeployed)
            {
                return new List<TokenBalance>();
            }

            try
            {
                var result =
                    await GetJson<IList<TokenBalance>?>("Token/History", new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("id", tokenMetadata.Id));
                SetOnline();
                return result;
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                // Unlike ItemHistory, the offline case is rethrown after SetOffline, so callers
                // must handle it.
                throw;
            }
        }

        /// <summary>
        /// Returns null on success or an error message otherwise; every exception from the request
        /// is caught here, and the local copy is written in any case.
        /// </summary>
        public async Task<string?> SaveWorkflow(WorkflowMetadata workflowMetadata)
        {
            string? returnValue = null;
            try
            {
                try
                {
                    await Post("Workflow/Upsert", workflowMetadata, new JsonSerializerOptions().ConfigureWelrodexInheritance());
                    SetOnline();
                }
                catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
                {
                    SetOffline();
                    returnValue = e.Message;
                }
                catch (WelrodexException e) when (e.Message.Contains("Workflow limit exceeded"))
                {
                    // Hitting the server's workflow limit opens the subscribe prompt; the workflow
                    // is still cached locally by the finally block below.
                    _subscribeHandler.Subscribe("Smart-contract limit exceeded. Please subscribe or upgrade to create more!");
                    returnValue = e.Message;
                }
                catch (Exception e)
                {
                    // Any other failure is also reported through the returned message rather than
                    // thrown.
                    returnValue = e.Message;
                }
            }
            finally
            {
                await SaveWorkflowToLocalStorage(workflowMetadata);
            }
            return returnValue;
        }

        /// <summary>
        /// Sends the workflow URL and item id, with the optional island, kind and deployment id
        /// passed through as they are.
        /// </summary>
        public async Task<IList<HistoryItem>?> ItemHistory(WorkflowMetadata workflowMetadata, string id, 
            string? island = null, string? kind = null, string? deploymentId = null)
        {
            try
            {
                var result =
                    await GetJson<IList<HistoryItem>?>("Workflow/ItemHistory", new JsonSerializerOptions().ConfigureWelrodexInheritance(), 
                        ("url", workflowMetadata.Url), ("id", id.ToString()), ("island", island), ("kind", kind), ("deployment_id", deploymentId));
                SetOnline();
                // A null reply becomes an empty list, as does the offline case below, so neither
                // handled path returns null.
                return result??new List<HistoryItem>();
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                return new List<HistoryItem>();
            }
        }

        /// <summary>
        /// Returns the server's success flag, or false when offline; the group is cached locally
        /// either way.
        /// </summary>
        public async Task<bool> SaveGroup(WorkflowGroupMetadata group)
        {
            var returnValue = false;
            try
            {
                try
                {
                    returnValue = await Post<WorkflowGroupMetadata>("WorkflowGroup/Upsert", group, new JsonSerializerOptions().ConfigureWelrodexInheritance());
                    SetOnline();
                }
                catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
                {
                    SetOffline();
                    returnValue = false;
                }
            }
            finally
            {
                await SaveWorkflowGroupToLocalStorage(group);
            }
            return returnValue;
        }

        /// <summary>
        /// Looks up a workflow by URL, optionally narrowed to an island, chain kind or deployment.
        /// Only lookups with no island and no deployment id read or write the local cache.
        /// </summary>
        public async Task<WorkflowMetadata?> GetWorkflowByUrl(string url, AuthenticationResult? authenticationResult = null, string? island = null,
            BlockchainKind? kind = null, string? deploymentId = null)
        {
            try
            {
                // A null kind is sent as an empty string, since ToString on a Nullable without a
                // value returns "".
                var workFlow =
                    await GetJson<WorkflowMetadata?>("Workflow/GetByUrl", authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("url", url), ("island", island), ("kind", kind.ToString()), ("deployment_id", deploymentId));
                SetOnline();

                // A found workflow is cached only for a lookup with no island and no deployment
                // id; kind is not checked here. When nothing is found and all three filters are
                // null, the cached copy is returned instead. For example, a null reply for url 'x'
                // with no filters returns whatever the 'workflows' index maps 'x' to, or null.
                if (workFlow != null && island == null && deploymentId == null)
                {
                    await SaveWorkflowToLocalStorage(workFlow);
                }else if (island == null && kind == null && deploymentId == null)
                {
                    //get from storage
                    return await GetWorkflowFromLocalStorage(url);
                }

                // Reached with the server result, or with null when a filtered lookup found
                // nothing.
                return workFlow;
            }
            catch (JsonException e) when(e.Message.Contains("The input does not contain any JSON tokens") ||
                                         e.Message.Contains("ExpectedJsonTokens"))
            {
                //this means that we haven't found the workflow, so this is not an error, just a case where we haven't found the workflow, in legacy
                //workflows this is because we have to look at the URL, in the future this is because we have to look at the ID.
                return island == null && kind == null && deploymentId == null ? await GetWorkflowFromLocalStorage(url) : null;
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                // This offline fallback ignores kind, unlike the not-found fallback above, which
                // also requires kind to be null.
                return island == null && deploymentId == null ? await GetWorkflowFromLocalStorage(url) : null;
            }
            catch (Exception e)
            {
                // Any other error goes back to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Same pattern as GetWorkflowByUrl but keyed by token id, with island as the only filter
        /// that bypasses the cache.
        /// </summary>
        public async Task<TokenMetadata?> GetTokenMetadata(string id, AuthenticationResult? authenticationResult = null, string? island = null)
        {
            try
            {
                var token =
                    await GetJson<TokenMetadata?>("Token/GetById", authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("id", id), ("island", island));
                SetOnline();

                // Tokens are cached directly under 'token_<id>', so the fallback needs no index
                // lookup.
                if (token != null && island == null)
                {
                    await SaveTokenToLocalStorage(token);
                }
                else if (island == null)
                {
                    //get from storage
                    return await GetTokenFromLocalStorage(id);
                }

                return token;
            }
            catch (JsonException e) when(e.Message.Contains("The input does not contain any JSON tokens") ||
                                         e.Message.Contains("ExpectedJsonTokens"))
            {
                //this means that we haven't found the workflow, so this is not an error, just a case where we haven't found the workflow, in legacy
                //workflows this is because we have to look at the URL, in the future this is because we have to look at the ID.
                return island == null ? await GetTokenFromLocalStorage(id) : null;
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                return island == null ? await GetTokenFromLocalStorage(id) : null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Group lookup with cache write-through and fallback; a group read on the success path is
        /// filled with its workflows before it is returned.
        /// </summary>
        public async Task<WorkflowGroupMetadata?> GetGroupByUrl(string url, AuthenticationResult? authenticationResult = null)
        {
            try
            {
                var group = await GetJson<WorkflowGroupMetadata?>("WorkflowGroup/GetByUrl",
                    authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("url", url));
                SetOnline();

                // A null reply falls back to the cached group, which may itself be null.
                if (group != null)
                {
                    await SaveWorkflowGroupToLocalStorage(group);
                }
                else
                {
                    //get from storage
                    group = await GetWorkflowGroupFromLocalStorage(url);
                }

                // FillGroup returns at once for a null group. Otherwise it fetches each member
                // workflow through GetWorkflowByUrl, and a failure there surfaces as a
                // KeyNotFoundException carrying the URL.
                await FillGroup(group!, null, authenticationResult);
                return group;
            }
            catch (JsonException e) when(e.Message.Contains("The input does not contain any JSON tokens") ||
                                         e.Message.Contains("ExpectedJsonTokens"))
            {
                //this means that we haven't found the workflow, so this is not an error, just a case where we haven't found the workflow, in legacy
                //workflows this is because we have to look at the URL, in the future this is because we have to look at the ID.
                return await GetWorkflowGroupFromLocalStorage(url);
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                // The not-found and offline paths return the cached group without calling
                // FillGroup, so its workflows, pages and widgets stay unlinked.
                return await GetWorkflowGroupFromLocalStorage(url);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Resolves the URL to an id through the 'workflows' index, then loads
        /// 'workflow_&lt;id&gt;'. The first index entry with that URL wins, and a URL that was
        /// never cached gives null.
        /// </summary>
        private async Task<WorkflowMetadata?> GetWorkflowFromLocalStorage(string url)
        {
            var cachedId = (await GetWorkflowIdsFromLocalStorage()).FirstOrDefault(x => x.Url == url)?.Id;
            if (cachedId == null)
            {
                return null;
            }

            return await _localStorage.GetItemAsync<WorkflowMetadata>("workflow_" + cachedId);
        }

        /// <summary>
        /// A null id gives null without touching storage.
        /// </summary>
        private async Task<TokenMetadata?> GetTokenFromLocalStorage(string? id)
        {
            if (id == null)
            {
                return null;
            }

            return await _localStorage.GetItemAsync<TokenMetadata>("token_" + id);
        }

        /// <summary>
        /// Same index-then-item lookup as for workflows, using the 'workflowgroups' index.
        /// </summary>
        private async Task<WorkflowGroupMetadata?> GetWorkflowGroupFromLocalStorage(string url)
        {
            var cachedId = (await GetWorkflowGroupIdsFromLocalStorage()).FirstOrDefault(x => x.Url == url)?.Id;
            if (cachedId == null)
            {
                return null;
            }

            return await _localStorage.GetItemAsync<WorkflowGroupMetadata>("workflowgroup_" + cachedId);
        }

        /// <summary>
        /// Merges the server list with cached workflows that belong to the signed-in user.
        /// </summary>
        public async Task<WorkflowMetadata[]> GetList(AuthenticationResult authenticationResult)
        {
            try
            {
                var flowList = (await GetJson<WorkflowMetadata[]>("Workflow/List",
                                   authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance()))
                               ?.ToList()??new List<WorkflowMetadata>();

                SetOnline();
                var storageFlows = await GetWorkflowsFromStorage();
                // Only cached entries whose User matches authenticationResult.UserId are
                // considered; with a null authenticationResult, that means entries whose User is
                // null.
                foreach (var storageFlow in storageFlows.Where(x => x.User == authenticationResult?.UserId))
                {
                    // A cached workflow the server already returned is dropped from the cache
                    // (item and index entry), and the server copy is kept. One the server lacks,
                    // such as one cached by SaveWorkflow after a failed post, is appended. For
                    // example, server [A, B] and cache [B, C] give [A, B, C] and leave only C
                    // cached.
                    if (flowList.Any(x => x.Id == storageFlow.Id))
                    {
                        await RemoveFromStorage(storageFlow.Id);
                    }
                    else
                    {
                        flowList.Add(storageFlow);
                    }
                }

                return flowList.ToArray();
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                // Offline, the user's cached workflows are the whole result.
                return (await GetWorkflowsFromStorage()).Where(x => x.User == authenticationResult?.UserId).ToArray();
            }
        }

        /// <summary>
        /// Same merge as GetList but over every cached workflow, whatever its User, both online and
        /// offline.
        /// </summary>
        public async Task<WorkflowMetadata[]> GetGallery(AuthenticationResult authenticationResult)
        {
            try
            {
                var flowList = (await GetJson<WorkflowMetadata[]>("Workflow/Gallery",
                                   authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance()))
                               ?.ToList()??new List<WorkflowMetadata>();

                SetOnline();
                var storageFlows = await GetWorkflowsFromStorage();
                foreach (var storageFlow in storageFlows)
                {
                    if (flowList.Any(x => x.Id == storageFlow.Id))
                    {
                        await RemoveFromStorage(storageFlow.Id);
                    }
                    else
                    {
                        flowList.Add(storageFlow);
                    }
                }

                return flowList.ToArray();
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                return await GetWorkflowsFromStorage();
            }
        }

        /// <summary>
        /// Same merge for tokens; removing a token deletes only its 'token_&lt;id&gt;' item,
        /// because tokens have no index list.
        /// </summary>
        public async Task<TokenMetadata[]> GetTokenList(AuthenticationResult authenticationResult)
        {
            try
            {
                var tokenList = (await GetJson<TokenMetadata[]?>("Token/List",
                                   authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance()))
                               ?.ToList()??new List<TokenMetadata>();

                SetOnline();
                var storageTokens = await GetTokensFromLocalStorage();
                foreach (var storageToken in storageTokens)
                {
                    if (tokenList.Any(x => x.Id == storageToken.Id))
                    {
                        await RemoveTokenFromStorage(storageToken.Id);
                    }
                    else
                    {
                        tokenList.Add(storageToken);
                    }
                }

                return tokenList.ToArray();
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                return await GetTokensFromLocalStorage();
            }
        }

        /// <summary>
        /// Loads each workflow named in group.Urls and links the group's pages, widgets,
        /// transitions and property initializers to them. A workflow is taken from eagerList by URL
        /// (first match) when present, otherwise fetched through GetWorkflowByUrl, so passing
        /// already-loaded workflows saves one request per URL. The binding loops rely on the first
        /// loop having filled group.Workflows.
        /// </summary>
        public async Task FillGroup(WorkflowGroupMetadata group, IList<WorkflowMetadata>? eagerList = null, AuthenticationResult? authenticationResult = null)
        {
            // A null group is a no-op.
            if (group != null)
            {
                var lookup = (eagerList??new List<WorkflowMetadata>()).ToLookup(x => x.Url);

                var groupWorkflowUrls = group.Urls.ToList();

                foreach (var workflowUrl in groupWorkflowUrls)
                {
                    try
                    {
                        var workflowMetadata = lookup[workflowUrl].FirstOrDefault() ?? await GetWorkflowByUrl(workflowUrl,
                            authenticationResult);
                        // A URL that resolves to no workflow is skipped silently rather than
                        // treated as an error.
                        if (workflowMetadata != null)
                        {
                            // The Spec is deserialized with the workflow's Features, then added to
                            // the group next to its metadata.
                            var workflow = new WorkflowSerializer().Deserialize(workflowMetadata.Spec, workflowMetadata.Features);
                            group.Add(workflowMetadata, workflow);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure for one URL aborts the whole fill, wrapped in a
                        // KeyNotFoundException whose message is that URL and whose inner exception
                        // is the cause. Workflows added before it stay in the group.
                        throw new KeyNotFoundException(workflowUrl, e);
                    }
                }

                // Pages are matched by Title: with duplicate titles the first page wins, and an
                // unknown title leaves Page null.
                var pageLookup = group.Pages.ToLookup(x => x.Title);
                // Walks every OpenPageTask reachable from widgets that have a Widget, through
                // their buttons' group transitions.
                foreach (var page in group.Pages.SelectMany(x => x.GetWidgets().Where(a => a.Widget != null).SelectMany(w => w.Widget.Buttons.SelectMany(b => b.GetGroupTransitions().SelectMany(c => c.Tasks.OfType<OpenPageTask>())))))
                {
                    page.Page = pageLookup[page.Title].FirstOrDefault();
                }

                foreach (var widget in group.Pages.SelectMany(x => x.GetWidgets()))
                {
                    // Each widget gets the first group workflow whose metadata URL equals its
                    // WorkflowUrl, both the parsed Workflow and its metadata.
                    var workflowMatch = group.Workflows.FirstOrDefault(x => x.Item1.Url == widget.WorkflowUrl);
                    widget.Workflow = workflowMatch.Item2;
                    widget.WorkflowMetadata = workflowMatch.Item1;

                    foreach (var groupTransition in widget.GetGroupTransitions())
                    {
                        // Transitions are matched by name within the widget's workflow; a missing
                        // workflow or name leaves Transition null.
                        groupTransition.Transition = widget.Workflow?.Transitions.FirstOrDefault(x =>
                            x.Name == groupTransition.TransitionName);
                    }
                }

                foreach (var pageProperty in group.Pages.SelectMany(p => p.PropertyInitialization))
                {
                    // Property initializers are bound to the parsed workflow by URL in the same
                    // way as widgets.
                    pageProperty.Workflow = group.Workflows.FirstOrDefault(w => w.Item1.Url == pageProperty.WorkflowUrl)
                        .Item2;
                }
            }
        }

        /// <summary>
        /// Merges server and cached groups as GetList does, without a user filter, then fills each
        /// group; eagerList is passed to every FillGroup call.
        /// </summary>
        public async Task<WorkflowGroupMetadata[]> GetGroupList(AuthenticationResult authenticationResult, IList<WorkflowMetadata>? eagerList = null)
        {
            try
            {
                var groupList = (await GetJson<WorkflowGroupMetadata[]?>("WorkflowGroup/List",
                                   authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance()))
                               ?.ToList()??new List<WorkflowGroupMetadata>();

                SetOnline();
                var storageGroups = await GetWorkflowGroupsFromStorage();
                foreach (var storageGroup in storageGroups)
                {
                    if (groupList.Any(x => x.Id == storageGroup.Id))
                    {
                        await RemoveGroupFromStorage(storageGroup.Id);
                    }
                    else
                    {
                        groupList.Add(storageGroup);
                    }
                }

                // Each group is filled separately so one failing group does not stop the others; a
                // failed group is still returned, possibly with only some of its workflows added.
                foreach (var group in groupList)
                {
                    try
                    {
                        await FillGroup(group, eagerList, authenticationResult);
                    }
                    catch
                    {
                        //for now we don't throw, since we don't need this functionality on all pages.
                    }
                }

                return groupList.ToArray();
            }
            catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
            {
                SetOffline();
                // Offline, groups come straight from the cache and are not filled.
                return await GetWorkflowGroupsFromStorage();
            }
        }

        private async Task<TokenMetadata[]> GetTokensFromLocalStorage()
        {
            // Tokens have no index, so every local-storage key is scanned for the 'token_' prefix;
            // items that read back as null are dropped below.
            var tokenKeys = (await _localStorage.KeysAsync()).Where(x => x.StartsWith("token_"));
            var tokenList = new List<TokenMetadata>();
            foreach (var storageKey in tokenKeys)
            {
                tokenList.Add(await _localStorage.GetItemAsync<TokenMetadata>(storageKey));
            }

            return tokenList.Where(x => x != null).ToArray();
        }

        private async Task<WorkflowMetadata[]> GetWorkflowsFromStorage()
        {
            // Reads every workflow listed in the 'workflows' index; entries whose item is missing
            // read as null and are filtered out, and the index itself is left as it is.
            var workflows = (await GetWorkflowIdsFromLocalStorage()).Select(x => "workflow_" + x.Id);
            var workflowList = new List<WorkflowMetadata>();
            foreach (var storageKey in workflows)
            {
                workflowList.Add(await _localStorage.GetItemAsync<WorkflowMetadata>(storageKey));
            }

            return workflowList.Where(x => x != null).ToArray();
        }

        private async Task<WorkflowGroupMetadata[]> GetWorkflowGroupsFromStorage()
        {
            // Same as GetWorkflowsFromStorage, for groups listed in the 'workflowgroups' index.
            var groups = (await GetWorkflowGroupIdsFromLocalStorage()).Select(x => "workflowgroup_" + x.Id);
            var groupList = new List<WorkflowGroupMetadata>();
            foreach (var storageKey in groups)
            {
                groupList.Add(await _localStorage.GetItemAsync<WorkflowGroupMetadata>(storageKey));
            }

            return groupList.Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Returns the server's result, or false when offline. The local copy and its index entry
        /// are removed in every case, even when another exception propagates.
        /// </summary>
        public async Task<bool> DeleteWorkflow(WorkflowMetadata workflowMetadata, string id)
        {
            var returnValue = false;
            try
            {
                try
                {
                    // The metadata is posted as the body, with the id also sent as a query value.
                    returnValue = await Post<WorkflowMetadata>("Workflow/Delete", workflowMetadata, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("id", id));
                    SetOnline();
                }
                catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
                {
                    SetOffline();
                    returnValue = false;
                }
            }
            finally
            {
                await RemoveFromStorage(workflowMetadata.Id);
            }
            return returnValue;
        }

        /// <summary>
        /// Same as DeleteWorkflow for tokens; only the 'token_&lt;id&gt;' item exists to remove.
        /// </summary>
        public async Task<bool> DeleteToken(TokenMetadata tokenMetadata, string id)
        {
            var returnValue = false;
            try
            {
                try
                {
                    returnValue = await Post<TokenMetadata>("Token/Delete", tokenMetadata, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("id", id));
                    SetOnline();
                }
                catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
                {
                    SetOffline();
                    returnValue = false;
                }
            }
            finally
            {
                await RemoveTokenFromStorage(tokenMetadata.Id);
            }
            return returnValue;
        }

        /// <summary>
        /// Same as DeleteWorkflow for groups, removing both the item and its 'workflowgroups' index
        /// entry.
        /// </summary>
        public async Task<bool> DeleteWorkflowGroup(WorkflowGroupMetadata groupMetadata, string id)
        {
            var returnValue = false;
            try
            {
                try
                {
                    returnValue = await Post<WorkflowGroupMetadata>("WorkflowGroup/Delete", groupMetadata, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("id", id));
                    SetOnline();
                }
                catch (Exception e) when (e.Message.Contains("Failed to fetch") || e is AccessTokenNotAvailableException)
                {
                    SetOffline();
                    returnValue = false;
                }
            }
            finally
            {
                await RemoveGroupFromStorage(groupMetadata.Id);
            }
            return returnValue;
        }

        public async Task<DappSession> SetSessionVariable(WorkflowGroupMetadata group, string key, string value)
        {
            // Each call is a read-modify-write of the whole session object, stored under
            // 'dapp_session__<group url>'.
            var session = await GetSession(group);
            session.Set(key, value);
            await _localStorage.SetItemAsync(GetDappSessionKey(group), session);
            return session;
        }

        public async Task<DappSession> SetSessionVariable(WorkflowGroupMetadata group, Workflow workflow, Property property, string value)
        {
            // Keys the value by workflow URL and property name through GetKey.
            return await SetSessionVariable(group, GetKey(workflow, property), value);
        }

        public async Task<DappSession> SetSessionVariable(WorkflowGroupMetadata group, Workflow workflow, string value)
        {
            // Stores the value against the workflow's property named exactly 'Id'; Single throws
            // if the workflow has none or more than one.
            return await SetSessionVariable(group, GetKey(workflow, workflow.Properties.Single(x => x.Name == "Id")), value);
        }

        public async Task<DappSession> GetSession(WorkflowGroupMetadata group)
        {
            var session = await _localStorage.GetItemAsync<DappSession>(GetDappSessionKey(group));
            // A group with no stored session gets a new DappSession carrying the group URL; it is
            // not saved until SetSessionVariable writes it.
            if (session == null)
            {
                session = new DappSession {Url = group.Url};
            }

            return session;
        }

        public static string GetKey(Workflow workflow, Property property)
        {
            // Joins the workflow URL and MemberHelper.GetUrl of the property name with a double
            // underscore, then lowercases the whole key, so URLs that differ only in case share
            // entries.
            return $"{workflow.Url}__{MemberHelper.GetUrl(property.Name)}".ToLower();
        }

        private static string GetDappSessionKey(WorkflowGroupMetadata group)
        {
            // Not lowercased, unlike GetKey, so group URLs that differ in case get separate
            // sessions.
            return $"dapp_session__{group.Url}";
        }

        private async Task RemoveFromStorage(string id)
        {
            // Removes both the item and its entry in the 'workflows' index, rewriting the whole
            // index.
            await _localStorage.RemoveItemAsync("workflow_" + id);
            var workflowIdsFromLocalStorage = await GetWorkflowIdsFromLocalStorage();
            workflowIdsFromLocalStorage.RemoveAll(x => x.Id == id);
            await _localStorage.SetItemAsync("workflows", workflowIdsFromLocalStorage);
        }

        private async Task RemoveTokenFromStorage(string id)
        {
            await _localStorage.RemoveItemAsync("token_" + id);
        }

        private async Task RemoveGroupFromStorage(string id)
        {
            // Removes the group item and its 'workflowgroups' index entry, rewriting that index.
            await _localStorage.RemoveItemAsync("workflowgroup_" + id);
            var groupIdsFromLocalStorage = await GetWorkflowGroupIdsFromLocalStorage();
            groupIdsFromLocalStorage.RemoveAll(x => x.Id == id);
            await _localStorage.SetItemAsync("workflowgroups", groupIdsFromLocalStorage);
        }

        private async Task SaveTokenToLocalStorage(TokenMetadata tokenMetadata)
        {
            await _localStorage.SetItemAsync("token_" + tokenMetadata.Id, tokenMetadata);
        }

        private async Task SaveWorkflowToLocalStorage(WorkflowMetadata workflowMetadata)
        {
            // Writes the item first, then replaces any index entry with the same id by a new
            // CacheKey(id, url), so a workflow whose URL changed is found only under its new URL.
            await _localStorage.SetItemAsync("workflow_" + workflowMetadata.Id, workflowMetadata);
            var workflowIdsFromLocalStorage = await GetWorkflowIdsFromLocalStorage();
            workflowIdsFromLocalStorage.RemoveAll(x => x.Id == workflowMetadata.Id);
            workflowIdsFromLocalStorage.Add(new CacheKey(workflowMetadata.Id, workflowMetadata.Url));
            await _localStorage.SetItemAsync("workflows", workflowIdsFromLocalStorage);
        }

        private async Task SaveWorkflowGroupToLocalStorage(WorkflowGroupMetadata group)
        {
            // Same item-plus-index write as for workflows, keyed by group id and URL.
            await _localStorage.SetItemAsync("workflowgroup_" + group.Id, group);
            var groupIdsFromLocalStorage = await GetWorkflowGroupIdsFromLocalStorage();
            groupIdsFromLocalStorage.RemoveAll(x => x.Id == group.Id);
            groupIdsFromLocalStorage.Add(new CacheKey(group.Id, group.Url));
            await _localStorage.SetItemAsync("workflowgroups", groupIdsFromLocalStorage);
        }

        private async Task<List<CacheKey>> GetWorkflowIdsFromLocalStorage()
        {
            // A missing index reads as null and is treated as an empty list.
            return (await _localStorage.GetItemAsync<List<CacheKey>>("workflows") ?? new List<CacheKey>());
        }

        private async Task<List<CacheKey>> GetWorkflowGroupIdsFromLocalStorage()
        {
            return (await _localStorage.GetItemAsync<List<CacheKey>>("workflowgroups") ?? new List<CacheKey>());
        }

        public async Task<IList<WorkflowRef>?> GetWorkflowRefs(AuthenticationResult? authResult, IList<string> externalNames)
        {
            // An empty name list returns an empty list without a request. Otherwise the names are
            // joined with commas into one 'urls' value, so ["a", "b"] becomes "a,b".
            if (!externalNames.Any())
            {
                return new List<WorkflowRef>();
            }
            return await GetJson<IList<WorkflowRef>?>("Workflow/GetRefs", authResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), ("urls", string.Join(",", externalNames)));
        }

        public async Task RegisterAaWallet(string aaWallet)
        {
            // Posts the wallet string itself as the body.
            await Post("Profile/RegisterAaWallet", aaWallet, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        public async Task UpdateNewsletter(bool signUp)
        {
            // Posts the bare flag as the body.
            await Post("Profile/UpdateNewsletter", signUp, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        public async Task UpdateGaslessDisabled(bool disableAa)
        {
            // Posts the bare flag as the body.
            await Post("Profile/UpdateGaslessDisabled", disableAa, new JsonSerializerOptions().ConfigureWelrodexInheritance());
        }

        public async Task<bool> ConfirmEmail(string token)
        {
            // The service refuses a bad token with an error status, which Post raises as WelrodexException.
            try { return await PostWithTokenIfAny("Profile/ConfirmEmail", token, new JsonSerializerOptions().ConfigureWelrodexInheritance()); }
            catch (WelrodexException) { return false; }
        }

        public async Task<VerificationResult> UpdateNewsletter(string email, bool signUp)
        {
            // Overload of the flag-only UpdateNewsletter that also sets the email: it posts both
            // in an EmailUpdateRequest and returns the verification result. The ! operator does no
            // check, so a null reply still comes back as null.
            return (await PostAndFetch<EmailUpdateRequest, VerificationResult>("Profile/SetEmail", new EmailUpdateRequest()
            {
                Email = email,
                SignUp = signUp
            }, new JsonSerializerOptions().ConfigureWelrodexInheritance()))!;
        }

        /// <summary>
        /// Virtual, so a derived client can override it. The final argument to PostAndFetch is true
        /// exactly when no masterUserId is given.
        /// </summary>
        public virtual async Task<VerificationResult?> VerifyToken(string token, string verifierToken, string? masterUserId)
        {
            return await PostAndFetch<TokenPayload, VerificationResult?>("Profile/Verify", new TokenPayload(token, verifierToken, masterUserId), new JsonSerializerOptions().ConfigureWelrodexInheritance(), masterUserId == null);
        }
    }
}
