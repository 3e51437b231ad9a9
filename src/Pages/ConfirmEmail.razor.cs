/*
 * Page at /confirmemail that reads a token from the query string and sends it once to the service
 * client for confirmation. While the call runs, a spinner with a redirect message is shown. If the
 * client reports failure, the spinner is replaced by an error message. On success, the page waits
 * half a second and then finishes login through the authentication state provider.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Welrodex.Client.Lib.Helpers;

namespace Welrodex.Client.Lib.Pages;

[Route("/confirmemail")]
public class ConfirmEmail : ComponentBase
{
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "loginContainer");
		__builder.AddAttribute(2, "b-e41nnbu64s");
		__builder.OpenElement(3, "div");
		__builder.AddAttribute(4, "class", "loginSpecificsForm");
		__builder.AddAttribute(5, "b-e41nnbu64s");
		__builder.AddMarkupContent(6, "<img alt=\"Logo\" src=\"_content/Welrodex.Client.Lib/assets/logo.svg\" b-e41nnbu64s>\r\n\t\t\r\n\t\t");
		__builder.AddMarkupContent(7, "<h1 b-e41nnbu64s>Confirming e-mail</h1>");
		
		// ComponentBase re-renders once OnParametersSetAsync completes, so setting this flag is
		// enough to swap the spinner for the failure text.
		if (_error)
		{
			__builder.AddMarkupContent(8, "<p b-e41nnbu64s>Token validation failed</p>");
		}
		else
		{
			__builder.AddMarkupContent(9, "<div class=\"modal-content spinnerContent\" b-e41nnbu64s><div class=\"modal-body spinnerBody\" b-e41nnbu64s><div class=\"spinner\" id=\"spinnerImage\" b-e41nnbu64s></div></div>\r\n\t\t\t\t<p id=\"spinnerText\" style=\"text-align: center\" b-e41nnbu64s>\r\n\t\t\t\t\tRedirecting to the app\r\n\t\t\t\t</p></div>");
		}
		__builder.CloseElement();
		__builder.CloseElement();
	}

	[Inject] private ServiceClient Client { get; set; }
	[Inject] private Web3AuthenticationStateProvider AuthenticationStateProvider { get; set; }
	[Parameter, SupplyParameterFromQuery(Name = "token")] public string Token { get; set; }
	private bool _confirming, _error;

	protected override async Task OnParametersSetAsync()
	{
		await base.OnParametersSetAsync();
		// A missing or whitespace token makes no call, so the spinner stays up indefinitely.
		if (_confirming || string.IsNullOrWhiteSpace(Token))
		{
			return;
		}
		
		// Set before the await, so a parameter pass arriving during the call is ignored. It is
		// never reset, so a failed token is not retried by this instance.
		_confirming = true;
		if (!await Client.ConfirmEmail(Token))
		{
			_error = true;
			return;
		}
		await Task.Delay(500);
		await AuthenticationStateProvider.FinishLogin(null);
	}
}
