/*
 * Base class for workflow-backed page widgets: when parameters arrive it loads the widget's
 * workflow item, applies its values to the workflow and hands it to the overridable Initialize
 * hook. The protected RunMethod saves continuation data to session storage, runs a transition
 * through the page flow, reloads state from the returned item, then triggers the DappService
 * continuation and closes modals. Id is shared state, set from the page context while loading and
 * then reset by Initialize from the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Blazored.SessionStorage;
using Microsoft.JSInterop;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.App.Model;
using Welrodex.Lib.Data;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Shared.Widgets
{
    public abstract class PageWidgetBase : ComponentBase, IPageWidget
    {
        [Inject] public ServiceClient Client { get; set; }
        [Inject] public IJSRuntime JsRuntime { get; set; }
        [Inject] public NavigationManager NavigationManager { get; set; }
        [Inject] public ISessionStorageService SessionStorage { get; set; }
        [Inject] public DappService DappService { get; set; }

        protected ILookup<string, GroupTransition> GroupTransitions;
        public int? Id { get; set; }

        [Parameter] public PageContext PageContext { get; set; }
        [Parameter] public WidgetLayoutItem LayoutItem { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Loading waits until the layout item has a workflow and the wallet reports it is
            // initialized.
            if (LayoutItem.Workflow != null && PageContext?.Wallet?.IsInitialized == true) 
            {
                await LoadData();
            }
        }
        
        /// <summary>
        /// Builds the lookup by transition name and resolves Id from the page context, loading the
        /// item only when an Id exists; otherwise a null item still goes to SetPropertyValues and
        /// Initialize.
        /// </summary>
        protected virtual async Task LoadData()
        {
            GroupTransitions = LayoutItem.GetGroupTransitions().ToLookup(x => x.TransitionName);
            Id = PageContext?.GetId(LayoutItem);
            WorkflowItem item = null;
            if (Id.HasValue)
            {
                item = await PageContext.Flow.LoadItem(PageContext.Wallet, PageContext.GetMetadata(LayoutItem.Workflow),
                    LayoutItem.Workflow, Id.Value);
            }
            LayoutItem.Workflow?.SetPropertyValues(item);
            await Initialize(item);
        }
        
        /// <summary>
        /// Returns a "step" attribute only when the property type maps to a non-empty step,
        /// otherwise an empty dictionary.
        /// </summary>
        protected IDictionary<string, object> CustomInputAttributes(PropertyType propertyType)
        {
            var attributes = new Dictionary<string, object>();
            var step = propertyType.ToInputStep();
            if (!string.IsNullOrEmpty(step))
            {
                attributes.Add("step", step);
            }
            return attributes;
        }
        
        protected async Task Upload(InputFileChangeEventArgs inputFileChangeEventArgs, BlobProperty blobProperty)
        {
            try
            {
                var uploadResult = await Client.UploadFile<FileUploadResult>(
                    "Upload", inputFileChangeEventArgs, new AuthenticationResult{ IsAuthenticated = false }
                );
                // A non-blank server message is shown and the blob value is left unchanged.
                if (!string.IsNullOrWhiteSpace(uploadResult?.message))
                {
                    await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", uploadResult.message);
                    return;
                }

                blobProperty.Value  = uploadResult?.cid;
            }
            catch (Exception ex)
            {
                // Upload failures are logged and shown to the user rather than rethrown.
                Console.WriteLine(ex);
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
            }
        }


        /// <summary>
        /// Returns false when the transition is null, sign-in fails, write access is missing or the
        /// flow call throws.
        /// </summary>
        private async Task<bool> RunMethod(Transition transition, bool invokeEvents = true, string transactionKey = null)
        {
            if (transition == null)
            {
                return false;
            }

            try
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Running transition '" + transition.Name + "'");

                var workflowMetadata = PageContext.GetMetadata(LayoutItem.Workflow);
                
                var wallet = PageContext.Wallet;
                if (wallet != null && !await wallet.EnsureSignIn(workflowMetadata.GetAddress(workflowMetadata.SelectedBlockchainKind)))
                {
                    await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", "No wallet connection with read/write access", false);
                    return false;
                }

                // A missing wallet or one below read/write access throws here and lands in the
                // general handler, which hides the spinner with the message.
                if (wallet == null || wallet.Access < WalletAccess.ReadWriteAccess)
                {
                    throw new Exception("No wallet connection with read/write access");
                }
                
                var item = await PageContext.Flow.RunMethod(PageContext.Wallet, workflowMetadata, LayoutItem.Workflow, wallet.LoggedInUsername, Id, transition, transactionKey);

                LayoutItem.Workflow?.SetPropertyValues(item);
                
                await Initialize(item);

                // The group-transition overload passes false so the page is not re-rendered before
                // its continuation runs.
                if (invokeEvents)
                {
                    PageContext.StateHasChanged();
                }

                return true;
            }
            catch (Exception ex) when (ex.Message.Contains("Cannot find item with given id"))
            {
                // This error is treated as success, re-rendering the page when events are enabled.
                if (invokeEvents)
                {
                    PageContext.StateHasChanged();
                }
                return true;
            }
            catch (Exception ex)
            {
                await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", ex.Message, false);
                return false;
            }
        }

        private async Task<string> SaveContinuationData(GroupTransition groupTransition)
        {
            // A fresh GUID gives each continuation its own session key, later passed to the flow
            // as the transaction key.
            var key = $"continuation_{Guid.NewGuid()}";
            await SessionStorage.SetItemAsync(key, new TransitionContinuationData
            {
                PageTitle = PageContext.Page.Title,
                WidgetId = LayoutItem.Widget.Id,
                GroupTransitionId = groupTransition?.Id,
                ItemId = Id
            });
            return key;
        }
        
        /// <summary>
        /// Continuation data is saved before the transition runs, and the DappService continuation
        /// and modal close follow only a successful run.
        /// </summary>
        protected async Task<bool> RunMethod(GroupTransition transition)
        {
            var transactionKey = await SaveContinuationData(transition);
            if (!await RunMethod(transition.Transition, false, transactionKey))
            {
                return false;
            }
            
            await DappService.RunMethodContinuation(PageContext, transition, Id, LayoutItem);

            await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");

            return true;
        }
        
        protected virtual async Task Initialize(WorkflowItem item)
        {
            // Replaces Id with the item's "id" parsed as an integer, so "42" gives 42 while a null
            // item or non-numeric id gives null.
            Id = !int.TryParse(item?.GetString("id") ?? string.Empty, out var id) ? null : id;
            await Task.Yield();
        }
    }
}
