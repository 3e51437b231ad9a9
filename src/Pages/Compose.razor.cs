/*
 * Drives a multi-step wizard that edits one WorkflowGroupMetadata held in _group through the
 * DAppDetails, Design, Pages and Share steps, saving it through ServiceClient whenever the user
 * steps back or forward. BuildRenderTree builds the whole page by hand: a header, the section for
 * the current EditStep, an editor panel while a page is selected, then a footer, four colour
 * pickers and three modal dialogs. Selection state is spread over _selectedItem (page),
 * _selectedTransition and WidgetManagerContext.SelectedWidget; SetSelected resets all three
 * together before choosing one. Focus requests are stored in focusElement and carried out in
 * OnAfterRenderAsync, once the target element exists in the DOM. Browser-side work such as
 * messages, confirms, focusing and closing modals goes through JS interop calls to functions under
 * MyLib or to confirm.
 */
using BlazorColorPicker;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Welrodex.App.Model;
using Welrodex.App.Model.Helpers;
using Welrodex.App.Model.Services;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Data;
using Welrodex.Lib.Shared;
using Welrodex.Model;
using Welrodex.Model.Helpers;

namespace Welrodex.Client.Lib.Pages
{
	/// <summary>
	/// Only authenticated users reach this page. The route's optional segment fills Name: without
	/// it a new group is composed, and with it an existing group is loaded by that url in
	/// OnInitializedAsync.
	/// </summary>
	[Authorize]
	[Layout(typeof(MainLayout))]
	[Route("/compose/{Name?}")]
	public class Compose : ComponentBase
	{
		/// <summary>
		/// Scope attribute added to every element this component renders. The same literal also
		/// appears inside the raw markup strings below, so a change here must also be made in every
		/// one of those strings.
		/// </summary>
		private const string CssScope = "b-yo5wmbpgjc";

		/// <summary>
		/// Route value for an existing group's url. Only OnInitializedAsync and the header read it,
		/// so a later change of this parameter while the component stays alive does not load a
		/// different group.
		/// </summary>
		[Parameter]
		public string Name { get; set; }

		/// <summary>
		/// Shared with LayoutItemComponent through its Context attribute. It holds the selected
		/// widget and the container (RepeaterLayoutItem) that new widgets go into, and its
		/// StateHasChanged event is wired to this page's re-render in OnInitializedAsync.
		/// </summary>
		public WidgetManagerContext WidgetManagerContext { get; init; } = new WidgetManagerContext();

		/// <summary>
		/// Each of these four flags feeds the IsOpened parameter of one ColorPicker in
		/// RenderColorPickers. The matching Open method sets it and the Close callback clears it.
		/// </summary>
		private bool textColorOpen = false;
		private bool backgroundColorOpen = false;
		private bool primaryColorOpen = false;
		private bool secondaryColorOpen = false;
		private string _color;
		/// <summary>
		/// Bound to the workflow search box on the details step; Find sends it as the url to look
		/// up.
		/// </summary>
		private string _searchText;
		/// <summary>
		/// Group transition whose arrow is highlighted in the diagram and which AddTask appends new
		/// tasks to. SetSelected sets it when a transition is picked, and so does the "Add task"
		/// link just before the task modal opens.
		/// </summary>
		private GroupTransition _selectedTransition;
		/// <summary>
		/// Page shown in the editor canvas. While it is non-null BuildRenderTree renders the
		/// editor. When a transition or widget is selected it holds the page that owns it.
		/// </summary>
		private Page _selectedItem;
		/// <summary>
		/// Element id to focus after the next render; OnAfterRenderAsync clears it once focusing
		/// succeeds.
		/// </summary>
		private string focusElement;

		private void OpenTextColor()
		{
			textColorOpen = true;
		}

		/// <summary>
		/// Called through the ColorPicker's Closed callback with the chosen colour. It clears the
		/// open flag so the picker renders closed, and stores the colour on the group. The three
		/// Close methods below follow the same pattern for their own colour.
		/// </summary>
		private void CloseTextColor(string color)
		{
			textColorOpen = false;
			_group.TextColor = color;
		}

		private void OpenBackgroundColor()
		{
			backgroundColorOpen = true;
		}

		private void CloseBackgroundColor(string color)
		{
			backgroundColorOpen = false;
			_group.BackgroundColor = color;
		}

		private void OpenPrimaryColor()
		{
			primaryColorOpen = true;
		}

		private void ClosePrimaryColor(string color)
		{
			primaryColorOpen = false;
			_group.PrimaryColor = color;
		}
		private void OpenSecondaryColor()
		{
			secondaryColorOpen = true;
		}

		private void CloseSecondaryColor(string color)
		{
			secondaryColorOpen = false;
			_group.SecondaryColor = color;
		}

        [Inject]
        public AuthenticationStateProvider _authStateProvider { get; set; }

        [Inject]
        public MetadataService _metadataService { get; set; }

        [Inject]
        private WidgetRegistry WidgetRegistry { get; set; }

        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private ServiceClient Client { get; set; }

        /// <summary>
        /// Appends a new layout item for the chosen widget type to
        /// WidgetManagerContext.RepeaterLayoutItem, so RepeaterLayoutItem must already be set by
        /// the time a widget is picked. Selecting the new item makes the editor switch to its
        /// widget details. The JS call then closes the widget modal.
        /// </summary>
        private async Task AddWidget(WidgetRegistration widget)
		{
			var widgetLayout = new WidgetLayoutItem() { Widget = widget };
			WidgetManagerContext.RepeaterLayoutItem.Children.Add(widgetLayout);

			WidgetManagerContext.SelectedWidget = widgetLayout;
			await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
		}

		/// <summary>
		/// Clears all three selections first, so at most one of transition or widget is ever
		/// selected. With no argument it simply deselects everything and requests no focus. The
		/// type switch decides what item is. A transition or widget also keeps setAlsoPage as the
		/// selected page, so the editor canvas stays on the owning page. Both of those cases
		/// request focus on the element with id "transitionName". A page requests focus on
		/// "pageName".
		/// </summary>
		private void SetSelected(object item = null, Page setAlsoPage = null)
		{
			_selectedTransition = null;
			_selectedItem = null;
			WidgetManagerContext.SelectedWidget = null;

			switch (item)
			{
				case GroupTransition groupTran:
					_selectedTransition = groupTran;
					_selectedItem = setAlsoPage;
					FocusAfterRender("transitionName");
					break;

				case WidgetLayoutItem widgetLayout:
					WidgetManagerContext.SelectedWidget = widgetLayout;
					_selectedItem = setAlsoPage;
					FocusAfterRender("transitionName");
					break;

				case Page page:
					_selectedItem = page;
					FocusAfterRender("pageName");
					break;
			}
			// Whenever a page ends up selected, it is brought up to date against every workflow of
			// the group (the deserialized Item2 of each pair) before the editor renders it.
			_selectedItem?.EnsureProperties(_group.Workflows.Select(x => x.Item2));
		}
		/// <summary>
		/// Clears the selection after removing the page, so the editor does not keep showing a page
		/// that is no longer in the group.
		/// </summary>
		private void RemovePage(Page page)
		{
			_group.Pages.Remove(page);

			SetSelected();
		}

		/// <summary>
		/// Shifts the selected page by move positions. Example: pages [A,B,C] with B selected and
		/// move -1 gives newIndex 0; removing B leaves [A,C], and inserting it at 0 gives [B,A,C].
		/// With C selected and move +1, newIndex is 3, which equals Count, so nothing happens. For
		/// a step of one, removing before inserting still lands the page at newIndex.
		/// </summary>
		private void Move(int move)
		{
			var oldIndex = _group.Pages.IndexOf(_selectedItem);
			var newIndex = oldIndex + move;
			if (newIndex == _group.Pages.Count || newIndex < 0) return;

			_group.Pages.Remove(_selectedItem);
			_group.Pages.Insert(newIndex, _selectedItem);
		}

		/// <summary>
		/// Same one-step reorder as Move, applied to the page's parameter list. Order matters here
		/// because the parameters modal warns that the first parameter to return a value for a key
		/// wins.
		/// </summary>
		private void MoveParam(PageProperty property, int move)
		{
			var oldIndex = _selectedItem.PropertyInitialization.IndexOf(property);
			var newIndex = oldIndex + move;
			if (newIndex == _selectedItem.PropertyInitialization.Count || newIndex < 0) return;

			_selectedItem.PropertyInitialization.Remove(property);
			_selectedItem.PropertyInitialization.Insert(newIndex, property);
		}

		/// <summary>
		/// Reorders the selected widget inside its container by one step. It returns early when
		/// either the container or the selection is missing, and also at either end of the list.
		/// </summary>
		private void MoveWidget(int move)
		{
			if (WidgetManagerContext?.RepeaterLayoutItem == null || WidgetManagerContext?.SelectedWidget == null) return;

			var oldIndex = WidgetManagerContext.RepeaterLayoutItem.Children.IndexOf(WidgetManagerContext.SelectedWidget);
			var newIndex = oldIndex + move;
			if (newIndex == WidgetManagerContext.RepeaterLayoutItem.Children.Count || newIndex < 0) return;

			WidgetManagerContext.RepeaterLayoutItem.Children.Remove(WidgetManagerContext.SelectedWidget);
			WidgetManagerContext.RepeaterLayoutItem.Children.Insert(newIndex, WidgetManagerContext.SelectedWidget);
		}

		/// <summary>
		/// Runs after every render. A pending focus request is sent to the browser, and
		/// focusElement is cleared only when the call succeeds. If the call throws, for example
		/// because the element is not yet on the page, the error is ignored and the same id is
		/// tried again after the next render.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await base.OnAfterRenderAsync(firstRender);
			if (!string.IsNullOrWhiteSpace(focusElement))
			{
				try
				{
					await JsRuntime.InvokeVoidAsync("MyLib.FocusElement", focusElement);
					focusElement = null;
				}
				catch
				{

				}
			}
		}

		/// <summary>
		/// Only records the id; the focus itself happens in OnAfterRenderAsync, because the element
		/// usually does not exist until the render that this state change triggers.
		/// </summary>
		private void FocusAfterRender(string elementId)
		{
			focusElement = elementId;
		}

