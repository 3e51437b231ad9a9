/*
 * Renders a clickable summary card for a workflow group as a table of three rows. The header row
 * has one empty cell per URL. The middle row has one icon cell per workflow, each led by a 100px
 * arrow cell. The last row has one end cell per URL. Clicking anywhere on the card navigates: a
 * deployed group is run, and any other group is opened. URL count and workflow count are read
 * separately, so the header and end rows can differ in length from the icon row.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Shared
{
    public class GroupPoster : ComponentBase
    {
        private const string CssScope = "b-e3eejx48z6";

        [Inject]
        private NavigationManager NavigationManager { set; get; }

        [Parameter]
        public WorkflowGroupMetadata WorkflowGroupMetadata { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Counted once and reused for both the header row and the end row.
            // WorkflowGroupMetadata and its Urls must be non-null before the first render.
            int urlCount = WorkflowGroupMetadata.Urls.Count;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col col-12 editorSection noexpand likeAButton doesNotHaveActiveState");
            // The handler sits on the outer div, so a click on any cell of the table reaches
            // OpenWorkflowGroup.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenWorkflowGroup));
            builder.AddAttribute(3, CssScope);
            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "editorTable ");
            builder.AddAttribute(6, "cellspacing", "0");
            builder.AddAttribute(7, "cellpadding", "0");
            builder.AddAttribute(8, CssScope);
            builder.OpenElement(9, "thead");
            builder.AddAttribute(10, CssScope);
            builder.OpenElement(11, "tr");
            builder.AddAttribute(12, CssScope);
            for (int i = 0; i < urlCount; i++)
            {
                // Raw markup cannot take AddAttribute, so the scope attribute is written inline in
                // the string. The same sequence number on every loop pass lets the renderer diff
                // repeated cells.
                builder.AddMarkupContent(13, "<th b-e3eejx48z6></th>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n            ");
            builder.OpenElement(15, "tbody");
            builder.AddAttribute(16, CssScope);
            builder.OpenElement(17, "tr");
            builder.AddAttribute(18, CssScope);
            // Each workflow is a tuple whose first item supplies the icon name.
            foreach (var workflow in WorkflowGroupMetadata.Workflows)
            {
                builder.OpenElement(19, "td");
                builder.AddAttribute(20, CssScope);
                builder.AddMarkupContent(21, "<div class=\"arrowCell\" style=\"width: 100px\" b-e3eejx48z6></div>\r\n                            ");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "swimlaneCell itemCell stateCell notCurrentState");
                builder.AddAttribute(24, CssScope);
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, CssScope);
                builder.OpenElement(27, "img");
                builder.AddAttribute(28, "class", "blackIcon");
                // For example, an Image of "truck" gives
                // "_content/Welrodex.Client.Lib/assets/icon_black_truck.svg".
                builder.AddAttribute(29, "src", "_content/Welrodex.Client.Lib/assets/icon_black_" + workflow.Item1.Image + ".svg");
                builder.AddAttribute(30, "alt", "icon");
                builder.AddAttribute(31, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // These four closes end the img, the inner div, the swimlane div and the td, in
                // that order.
                builder.CloseElement();
            }
            // Ends the icon row. The end-cell row that follows is a second row of the same tbody.
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n                ");
            builder.OpenElement(33, "tr");
            builder.AddAttribute(34, CssScope);
            for (int i = 0; i < urlCount; i++)
            {
                builder.AddMarkupContent(35, "<td b-e3eejx48z6><div class=\"swimlaneCell endCell notCurrentState\" b-e3eejx48z6></div></td>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The last four closes end the second row, tbody, table and the outer clickable div.
            builder.CloseElement();
        }

        private void OpenWorkflowGroup()
        {
            // IsDeployed alone picks the navigation target: true runs the group, false opens it.
            if (WorkflowGroupMetadata.IsDeployed)
            {
                NavigationManager.RunWorkflowGroup(WorkflowGroupMetadata);
            }
            else
            {
                NavigationManager.OpenWorkflowGroup(WorkflowGroupMetadata);
            }
        }
    }
}
