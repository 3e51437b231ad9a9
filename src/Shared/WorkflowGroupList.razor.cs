/*
 * Renders each workflow group as a card inside one row, and renders nothing at all while
 * WorkflowGroups is null. Only groups that match the Tags filter get a card. Each card shows the
 * group name, optional Run and Edit buttons, a GroupPoster, then DeploymentInfo and the group's
 * tags. The signed-in user's identity is fetched once at initialisation into _authState and is
 * read on every render to decide whether Edit appears.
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
	public class WorkflowGroupList : ComponentBase {
		/// <summary>
		/// Added as a bare attribute to every element this component emits, including those inside
		/// raw markup strings, so that style rules scoped to this component match them.
		/// </summary>
		private const string CssScope = "b-yerj7ctpga";

		[Parameter]
		public WorkflowGroupMetadata[]? WorkflowGroups { get; set; }

		[Inject]
		private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

		[Inject]
		private NavigationManager NavigationManager { get; set; }

		[Inject]
		private ServiceClient Client { get; set; }

		/// <summary>
		/// Starts as an empty result, so renders that run before OnInitializedAsync finishes still
		/// have a value to compare owners against.
		/// </summary>
		private AuthenticationResult _authState = new AuthenticationResult();

		[Parameter]
		public HashSet<string> Tags { get; set; } = new HashSet<string>();

		protected override async Task OnInitializedAsync() {
			_authState = await AuthenticationStateProvider.Authenticate();
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder) {
			// Until the groups are supplied, not even the outer row is rendered.
			if (WorkflowGroups == null) {
				return;
			}

			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "row");
			builder.AddAttribute(2, CssScope);

			// An empty Tags set shows every group; otherwise a group needs at least one shared
			// tag. Example: with Tags {"ml"}, a group tagged {"ml","etl"} is shown and one tagged
			// {"etl"} is hidden; with Tags empty, both are shown.
			var visibleGroups = WorkflowGroups.Where(x => !Tags.Any() || x.Tags.Any(t => Tags.Contains(t)));
			foreach (var group in visibleGroups) {
				// Sequence numbers are fixed per source position and reused on every pass of the
				// loop, so the renderer diffs the cards by position.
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
				builder.OpenElement(13, "h2");
				builder.AddAttribute(14, CssScope);
				builder.AddMarkupContent(15,
					"<span class=\"h2Arrow\" " + CssScope + "><img src=\"_content/Welrodex.Client.Lib/assets/ring.svg\" alt=\"ring\" " + CssScope + ">\r\n"
					+ "<img style=\"margin-left: -15px;\" src=\"_content/Welrodex.Client.Lib/assets/ring.svg\" alt=\"ring2\" " + CssScope + "></span>\r\n");
				builder.AddContent(16, group.Name);
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(17, "\r\n");

				builder.OpenElement(18, "div");
				builder.AddAttribute(19, "class", "col col-4 right");
				builder.AddAttribute(20, CssScope);
				// Run is offered for every deployed group, whoever owns it.
				if (group.IsDeployed) {
					builder.OpenElement(21, "button");
					builder.AddAttribute(22, "class", "btnPrimary btnSmall likeAButton");
					builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.RunWorkflowGroup(group)));
					builder.AddAttribute(24, CssScope);
					builder.AddContent(25, "Run");
					builder.CloseElement();
				}
				// Edit appears only when the group's owner equals the current user id.
				if (group.User == _authState.UserId) {
					builder.OpenElement(26, "button");
					builder.AddAttribute(27, "class", "btnSecondary btnSmall likeAButton");
					builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.OpenWorkflowGroup(group)));
					builder.AddAttribute(29, CssScope);
					builder.AddContent(30, "Edit");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.AddMarkupContent(31, "\r\n");

				builder.OpenComponent<GroupPoster>(32);
				builder.AddAttribute(33, "WorkflowGroupMetadata", group);
				builder.CloseComponent();
				builder.CloseElement();
				builder.AddMarkupContent(34, "\r\n");

				builder.OpenElement(35, "div");
				builder.AddAttribute(36, "class", "row posterMetadata");
				builder.AddAttribute(37, CssScope);
				builder.OpenElement(38, "div");
				builder.AddAttribute(39, "class", "col col-12");
				builder.AddAttribute(40, CssScope);
				builder.OpenComponent<DeploymentInfo>(41);
				builder.AddAttribute(42, "Deployment", group);
				builder.CloseComponent();
				foreach (var tag in group.Tags) {
					builder.OpenElement(43, "span");
					builder.AddAttribute(44, "class", "tag");
					builder.AddAttribute(45, CssScope);
					builder.AddContent(46, tag);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();

				builder.CloseElement();
			}

			builder.CloseElement();
		}
	}
}
