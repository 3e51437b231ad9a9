/*
 * Page at /dapp, with optional Name and Page segments, that hosts a DappHost inside the themed
 * layout and titles the page with the current workflow group's name. The Navi reference captured
 * during rendering is passed to the host as its wallet-visibility source. After a render in which
 * that reference exists, this page subscribes to Navi's tab clicks. Tab 0 makes the host visible
 * and any other tab hides it, while the host reports group changes back through GroupChanged.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Services;

namespace Welrodex.Client.Lib.Pages;

[Layout(typeof(ThemedMainLayout))]
[Route("/dapp/{Name?}/{Page?}")]
public class Dapp : ComponentBase
{
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
		__builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
			__builder2.AddContent(2, Group?.Name);
		}
		));
		__builder.CloseComponent();
		__builder.AddMarkupContent(3, "\r\n\r\n    ");
		__builder.OpenComponent<Navi>(11);
		__builder.AddComponentReferenceCapture(12, c => NaviComponent = (Navi)c);
		__builder.CloseComponent();
		__builder.OpenComponent<DappHost>(4);
		__builder.AddAttribute(5, "Page", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Page));
		__builder.AddAttribute(6, "Name", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Name));
		// Recomputed on each render, so it only changes after NaviComponentOnOnTabClick calls
		// StateHasChanged.
		__builder.AddAttribute(7, "IsVisible", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(tabIndex == 0));
		// On the first render the reference capture has not yet run, so the host receives null
		// here; only later renders pass the Navi instance.
		__builder.AddAttribute(8, "WalletVisibility", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IWalletVisible>(NaviComponent));
		__builder.AddAttribute(9, "Group", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<WorkflowGroupMetadata>(Group));
		// Two-way binding: when DappHost invokes GroupChanged, the new value is stored and the
		// callback re-renders this page, which refreshes the title.
		__builder.AddAttribute(10, "GroupChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<WorkflowGroupMetadata>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<WorkflowGroupMetadata>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => Group = __value, Group))));
		__builder.CloseComponent();
	}
	[Parameter] public string Name { get; set; }

	[Parameter] public string Page { get; set; }
	[CascadingParameter] public ThemedMainLayout Layout { get; set; }
	public Navi NaviComponent;

	private int tabIndex = 0;
	private bool componentsInitialized;
	private WorkflowGroupMetadata _group;

	private WorkflowGroupMetadata Group
	{
		get => _group;
		set => _group = value;
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		await base.OnAfterRenderAsync(firstRender);
		// The flag ensures the handler is attached exactly once, on the first render after the
		// reference is assigned, so clicks are not handled twice.
		if (!componentsInitialized && NaviComponent != null)
		{
			NaviComponent.OnTabClick += NaviComponentOnOnTabClick;
			componentsInitialized = true;
		}
	}

	/// <summary>
	/// Navi's tab is always updated, but the page re-renders only when the index changes. For
	/// example, clicking tab 1 twice from tab 0 re-renders once, turning IsVisible false.
	/// </summary>
	private void NaviComponentOnOnTabClick(int tab)
	{
		NaviComponent.SetTab(tab);
		var old = tabIndex;
		tabIndex = tab;
		if (old != tab)
		{
			StateHasChanged();
		}
	}
}
