/*
 * Renders a tab bar in which each tab reports clicks through OnTabClick with its fixed index: 0
 * Browse, 1 Add item, 2 Admin, 3 Wallet. Clicking does not change the selection. The owner must
 * call SetTab, which moves the highlight and derives WalletVisible from the wallet tab. The Add
 * and Admin tabs can be hidden by parameters without shifting the other indices.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.Client.Lib;
using Welrodex.Lib.Services;

namespace Welrodex.Client.Lib.Shared;

public class Navi : ComponentBase, IWalletVisible
{
	private const string ScopeId = "b-qokca9dmxk";

	[Parameter]
	public bool ShowUsers { get; set; } = true;
	[Parameter]
	public bool ShowAdd { get; set; } = true;
	[Parameter]
	public bool IsVisible { get; set; } = true;
	public event Action<int> OnTabClick;

	private int tabIndex = 0;
	
	/// <summary>
	/// The wallet is visible only on tab 3, and the event fires only when that changes. Going from
	/// 3 to 0 raises it with false; going from 0 to 1 raises nothing. StateHasChanged is needed
	/// because the call comes from outside the component's own event handling.
	/// </summary>
	public void SetTab(int tab)
	{
		tabIndex = tab;
		var prev = WalletVisible;
		WalletVisible = tabIndex == 3;
		if (WalletVisible != prev) WalletVisibleChanged?.Invoke(WalletVisible);
		StateHasChanged();
	}
	public bool WalletVisible { get; set; }
	public event Action<bool> WalletVisibleChanged;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "ul");
		builder.AddAttribute(1, "class", "navi");
		builder.AddAttribute(2, ScopeId);
		builder.AddMarkupContent(3, "<li class=\"builtWith\" b-qokca9dmxk><a href=\"http://www.vendor.example\" target=\"_blank\" b-qokca9dmxk>Built with <img src=\"_content/Welrodex.Client.Lib/assets/logo.svg\" alt=\"built with Welrodex\" b-qokca9dmxk></a></li>\r\n\t");
		RenderTab(builder, 4, 0, "naviItem1", "home", "Browse");
		if (ShowAdd)
		{
			RenderTab(builder, 5, 1, "naviItem2", "plus", "Add item");
		}
		if (ShowUsers)
		{
			RenderTab(builder, 6, 2, "naviItem3", "users", "Admin");
		}
		RenderTab(builder, 7, 3, "naviItem4", "world", "Wallet");
		builder.CloseElement();
	}

	private void RenderTab(RenderTreeBuilder builder, int sequence, int tab, string itemClass, string icon, string label)
	{
		var iconBase = "_content/Welrodex.Client.Lib/assets/menu_" + icon;
		// The region gives each tab its own sequence space, so the inner numbers 0 to 5 can repeat
		// across tabs without confusing the diff. The outer sequence must stay distinct per tab.
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "li");
		builder.AddAttribute(1, "class", "likeAButton " + itemClass + " " + (tabIndex == tab ? "naviSelectedItem" : "naviNotSelectedItem"));
		// The lambda captures this tab's own index, so each item reports its own number.
		builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTabClick?.Invoke(tab)));
		builder.AddAttribute(3, ScopeId);
		builder.AddMarkupContent(4,
			$"<img class=\"naviItem naviBlack\" src=\"{iconBase}_black.svg\" alt=\"menuitem\" {ScopeId}>\r\n\t\t" +
			$"<img class=\"naviItem naviWhite\" src=\"{iconBase}_primary.svg\" alt=\"menuitem\" {ScopeId}>\r\n\t\t" +
			$"<img class=\"naviItem naviSelected\" src=\"{iconBase}_primary.svg\" alt=\"menuitem\" {ScopeId}>\r\n\t\t");
		builder.AddMarkupContent(5, $"<span {ScopeId}>{label}</span>");
		builder.CloseElement();
		builder.CloseRegion();
	}
}