		/// <summary>
		/// Adds the workflow whose url matches _searchText to the group. A missing workflow and any
		/// other failure end up as a browser message through the catch block.
		/// </summary>
		private async Task Find()
		{
			try
			{
				var metadata = await Client.GetWorkflowByUrl(_searchText);
				if (metadata == null)
					throw new Exception("Cannot find workflow " + _searchText);

				// The group adopts the found workflow's chain when the group has none yet, or when
				// the workflow names one. Example: group unset and workflow on chain X gives X.
				// Group on Y and workflow unset keeps Y. Group on Y and workflow on X switches to
				// X.
				if (_group.SelectedChain == default || metadata.SelectedChain != default)
				{
					_group.SelectedBlockchainKind = metadata.SelectedBlockchainKind;
					_group.SelectedChain = metadata.SelectedChain;
				}

				// Builds the workflow object from the stored spec and features, and keeps it
				// paired with its metadata in the group, so later steps have both.
				var workflow = new WorkflowSerializer().Deserialize(metadata.Spec, metadata.Features);
				_group.Add(metadata, workflow);
			}
			catch (Exception ex)
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
			}
		}

		/// <summary>
		/// Sends the picked file to the "Upload" endpoint and stores the returned cid as the
		/// group's logo. A non-blank message in the response counts as a failure: it is shown and
		/// the logo is left unchanged. Thrown errors are written to the console and shown as well.
		/// </summary>
		private async Task Upload(InputFileChangeEventArgs inputFileChangeEventArgs)
		{
			try
			{
				var response = await Client.UploadFile<FileUploadResult>("Upload", inputFileChangeEventArgs);
				if (!string.IsNullOrWhiteSpace(response?.message))
				{
					await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", response.message);
					return;
				}
				// A null response sets the logo to null, which hides the preview image on the
				// design step.
				_group.Logo = response?.cid;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
			}
		}

		/// <summary>
		/// The one object every step edits and every save sends. A fresh instance serves new
		/// compositions; OnInitializedAsync replaces it when a route Name is given.
		/// </summary>
		private WorkflowGroupMetadata _group = new WorkflowGroupMetadata();

		/// <summary>
		/// Order matters here. The user id is stamped on the fresh group first. That fresh group is
		/// then thrown away when a route Name loads an existing one, so a loaded group keeps
		/// whatever user it came with. A name that resolves to nothing makes initialization throw.
		/// Subscribing to the context's StateHasChanged lets widget edits made inside child
		/// components re-render this page.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			_group.User = (await _authStateProvider.Authenticate()).UserId;

			if (!string.IsNullOrWhiteSpace(Name))
			{
				_group = await GetGroup(Name);
				if (_group == null)
					throw new Exception("Cannot retrieve workflow!");
			}
			WidgetManagerContext.StateHasChanged += StateHasChanged;


			await base.OnInitializedAsync();
		}

		/// <summary>
		/// Looks a group up by url; callers treat null as meaning no group has that url.
		/// </summary>
		private async Task<WorkflowGroupMetadata> GetGroup(string url)
		{
			return await Client.GetGroupByUrl(url);
		}

		/// <summary>
		/// Does nothing on the first step. Otherwise it saves before going back, so edits on the
		/// current step are kept. The selection is cleared because the editor panel only applies to
		/// pages. EditStep is then decremented, which relies on the step values being adjacent in
		/// enum order.
		/// </summary>
		private async Task PreviousPage()
		{
			if (_group.EditStep == ComposerEditStep.DAppDetails)
				return;

			await Client.SaveGroup(_group);
			SetSelected();
			_group.EditStep--;
		}
		/// <summary>
		/// Advances the wizard after two checks: the group must have a non-blank Url, and no other
		/// group (different Id) may already use it. The step is incremented only while it is before
		/// Share. Reaching Share marks the group deployed and stamps DeployedAt. The group is saved
		/// every time. Example: from Pages, Next moves to Share and deploys. Pressing Next again on
		/// Share leaves the step unchanged, stamps DeployedAt again, saves, and navigates to the
		/// deployed app.
		/// </summary>
		private async Task NextPage()
		{
			if (string.IsNullOrWhiteSpace(_group.Url))
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Invalid project name");
				return;
			}

			var existingGroup = await GetGroup(_group.Url);
			if (existingGroup != null && existingGroup.Id != _group.Id)
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Url needs to be unique");
				return;
			}

			// Captured before the increment, so navigation happens only when Next is pressed while
			// already on Share, not on the press that reaches it.
			var open = _group.EditStep == ComposerEditStep.Share;
			if (_group.EditStep < ComposerEditStep.Share)
			{
				_group.EditStep++;
			}
			if (_group.EditStep == ComposerEditStep.Share)
			{
				_group.IsDeployed = true;
				_group.DeployedAt = DateTimeOffset.Now;
			}
			await Client.SaveGroup(_group);
			
			SetSelected();
			if (open)
			{
				NavigationManager.NavigateTo("dapp/" + _group.Url, false, false);
			}
		}

		/// <summary>
		/// Asks through the browser's confirm dialog, deletes the group on the server, then returns
		/// to the site root.
		/// </summary>
		private async Task Delete()
		{
			bool confirmed = await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure?");
			if (!confirmed)
				return;

			await Client.DeleteWorkflowGroup(_group, _group.Id);
			NavigationManager.NavigateTo("/", false, false);
		}

		/// <summary>
		/// New pages start as the first default layout from the metadata service; First throws if
		/// that list is empty. Selecting the page opens its editor and focuses the title box.
		/// </summary>
		private void AddPage()
		{
			var newLayout = _metadataService.GetDefaultLayouts().First();
			_group.Pages.Add(newLayout);
			SetSelected(newLayout);
		}

		/// <summary>
		/// Replaces only the selected page's layout type and children with those of the chosen
		/// template, so the title and parameters stay. The confirm appears only when the page
		/// already holds widgets, because the new children replace them.
		/// </summary>
		private async Task SetLayout(Page newLayout)
		{
			if (_selectedItem == null)
				return;

			if (_selectedItem.GetWidgets().Any())
			{
				bool confirmed = await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure you wish to change the layout? This will reset all content.");
				if (!confirmed)
					return;
			}

			_selectedItem.LayoutType = newLayout.LayoutType;
			_selectedItem.Children = newLayout.Children;
		}
		/// <summary>
		/// Resolves the picked property name on the widget's workflow. A name that is missing, or a
		/// property that is not a ForeignKeyProperty, leaves ForeignKeyId null because of the as
		/// cast.
		/// </summary>
		private void SetPropertyToLoadButton(ChangeEventArgs e, WidgetLoadButton loadButton, WidgetLayoutItem widget)
		{

			var prop = e.Value?.ToString();
			loadButton.ForeignKeyId = widget.Workflow?.FindProperty(prop) as ForeignKeyProperty;
		}


		/// <summary>
		/// Adds the transition picked in a widget's "add transition" select. The placeholder option
		/// sends an empty value, which matches no transition name, so nothing is added. Picking the
		/// same name twice adds two entries.
		/// </summary>
		private void AddGroupTran(ChangeEventArgs changeEventArgs, WidgetAutoButton multiButton)
		{
			var tranName = changeEventArgs.Value?.ToString();
			var transition = WidgetManagerContext.SelectedWidget?.Workflow?.Transitions.FirstOrDefault(x => x.Name == tranName);
			if (transition == null)
				return;

			multiButton.GroupTransitions.Add(new GroupTransition(transition));
		}

		/// <summary>
		/// Appends to the transition chosen by the "Add task" link, then closes the modal through
		/// JS.
		/// </summary>
		private async Task AddTask(GroupTask task)
		{
			_selectedTransition.Tasks.Add(task);
			await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
		}
		/// <summary>
		/// Asks before removing. Removal from the container is skipped when no container is set,
		/// but the selection is cleared either way, which sends the editor panel back to page
		/// details.
		/// </summary>
		private async Task RemoveWidget()
		{
			if (WidgetManagerContext?.SelectedWidget == null)
				return;

			bool confirmed = await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure you wish to remove the widget?");
			if (!confirmed)
				return;

			WidgetManagerContext.RepeaterLayoutItem?.Children.Remove(WidgetManagerContext.SelectedWidget);
			WidgetManagerContext.SelectedWidget = null;
		}

		/// <summary>
		/// Copies the chosen method onto the page parameter and rebuilds its argument list from the
		/// method's properties, keeping only Name and Type. The placeholder option matches no
		/// method, so the default tuple arrives: Method becomes null and Parameters an empty list.
		/// </summary>
		private void SetSelectedMethod((string, Property[]) selection, PageProperty pageProperty)
		{
			pageProperty.Method = selection.Item1;
			pageProperty.Parameters = selection.Item2?.Select(x => new PagePropertyParameter() { Name = x.Name, Type = x.Type }).ToList() ?? new List<PagePropertyParameter>();
		}

		/// <summary>
		/// Looks the pair up by the deserialized workflow's Url, while the options are rendered
		/// from the metadata's Url, so the two must agree. The placeholder option carries its text
		/// as its value and matches nothing. The default tuple then sets both Workflow and
		/// WorkflowMetadata on the widget to null.
		/// </summary>
		private void SetWorkflow(ChangeEventArgs e)
		{
			var wf = _group.Workflows.FirstOrDefault(x => x.Item2.Url == e.Value?.ToString());
			if (WidgetManagerContext.SelectedWidget != null)
			{
				WidgetManagerContext.SelectedWidget.Workflow = wf.Item2;
				WidgetManagerContext.SelectedWidget.WorkflowMetadata = wf.Item1;
			}
		}

		/// <summary>
		/// True only when the sector has a group transition whose transition has at least one
		/// Payment entry; a missing group transition or transition counts as false. Payment arrows
		/// get the arrowPay class and a separate stroke colour.
		/// </summary>
		private static bool IsPayment(Sector sector)
		{
			return sector.GroupTransition?.Transition?.Payment.Any() == true;
		}

		/// <summary>
		/// Each render call passes fixed sequence numbers, and every helper uses its own
		/// non-overlapping range, so the renderer can match elements between renders. New elements
		/// need numbers that are not already taken. The step sections come first. The editor
		/// follows whenever a page is selected. The footer, colour pickers and modals are always
		/// emitted, so their markup exists for the modal triggers to target.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "DApp compose")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\r\n\r\n");

			builder.OpenElement(4, "section");
			// The header section widens only on the Pages step, in line with the wide diagram
			// section below it.
			builder.AddAttribute(5, "class", _group.EditStep == ComposerEditStep.Pages ? "wideSection" : string.Empty);
			builder.AddAttribute(6, CssScope);
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "row");
			builder.AddAttribute(9, CssScope);
			builder.OpenElement(10, "div");
			builder.AddAttribute(11, "class", "col col-6");
			builder.AddAttribute(12, CssScope);
			// With no route name the header reads as creating a new app; otherwise it shows the
			// group's current name, which follows edits made on the details step.
			if (string.IsNullOrWhiteSpace(Name))
			{
				builder.AddMarkupContent(13, "<h1 b-yo5wmbpgjc>Create DApp</h1>");
			}
			else
			{
				builder.OpenElement(14, "h1");
				builder.AddAttribute(15, CssScope);
				builder.AddContent(16, _group.Name);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(17, "\r\n\t\t");
			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "col col-6 right");
			builder.AddAttribute(20, CssScope);
			builder.OpenComponent<ComposerSteps>(21);
			builder.AddAttribute(22, "WorkflowGroupMetadata", _group);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			// EditStep holds one step value at a time, so exactly one of these independent checks
			// renders a section.
			if (_group.EditStep == ComposerEditStep.DAppDetails)
				RenderDetailsStep(builder);
			if (_group.EditStep == ComposerEditStep.Design)
				RenderDesignStep(builder);
			if (_group.EditStep == ComposerEditStep.Pages)
				RenderPagesStep(builder);
			if (_group.EditStep == ComposerEditStep.Share)
				RenderShareStep(builder);
			// Step changes call SetSelected() and clear the page, so the editor appears only after
			// something is picked, normally in the Pages diagram.
			if (_selectedItem != null)
				RenderEditor(builder);

			RenderFooter(builder);
			RenderColorPickers(builder);
			RenderWidgetModal(builder);
			RenderTaskModal(builder);
			RenderParametersModal(builder);
		}

		/// <summary>
		/// Details step: name and description inputs, a url preview, the workflow search, and the
		/// list of workflows already included. Removing from that list goes to the group by the
		/// metadata's url.
		/// </summary>
		private void RenderDetailsStep(RenderTreeBuilder builder)
		{
			builder.OpenElement(23, "section");
			builder.AddAttribute(24, CssScope);
			builder.AddMarkupContent(25, "<div class=\"row\" b-yo5wmbpgjc><div class=\"col col-12\" b-yo5wmbpgjc><h2 b-yo5wmbpgjc>Insert details</h2></div></div>\r\n\t\t");

			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "row");
			builder.AddAttribute(28, CssScope);
			builder.AddMarkupContent(29, "<div class=\"col col-12\" b-yo5wmbpgjc>\r\n\t\t\t\tDApp name\r\n\t\t\t</div>\r\n\t\t\t");
			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "col col-12");
			builder.AddAttribute(32, CssScope);
			builder.OpenElement(33, "input");
			builder.AddAttribute(34, "type", "text");
			builder.AddAttribute(35, "value", BindConverter.FormatValue(_group.Name));
			// Two-way binding pattern used throughout: the value is formatted for display, the
			// change event writes the new string back through the lambda, and
			// SetUpdatesAttributeName tells the renderer that this event updates "value", so the
			// renderer does not overwrite what the user typed.
			builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _group.Name = value, _group.Name));
			builder.SetUpdatesAttributeName("value");
			builder.AddAttribute(37, CssScope);
			builder.CloseElement();
			builder.CloseElement();
			// The url line appears only once a non-blank name exists; it shows the group's Url as
			// it currently stands.
			if (!string.IsNullOrWhiteSpace(_group.Name))
			{
				builder.OpenElement(38, "div");
				builder.AddAttribute(39, "class", "col col-12");
				builder.AddAttribute(40, CssScope);
				builder.OpenElement(41, "span");
				builder.AddAttribute(42, "class", "underling");
				builder.AddAttribute(43, CssScope);
				builder.AddContent(44, "Url: app.composer.example/dapp/");
				builder.AddContent(45, _group.Url);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(46, "\r\n\t\t");

			builder.OpenElement(47, "div");
			builder.AddAttribute(48, "class", "row");
			builder.AddAttribute(49, CssScope);
			builder.AddMarkupContent(50, "<div class=\"col col-12\" b-yo5wmbpgjc>\r\n\t\t\t\tDescription of DApp\r\n\t\t\t</div>\r\n\t\t\t");
			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "class", "col col-12");
			builder.AddAttribute(53, CssScope);
			builder.OpenElement(54, "textarea");
			builder.AddAttribute(55, "rows", "3");
			builder.AddAttribute(56, "type", "text");
			builder.AddAttribute(57, "value", BindConverter.FormatValue(_group.Description));
			builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _group.Description = value, _group.Description));
			builder.SetUpdatesAttributeName("value");
			builder.AddAttribute(59, CssScope);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(60, "\r\n\t\t");

			builder.OpenElement(61, "div");
			builder.AddAttribute(62, "class", "row");
			builder.AddAttribute(63, CssScope);
			builder.AddMarkupContent(64, "<div class=\"col col-12\" b-yo5wmbpgjc><h2 b-yo5wmbpgjc>Include flows</h2></div>\r\n\t\t\t");
			builder.OpenElement(65, "div");
			builder.AddAttribute(66, "class", "col col-5");
			builder.AddAttribute(67, CssScope);
			builder.OpenElement(68, "input");
			builder.AddAttribute(69, "type", "text");
			builder.AddAttribute(70, "placeholder", "Workflow name");
			builder.AddAttribute(71, "value", BindConverter.FormatValue(_searchText));
			builder.AddAttribute(72, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _searchText = value, _searchText));
			builder.SetUpdatesAttributeName("value");
			builder.AddAttribute(73, CssScope);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(74, "\r\n\t\t\t");
			builder.OpenElement(75, "div");
			builder.AddAttribute(76, "class", "col col-7");
			builder.AddAttribute(77, CssScope);
			builder.OpenElement(78, "div");
			builder.AddAttribute(79, "class", "createnew-textbtn1 likeAButton btnRound col");
			// The search runs only on this click; changing the text box alone just updates
			// _searchText.
			builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Find));
			builder.AddAttribute(81, CssScope);
			builder.AddMarkupContent(82, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-search\" viewBox=\"0 0 16 16\" b-yo5wmbpgjc><path d=\"M11.742 10.344a6.5 6.5 0 1 0-1.397 1.398h-.001c.03.04.062.078.098.115l3.85 3.85a1 1 0 0 0 1.415-1.414l-3.85-3.85a1.007 1.007 0 0 0-.115-.1zM12 6.5a5.5 5.5 0 1 1-11 0 5.5 5.5 0 0 1 11 0z\" b-yo5wmbpgjc></path></svg>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(83, "\r\n\t\t");

			builder.OpenComponent<WorkflowList>(84);
			// The list shows the metadata half of each pair. Its delete action removes a workflow
			// from the group by that metadata's url.
			builder.AddAttribute(85, "Workflows", _group.Workflows.Select(x => x.Item1).ToArray());
			builder.AddAttribute(86, "ShowEdit", false);
			builder.AddAttribute(87, "DeleteAction", new Action<WorkflowMetadata>(metadata => _group.Remove(metadata.Url)));
			builder.CloseComponent();
			builder.CloseElement();
		}

		/// <summary>
		/// Renders one colour swatch button. OpenRegion gives the helper its own numbering scope,
		/// so all four calls can reuse the local sequence numbers 0 to 11. Callers must leave a gap
		/// after the sequence they pass before their next number. The swatch colour goes straight
		/// into an inline style, so a null colour yields "background-color:" with nothing after it.
		/// </summary>
		private void RenderColorButton(RenderTreeBuilder builder, int sequence, Action open, string color, string label)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "col col-6");
			builder.AddAttribute(2, CssScope);
			builder.OpenElement(3, "button");
			builder.AddAttribute(4, "class", "btnSecondary likeAButton btnColor");
			builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, open));
			builder.AddAttribute(6, CssScope);
			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "style", "background-color:" + color);
			builder.AddAttribute(9, "class", "buttonColor");
			builder.AddAttribute(10, CssScope);
			builder.CloseElement();
			builder.AddMarkupContent(11, " " + label + "\r\n\t\t\t\t");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}

		/// <summary>
		/// Design step: logo upload with a preview, plus the four colour buttons. The pickers they
		/// open are rendered separately by RenderColorPickers, outside this section.
		/// </summary>
		private void RenderDesignStep(RenderTreeBuilder builder)
		{
			builder.OpenElement(88, "section");
			builder.AddAttribute(89, CssScope);
			builder.OpenElement(90, "div");
			builder.AddAttribute(91, "class", "row");
			builder.AddAttribute(92, CssScope);
			builder.AddMarkupContent(93, "<div class=\"col col-12\" b-yo5wmbpgjc><h2 b-yo5wmbpgjc>Logo</h2></div>\r\n\t\t\t");
			builder.OpenElement(94, "div");
			builder.AddAttribute(95, "class", "col col-12");
			builder.AddAttribute(96, CssScope);
			builder.OpenComponent<InputFile>(97);
			builder.AddAttribute(98, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Upload));
			builder.CloseComponent();
			// The preview appears only once an upload has stored a cid. GetBlobUrl turns that cid
			// into the image address.
			if (!string.IsNullOrEmpty(_group.Logo))
			{
				builder.OpenElement(99, "img");
				builder.AddAttribute(100, "class", "uploadImage");
				builder.AddAttribute(101, "src", Services.NavigationManagerExtensions.GetBlobUrl(_group.Logo));
				builder.AddAttribute(102, "alt", "property image");
				builder.AddAttribute(103, CssScope);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(104, "\r\n\t\t\t");
			builder.AddMarkupContent(105, "<div class=\"col col-12\" b-yo5wmbpgjc><span class=\"underling\" b-yo5wmbpgjc>This will be shown in the top left corner of your dapp.</span></div>\r\n\t\t\t");
			builder.AddMarkupContent(106, "<div class=\"col col-12\" b-yo5wmbpgjc><h2 b-yo5wmbpgjc>Colors</h2></div>\r\n\t\t\t");
			// Each button passes a sequence far enough past the previous one that its region never
			// overlaps the markup numbers in between.
			RenderColorButton(builder, 107, OpenTextColor, _group.TextColor, "Text color");
			builder.AddMarkupContent(119, "\r\n\t\t\t");
			RenderColorButton(builder, 120, OpenBackgroundColor, _group.BackgroundColor, "Background color");
			builder.AddMarkupContent(132, "\r\n\t\t\t");
			RenderColorButton(builder, 133, OpenPrimaryColor, _group.PrimaryColor, "Primary accent color");
			builder.AddMarkupContent(145, "\r\n\t\t\t");
			RenderColorButton(builder, 146, OpenSecondaryColor, _group.SecondaryColor, "Secondary accent color");
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Draws the page/transition diagram as a table built from DiagramDivisor sectors. X is the
		/// column and Y the row, with Y == -1 marking transitions that loop back to the same
		/// column. Type is State, Transition or End, and Span tells how far and which way a
		/// transition arrow runs. columns is the highest X plus one, and 1 when there are no
		/// sectors. Example: sectors at X 0, 1 and 2 give three columns.
		/// </summary>
		private void RenderPagesStep(RenderTreeBuilder builder)
		{
			var sectors = new DiagramDivisor().Divide(_group);
			var columns = sectors.Any() ? sectors.Max(x => x.X) + 1 : 1;

			builder.OpenElement(158, "section");
			builder.AddAttribute(159, "class", "wideSection");
			builder.AddAttribute(160, "id", "editorSection");
			builder.AddAttribute(161, CssScope);
			builder.OpenElement(162, "div");
			builder.AddAttribute(163, "class", "row");
			builder.AddAttribute(164, CssScope);
			builder.OpenElement(165, "div");
			// noexpand is added when no sector lies below the first diagram row, that is, none has
			// Y greater than 0.
			builder.AddAttribute(166, "class", "col col-12 editorSection " + (!sectors.Any(x => x.Y > 0) ? "noexpand" : ""));
			builder.AddAttribute(167, CssScope);
			builder.OpenElement(168, "table");
			builder.AddAttribute(169, "class", "editorTable");
			builder.AddAttribute(170, "cellspacing", "0");
			builder.AddAttribute(171, "cellpadding", "0");
			builder.AddAttribute(172, CssScope);

			builder.OpenElement(173, "thead");
			builder.AddAttribute(174, CssScope);
			builder.OpenElement(175, "tr");
			builder.AddAttribute(176, CssScope);
			// One empty header cell per column fixes the table's column count before any sector is
			// placed.
			for (var column = 0; column < columns; column++)
			{
				builder.AddMarkupContent(177, "<th b-yo5wmbpgjc></th>");
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(178, "\r\n\t\t\t\t\t");

			// The first body row holds the loop-back transitions (Y == -1) of each column, stacked
			// in that column's cell. Every column gets a cell even when it has no loops.
			builder.OpenElement(179, "tbody");
			builder.AddAttribute(180, CssScope);
			builder.OpenElement(181, "tr");
			builder.AddAttribute(182, CssScope);
			for (var column = 0; column < columns; column++)
			{
				var selfLinks = sectors.Where(x => x.X == column && x.Y == -1 && x.Type == SectorType.Transition);
				builder.OpenElement(183, "td");
				builder.AddAttribute(184, CssScope);
				builder.OpenElement(185, "div");
				builder.AddAttribute(186, "class", "selfLinkCell");
				builder.AddAttribute(187, CssScope);
				foreach (var tran in selfLinks)
				{
					// Payment and ordinary loops differ only in the container class and the stroke
					// colour passed to the loop path.
					var isPayment = IsPayment(tran);
					var color = isPayment ? "#b81600" : "#4c19e7";
					builder.OpenElement(188, "div");
					builder.AddAttribute(189, "class", "selfLinkContainer " + (isPayment ? "arrowPay" : "arrowPrimary"));
					builder.AddAttribute(190, CssScope);
					builder.OpenElement(191, "span");
					builder.AddAttribute(192, "class", "likeAButton");
					// Clicking the label sends the sector's widget and page to SetSelected, whose
					// type switch decides what becomes selected.
					builder.AddAttribute(193, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSelected(tran.Widget, tran.Page)));
					builder.AddAttribute(194, CssScope);
					builder.AddContent(195, tran.Text ?? "...");
					builder.CloseElement();
					builder.AddMarkupContent(196, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
					builder.OpenElement(197, "div");
					// The arrow is highlighted when this sector's group transition is the selected
					// transition.
					builder.AddAttribute(198, "class", "selfLinkArrow " + (tran.GroupTransition == _selectedTransition ? "selectedArrow" : string.Empty));
					builder.AddAttribute(199, CssScope);
					builder.OpenElement(200, "svg");
					builder.AddAttribute(201, "fill", "none");
					builder.AddAttribute(202, "fill-rule", "evenodd");
					builder.AddAttribute(203, "stroke", "black");
					builder.AddAttribute(204, "stroke-width", "0.501");
					builder.AddAttribute(205, "stroke-linejoin", "bevel");
					builder.AddAttribute(206, "stroke-miterlimit", "10");
					builder.AddAttribute(207, "font-family", "Times New Roman");
					builder.AddAttribute(208, "font-size", "16");
					builder.AddAttribute(209, "style", "font-variant-ligatures: none");
					builder.AddAttribute(210, "xmlns:xlink", "http://www.w3.org/1999/xlink");
					builder.AddAttribute(211, "xmlns", "http://www.w3.org/2000/svg");
					builder.AddAttribute(212, "version", "1.1");
					builder.AddAttribute(213, "overflow", "visible");
					builder.AddAttribute(214, "width", "12.843pt");
					builder.AddAttribute(215, "height", "13.031pt");
					builder.AddAttribute(216, "viewBox", "267.172 -622.056 12.843 13.031");
					builder.AddAttribute(217, CssScope);
					builder.OpenElement(218, "g");
					builder.AddAttribute(219, "id", "Layer 1");
					builder.AddAttribute(220, "transform", "scale(1 -1)");
					builder.AddAttribute(221, CssScope);
					builder.OpenElement(222, "path");
					builder.AddAttribute(223, "d", "M 267.547,609.4 L 267.547,618.362 C 267.497,620.376 268.558,621.651 271.486,621.681 L 275.986,621.681 C 278.159,621.678 279.58,620.813 279.64,618.387 L 279.64,609.4");
					builder.AddAttribute(224, "fill", "none");
					builder.AddAttribute(225, "stroke", color);
					builder.AddAttribute(226, "stroke-linecap", "round");
					builder.AddAttribute(227, "stroke-linejoin", "round");
					builder.AddAttribute(228, "stroke-width", "0.85");
					builder.AddAttribute(229, CssScope);
					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(230, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
					builder.AddMarkupContent(231, "<div class=\"arrowPointer arrowLeft\" b-yo5wmbpgjc><img src=\"_content/Welrodex.Client.Lib/assets/editor_arrow_down_primary.svg\" class=\"arrowLeftPrimary\" alt=\"arrow\" b-yo5wmbpgjc>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/editor_arrow_down_pay.svg\" class=\"arrowLeftPay\" alt=\"arrow\" b-yo5wmbpgjc></div>");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();

			// Rows with Y >= 0 come from GroupBy, which keeps groups in the order their first
			// sector appears, so rows follow the divisor's output order rather than being sorted
			// by Y. Each row still emits exactly one cell per column.
			foreach (var row in sectors.Where(x => x.Y >= 0).GroupBy(x => x.Y))
			{
				builder.OpenElement(232, "tr");
				builder.AddAttribute(233, CssScope);
				for (var column = 0; column < columns; column++)
				{
					// Only the first sector of each type at this column is used; any further ones
					// at the same position are not drawn.
					var pageRow = row.FirstOrDefault(x => x.X == column && x.Type == SectorType.State);
					var groupTransitionRow = row.FirstOrDefault(x => x.X == column && x.Type == SectorType.Transition);
					var endRow = row.FirstOrDefault(x => x.X == column && x.Type == SectorType.End);
					// A cell with a transition shows the arrow. Otherwise the last column gets the
					// add-page button. A cell with a state then adds the state box, while a cell
					// with neither state nor end sector gets a filler.
					if (pageRow != null || groupTransitionRow != null || endRow != null)
					{
						builder.OpenElement(234, "td");
						builder.AddAttribute(235, "class", pageRow != null ? "stateRow" : string.Empty);
						builder.AddAttribute(236, CssScope);
						if (groupTransitionRow != null)
						{
							// Arrow width grows by 220px for each column spanned, minus 120px, and
							// the drawn line is 8px shorter. Example: Span 1 gives 100px with a
							// 92px line. Span -2 gives 320px with a 312px line and a left-pointing
							// head, because a negative span points left.
							var width = Math.Abs(groupTransitionRow.Span) * 220 - 120;
							var lineWidth = width - 8;
							builder.OpenElement(237, "div");
							builder.AddAttribute(238, "class", "arrowCell " + (IsPayment(groupTransitionRow) ? "arrowPay" : "arrowPrimary"));
							builder.AddAttribute(239, "style", "width: " + width + "px");
							builder.AddAttribute(240, CssScope);
							builder.OpenElement(241, "div");
							builder.AddAttribute(242, "class", "arrowImages");
							builder.AddAttribute(243, CssScope);
							builder.OpenElement(244, "div");
							// All four arrow images are emitted each time; the direction class
							// chosen here and the payment class on the outer cell decide which one
							// shows.
							builder.AddAttribute(245, "class", "arrowPointer " + (groupTransitionRow.Span < 0 ? "arrowLeft" : "arrowRight"));
							builder.AddAttribute(246, CssScope);
							builder.AddMarkupContent(247, "<img src=\"_content/Welrodex.Client.Lib/assets/editor_arrow_left_primary.svg\" class=\"arrowLeftPrimary\" alt=\"arrow\" b-yo5wmbpgjc>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/editor_arrow_right_primary.svg\" class=\"arrowRightPrimary\" alt=\"arrow\" b-yo5wmbpgjc>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/editor_arrow_left_pay.svg\" class=\"arrowLeftPay\" alt=\"arrow\" b-yo5wmbpgjc>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/editor_arrow_right_pay.svg\" class=\"arrowRightPay\" alt=\"arrow\" b-yo5wmbpgjc>");
							builder.CloseElement();
							builder.AddMarkupContent(248, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
							builder.OpenElement(249, "div");
							builder.AddAttribute(250, "class", "arrowLine " + (groupTransitionRow.GroupTransition == _selectedTransition ? "selectedArrow" : string.Empty));
							builder.AddAttribute(251, CssScope);

							// Both a primary and a payment line are drawn at the same width; the
							// arrowPrimary or arrowPay class on the cell picks which one is
							// visible.
							builder.OpenElement(252, "svg");
							builder.AddAttribute(253, "class", "arrowLinePrimary");
							builder.AddAttribute(254, "version", "1.1");
							builder.AddAttribute(255, "xmlns", "http://www.w3.org/2000/svg");
							builder.AddAttribute(256, "xmlns:xlink", "http://www.w3.org/1999/xlink");
							builder.AddAttribute(257, "x", "0px");
							builder.AddAttribute(258, "y", "0px");
							builder.AddAttribute(259, "width", lineWidth + "px");
							builder.AddAttribute(260, "height", "2px");
							builder.AddAttribute(261, "xml:space", "preserve");
							builder.AddAttribute(262, CssScope);
							builder.OpenElement(263, "path");
							builder.AddAttribute(264, "fill", "#4c19e7");
							builder.AddAttribute(265, "stroke-width", "2");
							builder.AddAttribute(266, "stroke", "#4c19e7");
							builder.AddAttribute(267, "d", "M0 0 l" + lineWidth + " 0");
							builder.AddAttribute(268, CssScope);
							builder.CloseElement();
							builder.CloseElement();
							builder.AddMarkupContent(269, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t");

							builder.OpenElement(270, "svg");
							builder.AddAttribute(271, "class", "arrowLinePay");
							builder.AddAttribute(272, "version", "1.1");
							builder.AddAttribute(273, "xmlns", "http://www.w3.org/2000/svg");
							builder.AddAttribute(274, "xmlns:xlink", "http://www.w3.org/1999/xlink");
							builder.AddAttribute(275, "x", "0px");
							builder.AddAttribute(276, "y", "0px");
							builder.AddAttribute(277, "width", lineWidth + "px");
							builder.AddAttribute(278, "height", "2px");
							builder.AddAttribute(279, "xml:space", "preserve");
							builder.AddAttribute(280, CssScope);
							builder.OpenElement(281, "path");
							builder.AddAttribute(282, "fill", "#b81600");
							builder.AddAttribute(283, "stroke-width", "2");
							builder.AddAttribute(284, "stroke", "#b81600");
							builder.AddAttribute(285, "d", "M0 0 l" + lineWidth + " 0");
							builder.AddAttribute(286, CssScope);
							builder.CloseElement();
							builder.CloseElement();

							builder.CloseElement();
							builder.CloseElement();
							builder.AddMarkupContent(287, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t");
							builder.OpenElement(288, "span");
							builder.AddAttribute(289, "class", "likeAButton");
							// Same selection path as the loop labels: the sector's widget and page
							// go through SetSelected's type switch.
							builder.AddAttribute(290, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSelected(groupTransitionRow.Widget, groupTransitionRow.Page)));
							builder.AddAttribute(291, CssScope);
							builder.AddContent(292, groupTransitionRow.Text ?? "...");
							builder.CloseElement();
							builder.CloseElement();
						}
						else if (columns - 1 == column)
						{
							builder.OpenElement(293, "div");
							builder.AddAttribute(294, "class", "arrowCell");
							builder.AddAttribute(295, "style", "width: 100px");
							builder.AddAttribute(296, CssScope);
							builder.OpenElement(297, "img");
							builder.AddAttribute(298, "src", "_content/Welrodex.Client.Lib/assets/editor_add_state.svg");
							builder.AddAttribute(299, "class", "addOnStateLine likeAButton " + (endRow == null ? "" : "loneButton"));
							builder.AddAttribute(300, "alt", "arrow");
							builder.AddAttribute(301, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPage));
							builder.AddAttribute(302, CssScope);
							builder.CloseElement();
							builder.CloseElement();
						}

						// The state box is highlighted when its page is the selected page, and
						// shows "..." when the sector text is blank. A cell holding only an end
						// sector gets neither the box nor the filler.
						if (pageRow != null)
						{
							builder.OpenElement(303, "div");
							builder.AddAttribute(304, "class", "swimlaneCell stateCell " + (pageRow.Page == _selectedItem ? "selectedStateCell" : string.Empty));
							builder.AddAttribute(305, CssScope);
							builder.OpenElement(306, "div");
							builder.AddAttribute(307, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSelected(pageRow.Page)));
							builder.AddAttribute(308, "class", "likeAButton");
							builder.AddAttribute(309, CssScope);
							builder.AddContent(310, !string.IsNullOrWhiteSpace(pageRow.Text) ? pageRow.Text : "...");
							builder.CloseElement();
							builder.CloseElement();
						}
						else if (endRow == null)
						{
							builder.AddMarkupContent(311, "<div class=\"swimlaneCell transitionCell\" b-yo5wmbpgjc></div>");
						}
						builder.CloseElement();
					}
					else
					{
						// Positions with no sector still get a cell, so every row keeps the full
						// column count.
						builder.AddMarkupContent(312, "<td b-yo5wmbpgjc><div class=\"swimlaneCell emptyCell\" b-yo5wmbpgjc></div></td>");
					}
				}
				builder.CloseElement();
			}

			// The closing row puts an end cell under every column.
			builder.OpenElement(313, "tr");
			builder.AddAttribute(314, CssScope);
			for (var column = 0; column < columns; column++)
			{
				builder.AddMarkupContent(315, "<td b-yo5wmbpgjc><div class=\"swimlaneCell endCell\" b-yo5wmbpgjc></div></td>");
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Share step: shows the deployed app's address from GetGroupUrl in a text box. It has no
		/// change handler, so edits to the box are not kept.
		/// </summary>
		private void RenderShareStep(RenderTreeBuilder builder)
		{
			builder.OpenElement(316, "section");
			builder.AddAttribute(317, CssScope);
			builder.OpenElement(318, "div");
			builder.AddAttribute(319, "class", "row");
			builder.AddAttribute(320, CssScope);
			builder.AddMarkupContent(321, "<div class=\"col col-12\" b-yo5wmbpgjc><h2 b-yo5wmbpgjc>DApp successfully deployed!</h2></div>\r\n\t\t\t");
			builder.AddMarkupContent(322, "<div class=\"col col-12\" b-yo5wmbpgjc>\r\n\t\t\t\tDApp available at:\r\n\t\t\t</div>\r\n\t\t\t");
			builder.OpenElement(323, "div");
			builder.AddAttribute(324, "class", "col col-12");
			builder.AddAttribute(325, CssScope);
			builder.OpenElement(326, "input");
			builder.AddAttribute(327, "type", "text");
			builder.AddAttribute(328, "value", Services.NavigationManagerExtensions.GetGroupUrl(NavigationManager, _group));
			builder.AddAttribute(329, CssScope);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Renders the selected page through LayoutItemComponent, sharing WidgetManagerContext with
		/// it. Keying the component by the page makes the renderer create a new component instance
		/// when another page is selected, instead of reusing the old one with its internal state.
		/// Below that, the details panel shows the widget when one is selected and the page
		/// otherwise.
		/// </summary>
		private void RenderEditor(RenderTreeBuilder builder)
		{
			builder.OpenElement(330, "div");
			builder.AddAttribute(331, "class", "editorCanvas");
			builder.AddAttribute(332, CssScope);
			builder.OpenElement(333, "div");
			builder.AddAttribute(334, "class", "row h-100");
			builder.AddAttribute(335, CssScope);
			builder.OpenComponent<LayoutItemComponent>(336);
			builder.AddAttribute(337, "Context", WidgetManagerContext);
			builder.AddAttribute(338, "Item", _selectedItem);
			builder.SetKey(_selectedItem);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(339, "\r\n\t");

			builder.OpenElement(340, "section");
			builder.AddAttribute(341, "class", "wideSection");
			builder.AddAttribute(342, "id", "stateSection");
			builder.AddAttribute(343, CssScope);
			builder.OpenElement(344, "div");
			builder.AddAttribute(345, "class", "row");
			builder.AddAttribute(346, CssScope);
			if (WidgetManagerContext.SelectedWidget != null)
			{
				RenderWidgetDetails(builder);
			}
			else
			{
				RenderPageDetails(builder);
			}
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Widget settings: workflow choice, state and property filters, transitions for auto
		/// buttons, text inputs, tasks per button transition, and remove/move controls. The filters
		/// and transition lists appear only once the widget has a workflow.
		/// </summary>
		private void RenderWidgetDetails(RenderTreeBuilder builder)
		{
			var selectedWidget = WidgetManagerContext.SelectedWidget;

			builder.OpenElement(347, "div");
			builder.AddAttribute(348, "class", "col col-12");
			builder.AddAttribute(349, CssScope);
			builder.OpenElement(350, "h2");
			builder.AddAttribute(351, CssScope);
			builder.AddContent(352, selectedWidget.Widget?.Name);
			builder.AddContent(353, " widget ");
			builder.OpenElement(354, "span");
			builder.AddAttribute(355, "class", "likeAButton fragrant");
			// The X clears only the widget selection. The page stays selected, so the next render
			// shows the page details instead.
			builder.AddAttribute(356, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WidgetManagerContext.SelectedWidget = null));
			builder.AddAttribute(357, CssScope);
			builder.AddContent(358, "X");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(359, "\r\n\t\t\t\t");

			builder.OpenElement(360, "div");
			builder.AddAttribute(361, "class", "col two-pane");
			builder.AddAttribute(362, CssScope);

			builder.OpenElement(363, "div");
			builder.AddAttribute(364, "class", "row");
			builder.AddAttribute(365, CssScope);
			builder.AddMarkupContent(366, "<div class=\"col col-4\" b-yo5wmbpgjc><b b-yo5wmbpgjc>Workflow</b></div>\r\n\t\t\t\t\t\t");
			builder.OpenElement(367, "div");
			builder.AddAttribute(368, "class", "col col-6");
			builder.AddAttribute(369, CssScope);
			builder.OpenElement(370, "select");
			// The select shows the widget's current workflow url; option values are the metadata
			// urls, and SetWorkflow looks the pair up again from the chosen value.
			builder.AddAttribute(371, "value", selectedWidget.WorkflowUrl);
			builder.AddAttribute(372, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetWorkflow));
			builder.AddAttribute(373, CssScope);
			builder.OpenElement(374, "option");
			builder.AddAttribute(375, CssScope);
			builder.AddContent(376, "-- select workflow --");
			builder.CloseElement();
			foreach (var workflow in _group.Workflows)
			{
				builder.OpenElement(377, "option");
				builder.AddAttribute(378, "value", workflow.Item1.Url);
				builder.AddAttribute(379, CssScope);
				builder.AddContent(380, workflow.Item1.Project);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			if (selectedWidget.Workflow != null)
			{
				builder.OpenElement(381, "div");
				builder.AddAttribute(382, "class", "row");
				builder.AddAttribute(383, CssScope);
				builder.AddMarkupContent(384, "<div class=\"col col-4\" b-yo5wmbpgjc><b b-yo5wmbpgjc>State filter</b></div>\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(385, "div");
				builder.AddAttribute(386, "class", "col col-6");
				builder.AddAttribute(387, CssScope);
				// State options and the stored filter list use state ids converted to strings,
				// while the labels map each id string to the state's display name.
				var stateOptions = selectedWidget.Workflow.States.Select(x => x.Id.ToString());
				builder.OpenComponent<Multiselect>(388);
				builder.AddAttribute(389, "List", selectedWidget.Widget.States);
				builder.AddAttribute(390, "Options", stateOptions);
				builder.AddAttribute(390, "Labels", selectedWidget.Workflow.States.ToDictionary(x => x.Id.ToString(), x => x.Name)); // List and Grid compare the item's status, the state's Id
				builder.CloseComponent();
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(391, "\r\n\t\t\t\t\t\t");

				builder.OpenElement(392, "div");
				builder.AddAttribute(393, "class", "row");
				builder.AddAttribute(394, CssScope);
				builder.AddMarkupContent(395, "<div class=\"col col-4\" b-yo5wmbpgjc><b b-yo5wmbpgjc>Properties filter</b></div>\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(396, "div");
				builder.AddAttribute(397, "class", "col col-6");
				builder.AddAttribute(398, CssScope);
				// Only item properties are offered for the property filter; other workflow
				// properties cannot be picked here.
				var propertyOptions = selectedWidget.Workflow.Properties.Where(x => x.IsItemProperty()).Select(x => x.Name);
				builder.OpenComponent<Multiselect>(399);
				builder.AddAttribute(400, "List", selectedWidget.Widget.Properties);
				builder.AddAttribute(401, "Options", propertyOptions);
				builder.CloseComponent();
				builder.CloseElement();
				builder.CloseElement();

				// Each auto button gets a row listing its transitions as removable badges,
				// followed by a select for adding more.
				foreach (var button in selectedWidget.Widget?.Buttons)
				{
					if (button is WidgetAutoButton multiButton)
					{
						builder.OpenElement(402, "div");
						builder.AddAttribute(403, "class", "row");
						builder.AddAttribute(404, CssScope);
						builder.AddMarkupContent(405, "<div class=\"col col-4\" b-yo5wmbpgjc><b b-yo5wmbpgjc>Transitions</b></div>\r\n\t\t\t\t\t\t\t\t\t");
						builder.OpenElement(406, "div");
						builder.AddAttribute(407, "class", "col col-6");
						builder.AddAttribute(408, CssScope);
						foreach (var groupTran in multiButton.GroupTransitions)
						{
							builder.OpenElement(409, "span");
							builder.AddAttribute(410, "class", "badge badge-primary");
							builder.AddAttribute(411, "style", "margin-right: 10px;font-weight:normal;");
							builder.AddAttribute(412, CssScope);
							builder.AddContent(413, groupTran.Transition?.Name);
							builder.AddContent(414, " ");
							builder.OpenElement(415, "a");
							builder.AddAttribute(416, "style", "font-weight:bold;cursor:pointer;color:red;");
							builder.AddAttribute(417, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => multiButton.GroupTransitions.Remove(groupTran)));
							builder.AddAttribute(418, CssScope);
							builder.AddContent(419, "x");
							builder.CloseElement();
							builder.CloseElement();
						}
						builder.OpenElement(420, "select");
						builder.AddAttribute(421, "style", "width:160px;display: inline;");
						// The select always renders with an empty value, so after each pick it
						// falls back to the placeholder and the next pick adds another transition.
						builder.AddAttribute(422, "value", string.Empty);
						builder.AddAttribute(423, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => AddGroupTran(e, multiButton)));
						builder.AddAttribute(424, CssScope);
						builder.OpenElement(425, "option");
						builder.AddAttribute(426, "value");
						builder.AddAttribute(427, CssScope);
						builder.AddContent(428, "--add transition--");
						builder.CloseElement();
						foreach (var transition in selectedWidget.Workflow.Transitions)
						{
							builder.OpenElement(429, "option");
							builder.AddAttribute(430, "value", transition.Name);
							builder.AddAttribute(431, CssScope);
							builder.AddContent(432, transition.Name);
							builder.CloseElement();
						}
						builder.CloseElement();
						builder.CloseElement();
						builder.CloseElement();
					}
				}
			}

			// One row per widget input, labelled by its key; inputs flagged multi-line get a
			// textarea, the rest a single-line box.
			foreach (var input in selectedWidget.Widget?.Inputs)
			{
				builder.OpenElement(433, "div");
				builder.AddAttribute(434, "class", "row");
				builder.AddAttribute(435, CssScope);
				builder.OpenElement(436, "div");
				builder.AddAttribute(437, "class", "col col-4");
				builder.AddAttribute(438, CssScope);
				builder.OpenElement(439, "b");
				builder.AddAttribute(440, CssScope);
				builder.AddContent(441, input.Key);
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(442, "\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(443, "div");
				builder.AddAttribute(444, "class", "col col-8");
				builder.AddAttribute(445, CssScope);
				if (input.IsMultiLine)
				{
					builder.OpenElement(446, "textarea");
					builder.AddAttribute(447, "rows", "4");
					builder.AddAttribute(448, "value", BindConverter.FormatValue(input.Value));
					builder.AddAttribute(449, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => input.Value = value, input.Value));
					builder.SetUpdatesAttributeName("value");
					builder.AddAttribute(450, CssScope);
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(451, "input");
					builder.AddAttribute(452, "type", "text");
					builder.AddAttribute(453, "placeholder", "Text of " + input.Key.ToLower());
					builder.AddAttribute(454, "value", BindConverter.FormatValue(input.Value));
					builder.AddAttribute(455, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => input.Value = value, input.Value));
					builder.SetUpdatesAttributeName("value");
					builder.AddAttribute(456, CssScope);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.AddMarkupContent(457, "<div class=\"col col-12\" b-yo5wmbpgjc><h2 b-yo5wmbpgjc>Tasks</h2></div>");
			// One task block for every group transition of every button. Load buttons are titled
			// with the widget name followed by the button title; other buttons show the transition
			// name. The label box sets the button text for that transition.
			foreach (var button in selectedWidget.Widget.Buttons)
			{
				foreach (var tran in button.GetGroupTransitions())
				{
					var title = button is WidgetLoadButton loadButton
						? selectedWidget.Widget.Name + " " + loadButton.Title
						: tran.TransitionName;

					builder.OpenElement(458, "div");
					builder.AddAttribute(459, "class", "row");
					builder.AddAttribute(460, CssScope);
					builder.OpenElement(461, "div");
					builder.AddAttribute(462, "class", "col col-4");
					builder.AddAttribute(463, CssScope);
					builder.OpenElement(464, "b");
					builder.AddAttribute(465, CssScope);
					builder.AddContent(466, title);
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(467, "\r\n\t\t\t\t\t\t\t\t");
					builder.OpenElement(468, "div");
					builder.AddAttribute(469, "class", "col col-8");
					builder.AddAttribute(470, CssScope);
					builder.OpenElement(471, "input");
					builder.AddAttribute(472, "type", "text");
					builder.AddAttribute(473, "placeholder", "Button text e.g. 'Pay'");
					builder.AddAttribute(474, "value", BindConverter.FormatValue(tran.Label));
					builder.AddAttribute(475, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => tran.Label = value, tran.Label));
					builder.SetUpdatesAttributeName("value");
					builder.AddAttribute(476, CssScope);
					builder.CloseElement();
					builder.CloseElement();

					// Each task type has its own editor. A new task type needs a case here,
					// because the default case throws and stops the render.
					foreach (var task in tran.Tasks)
					{
						builder.AddMarkupContent(477, "<div class=\"col col-4\" b-yo5wmbpgjc></div>\r\n\t\t\t\t\t\t\t\t\t");
						builder.OpenElement(478, "div");
						builder.AddAttribute(479, "class", "col col-6");
						builder.AddAttribute(480, CssScope);
						switch (task)
						{
							case WebHookTask webHook:
								builder.OpenElement(481, "input");
								builder.AddAttribute(482, "type", "text");
								builder.AddAttribute(483, "placeholder", "http://www.example.com/notify?param1=\\{dapp_param_name\\}");
								builder.AddAttribute(484, "value", BindConverter.FormatValue(webHook.Url));
								builder.AddAttribute(485, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => webHook.Url = value, webHook.Url));
								builder.SetUpdatesAttributeName("value");
								builder.AddAttribute(486, CssScope);
								builder.CloseElement();
								break;

							case OpenPageTask openPage:
								// The options carry no value attribute, so the browser sends each
								// option's text, the page title. The handler picks the first page
								// with that title, so pages sharing a title all resolve to the
								// first. The placeholder text usually matches no page and sets
								// Page to null.
								builder.OpenElement(487, "select");
								builder.AddAttribute(488, "value", openPage.Title);
								builder.AddAttribute(489, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => openPage.Page = _group.Pages.FirstOrDefault(x => x.Title == e.Value?.ToString())));
								builder.AddAttribute(490, CssScope);
								builder.OpenElement(491, "option");
								builder.AddAttribute(492, CssScope);
								builder.AddContent(493, "-- linked page --");
								builder.CloseElement();
								foreach (var page in _group.Pages)
								{
									builder.OpenElement(494, "option");
									builder.AddAttribute(495, CssScope);
									builder.AddContent(496, page.Title);
									builder.CloseElement();
								}
								builder.CloseElement();
								builder.AddMarkupContent(497, "\r\n\t\t\t\t\t\t\t\t\t\t\t\t<br b-yo5wmbpgjc>\r\n\t\t\t\t\t\t\t\t\t\t\t\t");
								builder.OpenElement(498, "input");
								builder.AddAttribute(499, "type", "text");
								builder.AddAttribute(500, "placeholder", "Optional condition e.g. flow__id == '10'");
								builder.AddAttribute(501, "value", BindConverter.FormatValue(openPage.Expression));
								builder.AddAttribute(502, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => openPage.Expression = value, openPage.Expression));
								builder.SetUpdatesAttributeName("value");
								builder.AddAttribute(503, CssScope);
								builder.CloseElement();
								break;

							// Store-id tasks have nothing to edit; the text only describes, using
							// the workflow's object name, what is stored in the session.
							case SaveSessionPropertyTask:
								builder.OpenElement(504, "span");
								builder.AddAttribute(505, CssScope);
								builder.AddContent(506, "New '");
								builder.AddContent(507, selectedWidget.Workflow?.ObjectName.ToLower());
								builder.AddContent(508, "' saved as 'Session ");
								builder.AddContent(509, selectedWidget.Workflow?.ObjectName);
								builder.AddContent(510, " Id'");
								builder.CloseElement();
								break;

							default:
								throw new ArgumentOutOfRangeException(nameof(task));
						}
						builder.CloseElement();
						builder.AddMarkupContent(511, "\r\n\t\t\t\t\t\t\t\t\t");
						builder.OpenElement(512, "div");
						builder.AddAttribute(513, "class", "col col-2");
						builder.AddAttribute(514, CssScope);
						builder.OpenElement(515, "div");
						builder.AddAttribute(516, "class", "createnew-textbtn2 likeAButton likeASmallButton btnRound");
						// Removes just this task from its transition.
						builder.AddAttribute(517, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => tran.Tasks.Remove(task)));
						builder.AddAttribute(518, CssScope);
						builder.AddMarkupContent(519, "<img src=\"_content/Welrodex.Client.Lib/assets/icon_garbage.svg\" alt=\"24generaldeleteI273194234111\" class=\"createnew-image24generaldelete\" b-yo5wmbpgjc>");
						builder.CloseElement();
						builder.CloseElement();
					}

					builder.AddMarkupContent(520, "<div class=\"col col-4\" b-yo5wmbpgjc></div>\r\n\t\t\t\t\t\t\t\t");
					builder.OpenElement(521, "div");
					builder.AddAttribute(522, "class", "col col-8");
					builder.AddAttribute(523, CssScope);
					builder.OpenElement(524, "a");
					builder.AddAttribute(525, "href", "javascript:void(0)");
					builder.AddAttribute(526, "data-bs-toggle", "modal");
					builder.AddAttribute(527, "data-bs-target", "#addTaskModal");
					// Remembers this transition before the Bootstrap data attributes open the task
					// modal, so the task picked there is appended to the right transition.
					builder.AddAttribute(528, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _selectedTransition = tran));
					builder.AddAttribute(529, CssScope);
					builder.AddContent(530, "Add task");
					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
				}
			}

			builder.OpenElement(531, "div");
			builder.AddAttribute(532, "class", "col col-12");
			builder.AddAttribute(533, CssScope);
			builder.OpenElement(534, "button");
			builder.AddAttribute(535, "class", "btnSecondary likeAButton buttonWithIcon ");
			builder.AddAttribute(536, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveWidget));
			builder.AddAttribute(537, CssScope);
			builder.AddMarkupContent(538, "<span class=\"createnew-text26\" b-yo5wmbpgjc>Remove widget</span>\r\n\t\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/icon_garbage.svg\" alt=\"24generaldeleteI273194234111\" class=\"createnew-image24generaldelete\" b-yo5wmbpgjc>");
			builder.CloseElement();
			builder.AddMarkupContent(539, "\r\n\r\n\t\t\t\t\t\t");
			builder.OpenElement(540, "button");
			builder.AddAttribute(541, "class", "btnSecondary likeAButton ");
			// Move Up and Move Down shift the widget one place within its container; MoveWidget
			// ignores moves past either end.
			builder.AddAttribute(542, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveWidget(-1)));
			builder.AddAttribute(543, CssScope);
			builder.AddMarkupContent(544, "<span class=\"createnew-text26\" b-yo5wmbpgjc>Move Up</span>");
			builder.CloseElement();
			builder.AddMarkupContent(545, "\r\n\r\n\t\t\t\t\t\t");
			builder.OpenElement(546, "button");
			builder.AddAttribute(547, "class", "btnSecondary likeAButton ");
			builder.AddAttribute(548, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveWidget(1)));
			builder.AddAttribute(549, CssScope);
			builder.AddMarkupContent(550, "<span class=\"createnew-text26\" b-yo5wmbpgjc>Move Down</span>");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.AddMarkupContent(551, "\r\n\t\t\t\t<div class=\"col two-pane\" b-yo5wmbpgjc></div>");
		}

		/// <summary>
		/// Page settings: a layout template picker, a title box, a link to the parameters modal,
		/// and move/remove controls. The template matching the page's LayoutType is highlighted.
		/// </summary>
		private void RenderPageDetails(RenderTreeBuilder builder)
		{
			builder.OpenElement(552, "div");
			builder.AddAttribute(553, "class", "col col-12");
			builder.AddAttribute(554, CssScope);
			builder.OpenElement(555, "h2");
			builder.AddAttribute(556, CssScope);
			builder.AddContent(557, "Edit page details ");
			builder.OpenElement(558, "span");
			builder.AddAttribute(559, "class", "likeAButton fragrant");
			builder.AddAttribute(560, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSelected()));
			builder.AddAttribute(561, CssScope);
			builder.AddContent(562, "X");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(563, "\r\n\t\t\t\t");

			builder.OpenElement(564, "div");
			builder.AddAttribute(565, "class", "col two-pane");
			builder.AddAttribute(566, CssScope);
			builder.OpenElement(567, "div");
			builder.AddAttribute(568, "class", "row");
			builder.AddAttribute(569, CssScope);
			foreach (var defaultLayout in _metadataService.GetDefaultLayouts())
			{
				builder.OpenElement(570, "div");
				builder.AddAttribute(571, "class", "col col-3 nowrap layoutItem likeAButton " + (_selectedItem.LayoutType == defaultLayout.LayoutType ? "selectedLayout" : string.Empty));
				// Choosing a template goes through SetLayout, which asks first when the page
				// already holds widgets.
				builder.AddAttribute(572, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetLayout(defaultLayout)));
				builder.AddAttribute(573, CssScope);
				builder.OpenElement(574, "img");
				builder.AddAttribute(575, "alt", "layout item");
				// The preview image is looked up by the layout type's name, so every layout type
				// needs an asset with that file name.
				builder.AddAttribute(576, "src", "_content/Welrodex.Client.Lib/assets/" + defaultLayout.LayoutType + ".svg");
				builder.AddAttribute(577, CssScope);
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(578, "\r\n\t\t\t\t\t");

			builder.OpenElement(579, "div");
			builder.AddAttribute(580, "class", "row");
			builder.AddAttribute(581, CssScope);
			builder.OpenElement(582, "div");
			builder.AddAttribute(583, "class", "col col-12");
			builder.AddAttribute(584, CssScope);
			builder.OpenElement(585, "input");
			builder.AddAttribute(586, "id", "pageName");
			builder.AddAttribute(587, "type", "text");
			builder.AddAttribute(588, "placeholder", "Page title e.g. Product details");
			builder.AddAttribute(589, "value", BindConverter.FormatValue(_selectedItem.Title));
			// Unlike the other inputs, the title is bound to oninput, so it is written on every
			// keystroke rather than when the box loses focus.
			builder.AddAttribute(590, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _selectedItem.Title = value, _selectedItem.Title));
			builder.SetUpdatesAttributeName("value");
			builder.AddAttribute(591, CssScope);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(592, "\r\n\t\t\t\t\t");
			builder.AddMarkupContent(593, "<div class=\"row\" b-yo5wmbpgjc><a href=\"javascript:void(0)\" data-bs-toggle=\"modal\" data-bs-target=\"#editParametersModal\" b-yo5wmbpgjc>Set page parameters</a></div>\r\n\t\t\t\t\t");

			builder.OpenElement(594, "div");
			builder.AddAttribute(595, "class", "row editorSectionFooter");
			builder.AddAttribute(596, CssScope);
			builder.OpenElement(597, "div");
			builder.AddAttribute(598, "class", "createnew-textbtn1 likeAButton col");
			// Left and right move the page one place in the group's page list; Move ignores moves
			// past either end.
			builder.AddAttribute(599, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(-1)));
			builder.AddAttribute(600, CssScope);
			builder.AddMarkupContent(601, "<img src=\"_content/Welrodex.Client.Lib/assets/arrow_left_dark.svg\" alt=\"24arrowsmleftI27319521526\" class=\"createnew-image24arrowsmleft\" b-yo5wmbpgjc>\r\n\t\t\t\t\t\t\t");
			builder.AddMarkupContent(602, "<span class=\"createnew-text25 smsm-Semibold\" b-yo5wmbpgjc>Move left</span>");
			builder.CloseElement();
			builder.AddMarkupContent(603, "\r\n\t\t\t\t\t\t");
			builder.OpenElement(604, "div");
			builder.AddAttribute(605, "class", "createnew-textbtn1 likeAButton col");
			builder.AddAttribute(606, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Move(1)));
			builder.AddAttribute(607, CssScope);
			builder.AddMarkupContent(608, "<span class=\"createnew-text25 smsm-Semibold\" b-yo5wmbpgjc>Move right</span>\r\n\t\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/arrow_right_dark.svg\" alt=\"24arrowsmleftI27319521526\" class=\"createnew-image24arrowsmleft\" b-yo5wmbpgjc>");
			builder.CloseElement();
			builder.AddMarkupContent(609, "\r\n\t\t\t\t\t\t");
			builder.OpenElement(610, "div");
			builder.AddAttribute(611, "class", "createnew-textbtn2 likeAButton buttonWithIcon ");
			// Removes the page currently in the editor and clears the selection.
			builder.AddAttribute(612, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemovePage(_selectedItem)));
			builder.AddAttribute(613, CssScope);
			builder.AddMarkupContent(614, "<span class=\"createnew-text26\" b-yo5wmbpgjc>Remove page</span>\r\n\t\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/icon_garbage.svg\" alt=\"24generaldeleteI273194234111\" class=\"createnew-image24generaldelete\" b-yo5wmbpgjc>");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.AddMarkupContent(615, "\r\n\t\t\t\t<div class=\"col two-pane\" b-yo5wmbpgjc></div>");
		}

		/// <summary>
		/// Footer navigation: Back is shown only after the first step, while Delete and Next are
		/// always present. Next performs the validation, saving and final navigation described at
		/// NextPage.
		/// </summary>
		private void RenderFooter(RenderTreeBuilder builder)
		{
			builder.OpenElement(616, "section");
			builder.AddAttribute(617, "class", "footer");
			builder.AddAttribute(618, CssScope);
			builder.OpenElement(619, "div");
			builder.AddAttribute(620, "class", "row");
			builder.AddAttribute(621, CssScope);
			builder.OpenElement(622, "div");
			builder.AddAttribute(623, "class", "col col-6 nowrap");
			builder.AddAttribute(624, CssScope);
			builder.OpenElement(625, "div");
			builder.AddAttribute(626, "class", "createnew-frame123");
			builder.AddAttribute(627, CssScope);
			if (_group.EditStep > ComposerEditStep.DAppDetails)
			{
				builder.OpenElement(628, "div");
				builder.AddAttribute(629, "class", "createnew-textbtn1 likeAButton");
				builder.AddAttribute(630, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
				builder.AddAttribute(631, CssScope);
				builder.AddMarkupContent(632, "<img src=\"_content/Welrodex.Client.Lib/assets/arrow_left_dark.svg\" alt=\"24arrowsmleftI27319521526\" class=\"createnew-image24arrowsmleft\" b-yo5wmbpgjc>\r\n\t\t\t\t\t\t");
				builder.AddMarkupContent(633, "<span class=\"createnew-text25 smsm-Semibold\" b-yo5wmbpgjc>Back</span>");
				builder.CloseElement();
			}
			builder.OpenElement(634, "div");
			builder.AddAttribute(635, "class", "createnew-textbtn2 likeAButton");
			builder.AddAttribute(636, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
			builder.AddAttribute(637, CssScope);
			builder.AddMarkupContent(638, "<span class=\"createnew-text26\" b-yo5wmbpgjc>Delete</span>\r\n\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/icon_garbage.svg\" alt=\"24generaldeleteI273194234111\" class=\"createnew-image24generaldelete\" b-yo5wmbpgjc>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(639, "\r\n\t\t");
			builder.OpenElement(640, "div");
			builder.AddAttribute(641, "class", "col col-6 right nowrap");
			builder.AddAttribute(642, CssScope);
			builder.OpenElement(643, "div");
			builder.AddAttribute(644, "class", "createnew-textbtn3 likeAButton");
			builder.AddAttribute(645, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
			builder.AddAttribute(646, CssScope);
			builder.AddMarkupContent(647, "<span class=\"createnew-text27 smsm-Semibold\" b-yo5wmbpgjc>Next</span>\r\n\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/arrow_right_light.svg\" alt=\"24arrowsmrightI273193615111\" class=\"createnew-image24arrowsmright\" b-yo5wmbpgjc>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(648, "\r\n\r\n");
		}

		/// <summary>
		/// All four pickers are always in the tree; IsOpened decides whether each one shows. Each
		/// picker starts from the group's current colour, and its Closed callback writes the chosen
		/// colour back.
		/// </summary>
		private void RenderColorPickers(RenderTreeBuilder builder)
		{
			builder.OpenComponent<ColorPicker>(649);
			builder.AddAttribute(650, "Title", "Text color");
			builder.AddAttribute(651, "IsOpened", textColorOpen);
			builder.AddAttribute(652, "Closed", EventCallback.Factory.Create<string>(this, CloseTextColor));
			builder.AddAttribute(653, "MyColor", _group.TextColor);
			builder.CloseComponent();
			builder.AddMarkupContent(654, "\r\n");

			builder.OpenComponent<ColorPicker>(655);
			builder.AddAttribute(656, "Title", "Background color");
			builder.AddAttribute(657, "IsOpened", backgroundColorOpen);
			builder.AddAttribute(658, "Closed", EventCallback.Factory.Create<string>(this, CloseBackgroundColor));
			builder.AddAttribute(659, "MyColor", _group.BackgroundColor);
			builder.CloseComponent();
			builder.AddMarkupContent(660, "\r\n");

			builder.OpenComponent<ColorPicker>(661);
			builder.AddAttribute(662, "Title", "Primary accent color");
			builder.AddAttribute(663, "IsOpened", primaryColorOpen);
			builder.AddAttribute(664, "Closed", EventCallback.Factory.Create<string>(this, ClosePrimaryColor));
			builder.AddAttribute(665, "MyColor", _group.PrimaryColor);
			builder.CloseComponent();
			builder.AddMarkupContent(666, "\r\n");

			builder.OpenComponent<ColorPicker>(667);
			builder.AddAttribute(668, "Title", "Secondary accent color");
			builder.AddAttribute(669, "IsOpened", secondaryColorOpen);
			builder.AddAttribute(670, "Closed", EventCallback.Factory.Create<string>(this, CloseSecondaryColor));
			builder.AddAttribute(671, "MyColor", _group.SecondaryColor);
			builder.CloseComponent();
			builder.AddMarkupContent(672, "\r\n\r\n");
		}

		/// <summary>
		/// Lists every widget from the registry, each with an icon named after its Key. Clicking
		/// one adds it through AddWidget, which also closes this modal.
		/// </summary>
		private void RenderWidgetModal(RenderTreeBuilder builder)
		{
			builder.OpenElement(673, "div");
			builder.AddAttribute(674, "class", "modal fade");
			builder.AddAttribute(675, "id", "addWidgetModal");
			builder.AddAttribute(676, "tabindex", "-1");
			builder.AddAttribute(677, "role", "dialog");
			builder.AddAttribute(678, "aria-labelledby", "exampleModalLabel");
			builder.AddAttribute(679, "aria-hidden", "true");
			builder.AddAttribute(680, CssScope);
			builder.OpenElement(681, "div");
			builder.AddAttribute(682, "class", "modal-dialog");
			builder.AddAttribute(683, "role", "document");
			builder.AddAttribute(684, CssScope);
			builder.OpenElement(685, "div");
			builder.AddAttribute(686, "class", "modal-content");
			builder.AddAttribute(687, CssScope);
			builder.AddMarkupContent(688, "<div class=\"modal-header\" b-yo5wmbpgjc><h5 class=\"modal-title\" id=\"exampleModalLabel\" b-yo5wmbpgjc>Add widget</h5>\r\n\t\t\t\t<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\" b-yo5wmbpgjc><span aria-hidden=\"true\" b-yo5wmbpgjc>&times;</span></button></div>\r\n\t\t\t");
			builder.OpenElement(689, "div");
			builder.AddAttribute(690, "class", "modal-body row");
			builder.AddAttribute(691, CssScope);
			foreach (var widget in WidgetRegistry.GetWidgets())
			{
				builder.OpenElement(692, "div");
				builder.AddAttribute(693, "class", "col col-4 py-2 likeAButton");
				builder.AddAttribute(694, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddWidget(widget)));
				builder.AddAttribute(695, CssScope);
				builder.OpenElement(696, "img");
				builder.AddAttribute(697, "src", "_content/Welrodex.Client.Lib/assets/widgets/" + widget.Key + ".svg");
				builder.AddAttribute(698, "alt", "widget");
				builder.AddAttribute(699, CssScope);
				builder.CloseElement();
				builder.AddMarkupContent(700, "\r\n\t\t\t\t\t\t");
				builder.AddContent(701, widget.Name);
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.AddMarkupContent(702, "\r\n\t\t\t");
			builder.AddMarkupContent(703, "<div class=\"modal-footer\" b-yo5wmbpgjc><button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\" b-yo5wmbpgjc>Close</button></div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(704, "\r\n");
		}

		/// <summary>
		/// Each button adds a new task instance of one type to the selected transition. The three
		/// types offered here are the same three that the task editor in RenderWidgetDetails
		/// handles.
		/// </summary>
		private void RenderTaskModal(RenderTreeBuilder builder)
		{
			builder.OpenElement(705, "div");
			builder.AddAttribute(706, "class", "modal fade");
			builder.AddAttribute(707, "id", "addTaskModal");
			builder.AddAttribute(708, "tabindex", "-1");
			builder.AddAttribute(709, "role", "dialog");
			builder.AddAttribute(710, "aria-labelledby", "exampleModalLabel");
			builder.AddAttribute(711, "aria-hidden", "true");
			builder.AddAttribute(712, CssScope);
			builder.OpenElement(713, "div");
			builder.AddAttribute(714, "class", "modal-dialog");
			builder.AddAttribute(715, "role", "document");
			builder.AddAttribute(716, CssScope);
			builder.OpenElement(717, "div");
			builder.AddAttribute(718, "class", "modal-content");
			builder.AddAttribute(719, CssScope);
			builder.AddMarkupContent(720, "<div class=\"modal-header\" b-yo5wmbpgjc><h5 class=\"modal-title\" id=\"exampleModalLabel\" b-yo5wmbpgjc>Add task</h5>\r\n\t\t\t\t<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\" b-yo5wmbpgjc><span aria-hidden=\"true\" b-yo5wmbpgjc>&times;</span></button></div>\r\n\t\t\t");
			builder.OpenElement(721, "div");
			builder.AddAttribute(722, "class", "modal-body row");
			builder.AddAttribute(723, CssScope);

			builder.OpenElement(724, "div");
			builder.AddAttribute(725, "class", "col col-12");
			builder.AddAttribute(726, CssScope);
			builder.OpenElement(727, "button");
			builder.AddAttribute(728, "class", "btnSecondary likeAButton");
			builder.AddAttribute(729, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddTask(new OpenPageTask())));
			builder.AddAttribute(730, CssScope);
			builder.AddContent(731, "Open page");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(732, "\r\n\t\t\t\t<br b-yo5wmbpgjc>\r\n\t\t\t\t");

			builder.OpenElement(733, "div");
			builder.AddAttribute(734, "class", "col col-12");
			builder.AddAttribute(735, CssScope);
			builder.OpenElement(736, "button");
			builder.AddAttribute(737, "class", "btnSecondary likeAButton");
			builder.AddAttribute(738, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddTask(new SaveSessionPropertyTask())));
			builder.AddAttribute(739, CssScope);
			builder.AddContent(740, "Store return id");
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(741, "\r\n\t\t\t\t<br b-yo5wmbpgjc>\r\n\t\t\t\t");

			builder.OpenElement(742, "div");
			builder.AddAttribute(743, "class", "col col-12");
			builder.AddAttribute(744, CssScope);
			builder.OpenElement(745, "button");
			builder.AddAttribute(746, "class", "btnSecondary likeAButton");
			builder.AddAttribute(747, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddTask(new WebHookTask())));
			builder.AddAttribute(748, CssScope);
			builder.AddContent(749, "Web hook");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.AddMarkupContent(750, "\r\n\t\t\t");
			builder.AddMarkupContent(751, "<div class=\"modal-footer\" b-yo5wmbpgjc><button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\" b-yo5wmbpgjc>Close</button></div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(752, "\r\n");
		}

		/// <summary>
		/// Lists the selected page's parameters in their evaluation order, with an Add button that
		/// appends an empty parameter. Without a selected page only the warning and the footer
		/// render. The Add row starts at sequence 920, which lies past the 770 to 919 range used by
		/// RenderPageParameter.
		/// </summary>
		private void RenderParametersModal(RenderTreeBuilder builder)
		{
			builder.OpenElement(753, "div");
			builder.AddAttribute(754, "class", "modal fade");
			builder.AddAttribute(755, "id", "editParametersModal");
			builder.AddAttribute(756, "tabindex", "-1");
			builder.AddAttribute(757, "role", "dialog");
			builder.AddAttribute(758, "aria-labelledby", "exampleModalLabel");
			builder.AddAttribute(759, "aria-hidden", "true");
			builder.AddAttribute(760, CssScope);
			builder.OpenElement(761, "div");
			builder.AddAttribute(762, "class", "modal-dialog");
			builder.AddAttribute(763, "role", "document");
			builder.AddAttribute(764, CssScope);
			builder.OpenElement(765, "div");
			builder.AddAttribute(766, "class", "modal-content");
			builder.AddAttribute(767, CssScope);
			builder.AddMarkupContent(768, "<div class=\"modal-header\" b-yo5wmbpgjc><h5 class=\"modal-title\" id=\"exampleModalLabel\" b-yo5wmbpgjc>Edit page parameters</h5>\r\n\t\t\t\t<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\" b-yo5wmbpgjc><span aria-hidden=\"true\" b-yo5wmbpgjc>&times;</span></button></div>\r\n\r\n\t\t\t");
			builder.AddMarkupContent(769, "<div class=\"alert alert-warning\" role=\"alert\" b-yo5wmbpgjc><b b-yo5wmbpgjc>Ordering matters:</b> the first to return a value for a key will be used.\r\n\t\t\t</div>");
			if (_selectedItem != null)
			{
				foreach (var param in _selectedItem.PropertyInitialization)
				{
					RenderPageParameter(builder, param);
				}

				builder.OpenElement(920, "div");
				builder.AddAttribute(921, "class", "modal-body row");
				builder.AddAttribute(922, CssScope);
				builder.OpenElement(923, "div");
				builder.AddAttribute(924, "class", "col col-12");
				builder.AddAttribute(925, CssScope);
				builder.OpenElement(926, "button");
				builder.AddAttribute(927, "class", "btnSecondary likeAButton");
				builder.AddAttribute(928, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _selectedItem.PropertyInitialization.Add(new PageProperty())));
				builder.AddAttribute(929, CssScope);
				builder.AddContent(930, "Add");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.AddMarkupContent(931, "<div class=\"modal-footer\" b-yo5wmbpgjc><button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\" b-yo5wmbpgjc>Close</button></div>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// One parameter row: name box, source type select, then a column chosen by type. A
		/// Workflow source gets a workflow select, Other gets a select of the page's parameter
		/// names, and any other source just repeats the name. Once a workflow is chosen, method and
		/// argument selectors follow.
		/// </summary>
		private void RenderPageParameter(RenderTreeBuilder builder, PageProperty param)
		{
			builder.OpenElement(770, "div");
			builder.AddAttribute(771, "class", "modal-body row");
			builder.AddAttribute(772, CssScope);
			builder.OpenElement(773, "div");
			builder.AddAttribute(774, "class", "col col-3");
			builder.AddAttribute(775, CssScope);
			builder.OpenElement(776, "input");
			builder.AddAttribute(777, "type", "text");
			builder.AddAttribute(778, "placeholder", "Parameter name");
			builder.AddAttribute(779, "value", BindConverter.FormatValue(param.Name));
			builder.AddAttribute(780, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => param.Name = value, param.Name));
			builder.SetUpdatesAttributeName("value");
			builder.AddAttribute(781, CssScope);
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(782, "\r\n\t\t\t\t\t\t");

			builder.OpenElement(783, "div");
			builder.AddAttribute(784, "class", "col col-2 nowrap right align-center");
			builder.AddAttribute(785, CssScope);
			builder.OpenElement(786, "select");
			builder.AddAttribute(787, "value", param.Type);
			// Enum.Parse turns the option value back into the enum; it accepts either the member
			// name or its numeric text.
			builder.AddAttribute(788, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => param.Type = Enum.Parse<PagePropertyType>(e?.Value?.ToString())));
			builder.AddAttribute(789, CssScope);
			foreach (var propertyType in Enum.GetValues<PagePropertyType>())
			{
				builder.OpenElement(790, "option");
				builder.AddAttribute(791, "value", propertyType);
				builder.AddAttribute(792, CssScope);
				builder.AddContent(793, "From ");
				builder.AddContent(794, EnumExtensions.GetEnumDescription(propertyType).ToLower());
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			if (param.Type == PagePropertyType.Workflow)
			{
				builder.OpenElement(795, "div");
				builder.AddAttribute(796, "class", "col col-3");
				builder.AddAttribute(797, CssScope);
				builder.OpenElement(798, "select");
				builder.AddAttribute(799, "value", param.WorkflowUrl);
				// The placeholder has no value, so its text is sent. That text matches no workflow
				// url, and the default tuple's null Item2 clears the parameter's workflow, which
				// also hides the method selectors.
				builder.AddAttribute(800, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => param.Workflow = _group.Workflows.FirstOrDefault(x => x.Item2.Url == e.Value?.ToString()).Item2));
				builder.AddAttribute(801, CssScope);
				builder.OpenElement(802, "option");
				builder.AddAttribute(803, CssScope);
				builder.AddContent(804, "-- Workflow --");
				builder.CloseElement();
				foreach (var workflow in _group.Workflows)
				{
					builder.OpenElement(805, "option");
					builder.AddAttribute(806, "value", workflow.Item2.Url);
					builder.AddAttribute(807, CssScope);
					builder.AddContent(808, workflow.Item2.ProjectName);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (param.Type == PagePropertyType.Other)
			{
				builder.OpenElement(809, "div");
				builder.AddAttribute(810, "class", "col col-6 align-center");
				builder.AddAttribute(811, CssScope);
				builder.OpenElement(812, "select");
				builder.AddAttribute(813, "value", BindConverter.FormatValue(param.OtherPropertyName));
				builder.AddAttribute(814, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => param.OtherPropertyName = value, param.OtherPropertyName));
				builder.SetUpdatesAttributeName("value");
				builder.AddAttribute(815, CssScope);
				builder.OpenElement(816, "option");
				builder.AddAttribute(817, CssScope);
				builder.AddContent(818, "-- Other property --");
				builder.CloseElement();
				// Offers the distinct names of this page's parameters in sorted order; the row's
				// own name is included too.
				foreach (var propertyName in _selectedItem.PropertyInitialization.Select(x => x.Name).OrderBy(x => x).Distinct())
				{
					builder.OpenElement(819, "option");
					builder.AddAttribute(820, CssScope);
					builder.AddContent(821, propertyName);
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(822, "div");
				builder.AddAttribute(823, "class", "col col-6 align-center");
				builder.AddAttribute(824, CssScope);
				builder.AddContent(825, param.Name);
				builder.CloseElement();
			}

			if (param.Workflow != null)
			{
				// Builds the callable methods from the workflow's item properties. Every unique
				// item property yields "getItemIdBy" plus its member-cased name, taking that
				// property as its single argument. Every item property, unique or not, yields
				// "get" plus its member-cased name, taking the Id property. So a unique property
				// appears twice, once in each form.
				var methods = new List<(string, Property[])>();
				methods.AddRange(param.Workflow.Properties
					.Where(x => x.Unique && x.IsItemProperty())
					.Select(x => ("getItemIdBy" + MemberHelper.ToMemberCase(x.Name, false, ""), new Property[] { x })));
				methods.AddRange(param.Workflow.Properties
					.Where(x => x.IsItemProperty())
					.Select(x => ("get" + MemberHelper.ToMemberCase(x.Name, false, ""), new Property[] { param.Workflow.FindProperty("Id") })));

				builder.OpenElement(826, "div");
				builder.AddAttribute(827, "class", "col col-3");
				builder.AddAttribute(828, CssScope);
				builder.OpenElement(829, "select");
				builder.AddAttribute(830, "value", param.Method);
				// The chosen text is matched back to a method name. No match gives the default
				// tuple, which SetSelectedMethod turns into a cleared method with no arguments.
				builder.AddAttribute(831, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSelectedMethod(methods.FirstOrDefault(x => x.Item1 == e.Value as string), param)));
				builder.AddAttribute(832, CssScope);
				builder.OpenElement(833, "option");
				builder.AddAttribute(834, CssScope);
				builder.AddContent(835, "-- Method --");
				builder.CloseElement();
				foreach (var method in methods)
				{
					builder.OpenElement(836, "option");
					builder.AddAttribute(837, "value", method.Item1);
					builder.AddAttribute(838, CssScope);
					builder.AddContent(839, method.Item1);
					builder.AddContent(840, " (");
					builder.AddContent(841, string.Join(", ", method.Item2.Select(x => EnumExtensions.GetEnumDescription(x.Type))));
					builder.AddContent(842, ")");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
				builder.AddMarkupContent(843, "\r\n\t\t\t\t\t\t\t");

				builder.OpenElement(844, "div");
				builder.AddAttribute(845, "class", "col col-1 align-center");
				builder.AddAttribute(846, CssScope);
				builder.OpenElement(847, "a");
				builder.AddAttribute(848, "href", "javascript:void(0);");
				builder.AddAttribute(849, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveParam(param, -1)));
				builder.AddAttribute(850, CssScope);
				builder.AddContent(851, "up");
				builder.CloseElement();
				builder.AddContent(852, "/");
				builder.OpenElement(853, "a");
				builder.AddAttribute(854, "href", "javascript:void(0);");
				builder.AddAttribute(855, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveParam(param, 1)));
				builder.AddAttribute(856, CssScope);
				builder.AddContent(857, "down");
				builder.CloseElement();
				builder.AddMarkupContent(858, "<br b-yo5wmbpgjc>");
				builder.OpenElement(859, "a");
				builder.AddAttribute(860, "href", "javascript:void(0);");
				builder.AddAttribute(861, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _selectedItem.PropertyInitialization.Remove(param)));
				builder.AddAttribute(862, CssScope);
				builder.AddContent(863, "remove");
				builder.CloseElement();
				builder.CloseElement();

				// Each method argument gets a select naming the page parameter that supplies its
				// value; the options are the same sorted, distinct parameter names.
				foreach (var methodParam in param.Parameters)
				{
					builder.OpenElement(864, "div");
					builder.AddAttribute(865, "class", "col col-5 right align-center");
					builder.AddAttribute(866, CssScope);
					builder.OpenElement(867, "b");
					builder.AddAttribute(868, CssScope);
					builder.AddContent(869, methodParam.Name);
					builder.AddContent(870, ":");
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(871, "\r\n\t\t\t\t\t\t\t\t");
					builder.OpenElement(872, "div");
					builder.AddAttribute(873, "class", "col col-6");
					builder.AddAttribute(874, CssScope);
					builder.OpenElement(875, "select");
					builder.AddAttribute(876, "value", BindConverter.FormatValue(methodParam.PagePropertyName));
					builder.AddAttribute(877, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => methodParam.PagePropertyName = value, methodParam.PagePropertyName));
					builder.SetUpdatesAttributeName("value");
					builder.AddAttribute(878, CssScope);
					builder.OpenElement(879, "option");
					builder.AddAttribute(880, CssScope);
					builder.AddContent(881, "-- Value --");
					builder.CloseElement();
					foreach (var propertyName in _selectedItem.PropertyInitialization.Select(x => x.Name).OrderBy(x => x).Distinct())
					{
						builder.OpenElement(882, "option");
						builder.AddAttribute(883, CssScope);
						builder.AddContent(884, propertyName);
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.CloseElement();
				}
			}
			else if (param.Type == PagePropertyType.Workflow)
			{
				builder.AddMarkupContent(885, "<div class=\"col col-3\" b-yo5wmbpgjc></div>\r\n\t\t\t\t\t\t\t");
				builder.OpenElement(886, "div");
				builder.AddAttribute(887, "class", "col col-1 align-center");
				builder.AddAttribute(888, CssScope);
				builder.OpenElement(889, "a");
				builder.AddAttribute(890, "href", "javascript:void(0);");
				builder.AddAttribute(891, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveParam(param, -1)));
				builder.AddAttribute(892, CssScope);
				builder.AddContent(893, "up");
				builder.CloseElement();
				builder.AddContent(894, "/");
				builder.OpenElement(895, "a");
				builder.AddAttribute(896, "href", "javascript:void(0);");
				builder.AddAttribute(897, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveParam(param, 1)));
				builder.AddAttribute(898, CssScope);
				builder.AddContent(899, "down");
				builder.CloseElement();
				builder.AddMarkupContent(900, "<br b-yo5wmbpgjc>");
				builder.OpenElement(901, "a");
				builder.AddAttribute(902, "href", "javascript:void(0);");
				builder.AddAttribute(903, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _selectedItem.PropertyInitialization.Remove(param)));
				builder.AddAttribute(904, CssScope);
				builder.AddContent(905, "remove");
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(906, "div");
				builder.AddAttribute(907, "class", "col col-1 align-center");
				builder.AddAttribute(908, CssScope);
				builder.OpenElement(909, "a");
				builder.AddAttribute(910, "href", "javascript:void(0);");
				builder.AddAttribute(911, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveParam(param, -1)));
				builder.AddAttribute(912, CssScope);
				builder.AddContent(913, "up");
				builder.CloseElement();
				builder.AddContent(914, "/");
				builder.OpenElement(915, "a");
				builder.AddAttribute(916, "href", "javascript:void(0);");
				builder.AddAttribute(917, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveParam(param, 1)));
				builder.AddAttribute(918, CssScope);
				builder.AddContent(919, "down");
				builder.CloseElement();
				builder.CloseElement();
			}
			builder.CloseElement();
		}
	}
}
