/*
 * Shows a Subscription button to authenticated users and always renders a Bootstrap modal that
 * holds an iframe. Initialization authenticates through the injected state provider and derives
 * visibility from the result. Clicking the button sets the iframe address, and the modal opens
 * through its data-bs attributes. After the first render, a reference to this component is passed
 * to script, which can call SubscriptionFinished to refresh the profile and visibility. Dispose
 * releases that reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Welrodex.Client.Lib.Helpers;
using Microsoft.JSInterop;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Authorization;
using Task = System.Threading.Tasks.Task;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Shared
{
	public class SubscriptionPopUp : ComponentBase, IDisposable
	{
		[Inject] IJSRuntime JsRuntime { get; set; }
		[Parameter] public Model.Blockchain Chain { get; set; }
		[Parameter] public string Feature { get; set; } = "deployment tools";
		[Inject] Web3AuthenticationStateProvider AuthenticationStateProvider { get; set; }
		
		/// <summary>
		/// True only while the last authentication result reports IsAuthenticated; it gates the
		/// button but not the modal.
		/// </summary>
		bool _isVisible;
		AuthenticationResult _authenticationResult;
		/// <summary>
		/// Null until LoadDapplet runs, so the iframe starts with no src and loads only after the
		/// first click.
		/// </summary>
		string _url;
		DotNetObjectReference<SubscriptionPopUp> _dotNetReference;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The button block uses sequence numbers 0–10 and the modal uses 11 onward, so each
			// number stays static and diffing stays stable whether or not this block is emitted.
			if (_isVisible)
			{
				builder.OpenElement(0, "div");
				builder.AddAttribute(1, "class", "frame111-frame127");
				builder.OpenElement(2, "span");
				builder.AddAttribute(3, "class", "buttonAndToggle");
				builder.AddMarkupContent(4, "<span class=\"toggle\">&nbsp;</span>");
				builder.OpenElement(5, "button");
				// An event callback bound to this component re-renders it after the handler, which
				// is how the new _url reaches the iframe.
				builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadDapplet));
				builder.AddAttribute(7, "data-bs-toggle", "modal");
				builder.AddAttribute(8, "data-bs-target", "#subscribeModal");
				builder.AddAttribute(9, "class", "btnSecondary btnSmall likeAButton");
				builder.AddContent(10, "Subscription");
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			// The modal is rendered even when the button is hidden, so the #subscribeModal target
			// always has an element to open.
			builder.OpenElement(11, "div");
			builder.AddAttribute(12, "class", "modal fade");
			builder.AddAttribute(13, "id", "subscribeModal");
			builder.AddAttribute(14, "data-bs-backdrop", "static");
			builder.AddAttribute(15, "data-bs-keyboard", "false");
			builder.AddAttribute(16, "tabindex", "-1");
			builder.AddAttribute(17, "role", "dialog");
			builder.AddAttribute(18, "aria-labelledby", "exampleModalLabel");
			builder.AddAttribute(19, "aria-hidden", "true");

			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "modal-dialog");
			builder.AddAttribute(22, "role", "document");

			builder.OpenElement(23, "div");
			builder.AddAttribute(24, "class", "modal-content");
			builder.AddMarkupContent(25,
				"<div class=\"modal-header\"><h5 class=\"modal-title\" id=\"exampleModalLabel\">Welrodex subscription</h5>" +
				"<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span aria-hidden=\"true\">&times;</span></button></div>");

			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "modal-body row");
			builder.OpenElement(28, "div");
			builder.AddAttribute(29, "class", "col col-12");
			builder.OpenElement(30, "iframe");
			builder.AddAttribute(31, "src", _url);
			builder.AddAttribute(32, "width", "500px");
			builder.AddAttribute(33, "height", "300px");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}
		
		[JSInvokable("SubscriptionFinished")] public async Task SubscriptionFinished()
		{
			// Invoked from script rather than through Blazor's own event handling, so it must
			// request the render itself, and it does so only when visibility actually flipped.
			if (await UpdateVisibility()) StateHasChanged();
		}
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				_dotNetReference = DotNetObjectReference.Create(this);
				// Done after the first render, when the element with id subscribeModal exists in
				// the DOM. It passes that id, this reference and the invokable name to the script
				// function.
				await JsRuntime.InvokeVoidAsync("MyLib.OnPopupClose", "subscribeModal", _dotNetReference, "SubscriptionFinished");
			}

			await base.OnAfterRenderAsync(firstRender);
		}
		protected override async Task OnInitializedAsync()
		{
			// The result is stored so later visibility checks reuse it instead of authenticating
			// again.
			_authenticationResult = await AuthenticationStateProvider.Authenticate();
			await UpdateVisibility();
			await base.OnInitializedAsync();

		}
		async Task<bool> UpdateVisibility()
		{
			// GetProfile is awaited before IsAuthenticated is read, and a null result counts as
			// false. Example: hidden before and authenticated now, so _isVisible becomes true and
			// the method returns true.
			await AuthenticationStateProvider.GetProfile(_authenticationResult);
			var oldVisibility = _isVisible;
			_isVisible = _authenticationResult?.IsAuthenticated ?? false;
			return _isVisible != oldVisibility;
		}

		

		[Authorize]
		void LoadDapplet()
		{
			_url = "/dapp/welrodex_mainnet_subscription?nochrome=";
			
		}

		/// <summary>
		/// Releases the reference handed to script; null-conditional because the reference exists
		/// only after a first render.
		/// </summary>
		public void Dispose() => _dotNetReference?.Dispose();
	}
}
