/*
 * Renders each workflow as a card, filtered by Tags (empty means all), and offers actions based on
 * deployment, ownership, license cost and the ShowEdit switch. Each spec is deserialized on every
 * render so that Poster can draw it; a spec that fails is logged and its card is left out. The
 * Clone button copies the workflow under a new name, saves it through Client and opens it, while a
 * paid clone only navigates to the summary page. Remove is delegated to the parent through
 * DeleteAction.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Shared {
	public class WorkflowList : ComponentBase {
		private const string CssScope = "b-ajdg8t5j4v";

		[Parameter]
		public WorkflowMetadata[]? Workflows { get; set; }

		/// <summary>
		/// When false, hides Run and both Clone buttons and makes CanEdit and CanView false, so
		/// headings are not links; Remove depends only on DeleteAction.
		/// </summary>
		[Parameter]
		public bool ShowEdit { get; set; } = true;

		[Inject]
		private ILogger<WorkflowList> Logger { get; set; }

		[Inject]
		private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		[Inject]
		private ServiceClient Client { get; set; }

		/// <summary>
		/// Read on every render for the ownership checks; it holds a fresh AuthenticationResult
		/// until OnInitializedAsync completes.
		/// </summary>
		private AuthenticationResult _authState = new AuthenticationResult();

		/// <summary>
		/// Remove is rendered only when this is set, and this component removes nothing itself.
		/// </summary>
		[Parameter]
		public Action<WorkflowMetadata>? DeleteAction { get; set; }

		[Parameter]
		public HashSet<string> Tags { get; set; } = new HashSet<string>();

		protected override async Task OnInitializedAsync() {
			_authState = await AuthenticationStateProvider.Authenticate();
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			if (Workflows == null) {
				return;
			}

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "row");
			builder.AddAttribute(2, CssScope);

			var visibleWorkflows = Workflows.Where(x => !Tags.Any() || x.Tags.Any(t => Tags.Contains(t)));
			foreach (var workflowMetadata in visibleWorkflows) {
				Workflow workflow;
				try {
					// Parsed for each card on every render because Poster needs the Workflow
					// object, not only its metadata.
					workflow = new WorkflowSerializer().Deserialize(workflowMetadata.Spec, workflowMetadata.Features);
				}
				catch (Exception e) {
					Logger.LogError(e, "Failed to serialize spec:\r\n" + workflowMetadata.Spec);
					// Skipping here keeps one unparsable spec from breaking the rest of the list.
					continue;
				}

				builder.OpenElement(3, "div");
				builder.AddAttribute(4, "class", "col col-6 two-pane");
				builder.AddAttribute(5, CssScope);

				builder.OpenElement(6, "div");
				builder.AddAttribute(7, "class", "row poster");
				builder.AddAttribute(8, CssScope);
				builder.AddMarkupContent(9, "<div class=\"mirage\" " + CssScope + "></div>\r\n");

				builder.OpenElement(10, "div");
				builder.AddAttribute(11, "class", "col col-8");
				builder.AddAttribute(12, CssScope);
				// The heading links to the summary page when the workflow is deployed and ShowEdit
				// is on; otherwise it links to the editor when the user may edit; otherwise it is
				// plain text.
				if (CanView(workflowMetadata)) {
					builder.OpenElement(13, "a");
					builder.AddAttribute(14, "href", "/summary/" + workflowMetadata.Url);
					builder.AddAttribute(15, CssScope);
					builder.OpenElement(16, "h2");
					builder.AddAttribute(17, CssScope);
					builder.AddContent(18, workflowMetadata.Object);
					builder.AddContent(19, " - ");
					builder.AddContent(20, workflowMetadata.Project);
					builder.CloseElement();
					builder.CloseElement();
				}
				else if (CanEdit(workflowMetadata)) {
					builder.OpenElement(21, "a");
					builder.AddAttribute(22, "href", NavigationManager.GetWorkflowUrl(workflowMetadata));
					builder.AddAttribute(23, CssScope);
					builder.OpenElement(24, "h2");
					builder.AddAttribute(25, CssScope);
					builder.AddContent(26, workflowMetadata.Object);
					builder.AddContent(27, " - ");
					builder.AddContent(28, workflowMetadata.Project);
					builder.CloseElement();
					builder.CloseElement();
				}
				else {
					builder.OpenElement(29, "h2");
					builder.AddAttribute(30, CssScope);
					builder.AddContent(31, workflowMetadata.Object);
					builder.AddContent(32, " - ");
					builder.AddContent(33, workflowMetadata.Project);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.AddMarkupContent(34, "\r\n");

				builder.OpenElement(35, "div");
				builder.AddAttribute(36, "class", "col col-4 right");
				builder.AddAttribute(37, CssScope);
				if (workflowMetadata.IsDeployed && ShowEdit) {
					builder.OpenElement(38, "button");
					builder.AddAttribute(39, "class", "btnPrimary btnSmall likeAButton");
					builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.RunWorkflow(workflowMetadata)));
					builder.AddAttribute(41, CssScope);
					builder.AddContent(42, "Run");
					builder.CloseElement();
				}

				// && binds tighter than ||, so anonymous users always count as others, and a
				// signed-in user counts as other only when the workflow has a non-blank owner that
				// differs. Example: signed in as u1 with a blank owner gives false, so no Clone
				// button appears.
				var ownedByOthers = !_authState.IsAuthenticated
					|| workflowMetadata.User != _authState.UserId && !string.IsNullOrWhiteSpace(workflowMetadata.User);
				// A license cost replaces the free Clone with a paid one that goes to the summary
				// page instead of copying.
				if (ownedByOthers && workflowMetadata.LicenseCost.HasValue && ShowEdit) {
					builder.OpenElement(43, "button");
					builder.AddAttribute(44, "class", "btnSecondary btnSmall likeAButton onlyBig");
					builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => License(workflowMetadata)));
					builder.AddAttribute(46, CssScope);
					builder.AddContent(47, "Clone $");
					// The format "#.##" keeps at most two decimals: 4.5 shows as "$4.5" and 12.345
					// as "$12.35".
					builder.AddContent(48, workflowMetadata.LicenseCost.Value.ToString("#.##"));
					builder.CloseElement();
				}
				else if (ownedByOthers && ShowEdit) {
					builder.OpenElement(49, "button");
					builder.AddAttribute(50, "class", "btnSecondary btnSmall likeAButton onlyBig");
					builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Clone(workflowMetadata)));
					builder.AddAttribute(52, CssScope);
					builder.AddContent(53, "Clone");
					builder.CloseElement();
				}

				if (DeleteAction != null) {
					builder.OpenElement(54, "button");
					builder.AddAttribute(55, "class", "btnSecondary btnSmall likeAButton btnDelete");
					// Hands this card's metadata to the parent's callback; a C# foreach gives each
					// iteration its own variable, so every button captures its own workflow.
					builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAction.Invoke(workflowMetadata)));
					builder.AddAttribute(57, CssScope);
					builder.AddContent(58, "Remove");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.AddMarkupContent(59, "\r\n");

				builder.OpenComponent<Poster>(60);
				builder.AddAttribute(61, "WorkflowMetadata", workflowMetadata);
				builder.AddAttribute(62, "Workflow", workflow);
				builder.CloseComponent();
				builder.CloseElement();
				builder.AddMarkupContent(63, "\r\n");

				builder.OpenElement(64, "div");
				builder.AddAttribute(65, "class", "row posterMetadata");
				builder.AddAttribute(66, CssScope);
				builder.OpenElement(67, "div");
				builder.AddAttribute(68, "class", "col col-12");
				builder.AddAttribute(69, CssScope);
				builder.OpenComponent<DeploymentInfo>(70);
				builder.AddAttribute(71, "Deployment", workflowMetadata);
				builder.CloseComponent();
				builder.AddMarkupContent(72, "\r\n");
				builder.OpenComponent<AuditInfo>(73);
				builder.AddAttribute(74, "WorkflowMetadata", workflowMetadata);
				builder.CloseComponent();
				foreach (var tag in workflowMetadata.Tags) {
					builder.OpenElement(75, "span");
					builder.AddAttribute(76, "class", "tag");
					builder.AddAttribute(77, CssScope);
					builder.AddContent(78, tag);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();

				builder.CloseElement();
			}

			builder.CloseElement();
		}

		private async Task Clone(WorkflowMetadata originalWorkflowMetadata) {
			Workflow originalWorkflow;
			try {
				originalWorkflow = new WorkflowSerializer().Deserialize(originalWorkflowMetadata.Spec, originalWorkflowMetadata.Features);
			}
			catch (Exception e) {
				Logger.LogError(e, "Failed to serialize spec:\r\n" + originalWorkflowMetadata.Spec);
				// Nothing is saved or opened when the spec cannot be parsed.
				return;
			}

			var newWorkflowMetadata = new WorkflowMetadata();

			var newWorkflow = originalWorkflow;
			// Appending the first eight characters of the new metadata's Id makes the copy's
			// project name differ, e.g. "Sales" becomes "Sales " plus those characters; this needs
			// an Id at least eight characters long.
			newWorkflow.ProjectName += " " + newWorkflowMetadata.Id.Substring(0, 8);
			// The rename happens before SyncFromWorkflow is called on the new metadata, which
			// takes the workflow by ref.
			newWorkflowMetadata.SyncFromWorkflow(ref newWorkflow);

			var saveError = await Client.SaveWorkflow(newWorkflowMetadata);
			// Opening waits for the save to finish, so the editor is reached only after
			// SaveWorkflow returns no error.
			if (!string.IsNullOrWhiteSpace(saveError))
			{
				Logger.LogError("Failed to save the clone: " + saveError);
				return;
			}
			NavigationManager.OpenWorkflow(newWorkflowMetadata);
		}

		private async Task License(WorkflowMetadata originalWorkflowMetadata) {
			// Sends the user to the summary page with "clone" as the second argument rather than
			// copying anything here.
			NavigationManager.OpenSummary(originalWorkflowMetadata, "clone");
		}

		/// <summary>
		/// A workflow is editable when the current user owns it or it has no owner, and ShowEdit is
		/// on.
		/// </summary>
		private bool CanEdit(WorkflowMetadata workflowMetadata) => (workflowMetadata.User == _authState.UserId || string.IsNullOrWhiteSpace(workflowMetadata.User)) && ShowEdit;
		private bool CanView(WorkflowMetadata workflowMetadata) => workflowMetadata != null && workflowMetadata.IsDeployed && ShowEdit;
	}
}
