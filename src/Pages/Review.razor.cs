/*
 * Drives the audit step of a workflow found by its URL, where OnParametersSetAsync ends in one of
 * three cases: not found, back from payment with a session id, or listing the auditors. Order
 * sends the selected auditor and its included add-ons to the service and leaves for the payment
 * page. That page returns here with sessionId set, so the next parameter pass starts the audit.
 * Deploy moves the workflow on to its deploy step.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;
using Welrodex.App.Model;
using Welrodex.App.Model.Services.Records;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Pages
{
	/// <summary>The Audit step: the auditors and the server's price for this workflow, ordering one and following its status.</summary>
	[Authorize]
	[Route("/audit/{Url}")]
	[Layout(typeof(Shared.MainLayout))]
	public partial class Review
	{
		[Parameter] public string Url { get; set; }

		/// <summary>Set by the payment page on its way back.</summary>
		[Parameter, SupplyParameterFromQuery(Name = "sessionId")] public string SessionId { get; set; }

		[Inject] private ServiceClient Client { get; set; }
		[Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
		[Inject] private NavigationManager NavigationManager { get; set; }
		[Inject] private IJSRuntime JsRuntime { get; set; }

		private WorkflowMetadata _workflowMetadata;
		private bool _notFound;
		private AuditOptions _options;
		private AuditAndAuditor _selected;
		/// <summary>
		/// The audit already ordered, either started from a payment session or found with the
		/// loaded options; null while none exists.
		/// </summary>
		private AuditAndAuditor _ordered;

		protected override async Task OnParametersSetAsync()
		{
			var authState = await AuthenticationStateProvider.Authenticate();
			_workflowMetadata = await Client.GetWorkflowByUrl(Url, authState);
			_notFound = _workflowMetadata == null;
			if (_notFound)
			{
				return;
			}

			if (!string.IsNullOrWhiteSpace(SessionId))
			{
				// Back from the payment page: the audit starts (as far as it is paid).
				_ordered = await Client.StartAudit(SessionId, authState);
				return;
			}

			_options = await Client.LoadAuditorsFor(_workflowMetadata, authState);
			if (_options?.Audit != null)
			{
				// Ordered before: its latest status, with its auditor.
				var update = await Client.UpdateAudit(_options.Audit, authState);
				// The refreshed audit is preferred; when the update returns nothing, the loaded
				// audit is kept with no auditor.
				_ordered = new AuditAndAuditor { Audit = update?.Audit ?? _options.Audit, Auditor = update?.Auditors.FirstOrDefault()?.Auditor };
			}
		}

		private async Task Order()
		{
			if (_selected == null)
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Please select an auditor");
				return;
			}

			// The current page address goes along as the return URL, which is how the payment page
			// comes back here carrying sessionId.
			var payment = await Client.PrepareAudit(_workflowMetadata, _selected.Auditor, NavigationManager.Uri,
				_selected.Audit.AddOns.Where(x => x.IsIncluded).ToList());
			NavigationManager.NavigateTo(payment.Url);
		}

		private async Task Deploy()
		{
			// The step is set before saving, so the saved workflow opens on its deploy step; on a
			// save error the user stays on this page.
			_workflowMetadata.EditStep = WorkflowEditStep.Deploy;
			var saveError = await Client.SaveWorkflow(_workflowMetadata);
			if (!string.IsNullOrWhiteSpace(saveError))
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", saveError);
				return;
			}
			NavigationManager.OpenWorkflow(_workflowMetadata);
		}
	}
}
