/*
 * Backs a Blazor page that shows one workflow, looked up by the Name route segment, and lets the
 * user edit, run, clone or license it. OnInitializedAsync stores the authentication state, and
 * OnParametersSetAsync then loads the metadata, deserializes its spec and resolves the flow, which
 * every later action reads. Cloning is routed through Clone, which checks sign-in and license
 * cost. A sessionId query is instead checked with VerifyPayment before CloneInner runs. Connecting
 * a wallet loads the flow's latest items to derive the count.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Lib.Shared;
using Welrodex.Lib.Shared.Blockchain;
using Welrodex.Model;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Pages
{
	[Route("/summary/{Name?}")]
	[Layout(typeof(Shared.MainLayout))]
	public partial class Summary
	{
		/// <summary>
		/// Reads the loaded metadata, so it throws if used before OnParametersSetAsync has assigned
		/// _workflowMetadata.
		/// </summary>
		private BlockchainKind Kind => _workflowMetadata.SelectedBlockchainKind;

		private async Task Clone()
		{
			// A null auth state counts as signed out, because the comparison with true fails.
			if (_authState?.IsAuthenticated != true)
			{
				NavigationManager.LogIn();
				return;
			}

			// With a license cost, the dialog leads to LicenseAndClone, and the clone itself only
			// happens after a verified sessionId in OnParametersSetAsync.
			if (_workflowMetadata.LicenseCost != null )
			{
				// show modal
				await JsRuntime.InvokeVoidAsync("MyLib.ShowLicense");
			}
			else
			{
				await CloneInner();
			}
		}

		private async Task CloneInner()
		{
			WorkflowMetadata cloneMetadata;
			try
			{
				cloneMetadata = new WorkflowMetadata();
				// The spec is deserialized with the new metadata's Features, not the source's.
				var cloneWorkflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec, cloneMetadata.Features);

				// Appends the first eight characters of the new Id to keep the name distinct. An
				// Id shorter than eight makes Substring throw, which the catch shows as a message.
				cloneWorkflow.ProjectName = $"{cloneWorkflow.ProjectName} {cloneMetadata.Id.Substring(0, 8)}";

				// The copies below run after this sync, so they override anything it set for the
				// same properties.
				cloneMetadata.SyncFromWorkflow(ref cloneWorkflow);
				cloneMetadata.AuditedSpec = _workflowMetadata.AuditedSpec;
				cloneMetadata.AuditReport = _workflowMetadata.AuditReport;
				cloneMetadata.Description = _workflowMetadata.Description;
				cloneMetadata.Image = _workflowMetadata.Image;
				cloneMetadata.Layout = _workflowMetadata.Layout;
				cloneMetadata.SelectedBlockchainKind = BlockchainKind.Evm;	//Original kind will break because of Deployment account
				cloneMetadata.SelectedChain = _workflowMetadata.SelectedChain;

				// A non-blank error string is rethrown so one catch reports both failed saves and
				// exceptions.
				var saveError = await this.Client.SaveWorkflow(cloneMetadata);
				if (!string.IsNullOrWhiteSpace(saveError))
					throw new Exception(saveError);
			}
			catch (Exception e)
			{
				await this.JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
				return;
			}

			NavigationManager.OpenWorkflow(cloneMetadata);
		}

		[Inject]
		public AuthenticationStateProvider _authStateProvider { get; set; }

		[Inject]
		public MetadataService _metadataService { get; set; }

		protected override async Task OnInitializedAsync()
		{
			// Fetched once per component instance; later actions reuse this result.
			_authState = await AuthenticationStateProvider.Authenticate();
		}

		[Parameter]
		public string Name { get; set; }

		[Parameter]
		[SupplyParameterFromQuery(Name = "sessionId")]
		public string StripeSessionId { get; set; }
		
		protected override async Task OnParametersSetAsync()
		{
			await base.OnParametersSetAsync();

			// The workflow URL name is mandatory; a blank name fails the page instead of loading
			// anything.
			if (string.IsNullOrWhiteSpace(Name))
			{
				throw new ArgumentException("workflow");
			}

			_workflowMetadata = await this.Client.GetWorkflowByUrl(Name, authenticationResult: _authState);

			if (_workflowMetadata == null)
			{
				throw new Exception("Cannot retrieve workflow!");
			}

			// Rebuilt on every parameter change, so _workflow and _flow always match the current
			// Name.
			_workflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec, _workflowMetadata.Features);
			_flow = this.ServiceProvider.GetFlow(_workflowMetadata);

			// License and Clone complete, envoke clone
			if (!string.IsNullOrWhiteSpace(StripeSessionId))
			{
				if (await this.Client.VerifyPayment(StripeSessionId))
				{
					await CloneInner();
				}
				else
				{
					await this.JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Payment failed, please contact support");
				}
			}
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await base.OnAfterRenderAsync(firstRender);

			// Trigger clone dialog via a query parameter (when coming back from Deploy and Run)
			if (firstRender
			&& QueryHelpers.ParseQuery(NavigationManager.ToAbsoluteUri(NavigationManager.Uri).Query).TryGetValue("action", out var action)
			&& action == "clone")
			{
				await Task.Delay(500);
				await this.JsRuntime.InvokeVoidAsync("MyLib.ShowLicense");
			}
		}

		/// <summary>
		/// LicenseAndClone refuses to start payment while this is false.
		/// </summary>
		public bool _agree		= false;

		private async Task EditWorkflow()
		{
			// Set before Save so the stored metadata carries the Design step. If Save fails,
			// navigation is skipped but the in-memory step stays changed.
			_workflowMetadata.EditStep = WorkflowEditStep.Design;
			if (!await Save())
				return;
			NavigationManager.OpenWorkflow(_workflowMetadata);
		}
		
		private async Task<bool> Save()
		{
			try
			{
				// Pushes metadata changes into _workflow by reference before saving. A failure is
				// shown to the user and reported as false.
				_workflowMetadata.SyncToWorkflow(ref _workflow);
				var saveError = await this.Client.SaveWorkflow(_workflowMetadata);
				if (!string.IsNullOrWhiteSpace(saveError))
					throw new Exception(saveError);
			}
			catch (Exception e)
			{
				await this.JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
				return false;
			}
			return true;
		}

		private void Run()
		{
			NavigationManager.RunWorkflow(_workflowMetadata);
		}

		#region Count
		private BlockchainSelector _blockchain;

		[Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
		[Inject] private IServiceProvider ServiceProvider { get; set; }
		[Inject] private IJSRuntime JsRuntime { get; set; }
		[Inject] private NetworkService NetworkService { get; set; }
		[Inject] private NavigationManager NavigationManager { get; set; }

		WorkflowMetadata _workflowMetadata;
		private Workflow _workflow;
		private IFlow _flow;
		private int? _count;

		private IWallet _wallet;

		[Inject] private ServiceClient Client { get; set; }
		private AuthenticationResult _authState;

		private async Task Connected(IWallet wallet)
		{
			_wallet = wallet;

			// Each new wallet reloads the count with that wallet.
			await Load();
		}

		private async Task Load()
		{
			var items = await _flow.GetLatest(_wallet, _workflowMetadata, _workflow);
			// Count is the highest numeric "id" among the latest items, e.g. ids "3", "7", "5"
			// give 7. No items give 0, and a non-numeric id throws FormatException here.
			_count = items.Any() ? items.Max(x => int.Parse(x.GetString("id"))) : 0;
		}
		#endregion

		private async Task GetAbi()
		{ 
			await this.JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", _workflowMetadata.Abi);
		}

		private async Task LicenseAndClone()
		{
			if (!_agree)
			{
				await this.JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Please confirm licensing agreement");
				return;
			}

			// The current page address goes with the metadata when requesting the payment URL.
			var uri = await this.Client.GetPaymentUrl(_workflowMetadata, NavigationManager.Uri);
			NavigationManager.NavigateTo(uri, forceLoad: false, replace: false);
		}
	}
}
