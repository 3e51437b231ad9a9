/*
 * Layout that injects page styling, then renders an update detector, a left pane with the
 * navigation menu and page body, and a modal message. Styling comes either from a raw CSS string
 * or from a PageTheme. SetTheme and SetCss switch between the two and re-render, and the layout
 * cascades itself so descendants can call them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Shared;

namespace Welrodex.Client.Lib.Shared
{
	public class ThemedMainLayout : LayoutComponentBase
	{
		PageTheme _theme;
		string _css;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Raw CSS wins: when _css has non-whitespace text the theme's colors are ignored, so a
			// theme built by SetCss supplies only its Logo.
			if (!string.IsNullOrWhiteSpace(_css))
			{
				builder.OpenElement(0, "style");
				builder.AddContent(1, _css);
				builder.CloseElement();
			}
			else if (_theme != null)
			{
				builder.OpenElement(2, "style");
				builder.AddMarkupContent(3, "\r\n\t\tbody {\r\n\t\t\tbackground-color: ");
				builder.AddContent(4, _theme.Background);
				builder.AddMarkupContent(5, ";\r\n");
				// Each optional value is emitted only when non-blank; Background feeds both
				// background-color and the --background variable.
				if (!string.IsNullOrWhiteSpace(_theme.Text))
				{
					builder.AddContent(6, "color: " + _theme.Text + ";");
				}
				if (!string.IsNullOrWhiteSpace(_theme.Primary))
				{
					builder.AddContent(7, "--dl-color-primary-primary500: " + _theme.Primary + ";");
				}
				if (!string.IsNullOrWhiteSpace(_theme.Background))
				{
					builder.AddContent(8, "--background: " + _theme.Background + ";");
				}
				builder.AddMarkupContent(9, "\t\t}\r\n\t\t.leftpane {\r\n\t\t\tbackground-image: ");
				// A null BackgroundImage falls back to turning off the pane's image.
				builder.AddContent(10, _theme.BackgroundImage ?? "none !important");
				builder.AddMarkupContent(11, ";\r\n\t\t}\r\n\t");
				builder.CloseElement();
			}

			builder.OpenComponent<Welrodex.Lib.Shared.UpdateAvailableDetector>(12);
			builder.CloseComponent();

			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "leftpane");
			builder.OpenComponent<CascadingValue<ThemedMainLayout>>(15);
			builder.AddAttribute(16, "Value", this);
			// IsFixed means the cascaded instance is not tracked for changes, so consumers receive
			// this layout once and call its methods.
			builder.AddAttribute(17, "IsFixed", true);
			builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
			{
				content.OpenComponent<NavMenu>(19);
				content.AddAttribute(20, "Theme", _theme);
				content.AddAttribute(21, "HideWelrodexLogo", true);
				content.CloseComponent();
				content.AddContent(22, Body);
			}));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenComponent<ModalMessage>(23);
			builder.CloseComponent();
		}

		public void SetTheme(PageTheme theme)
		{
			// Clearing _css first is required; otherwise a previously set stylesheet would keep
			// hiding the theme.
			_css = null;
			_theme = theme;
			StateHasChanged();
		}
		public void SetCss(string css, string logo)
		{
			// Skips the re-render when both the CSS and the logo match what is already applied,
			// for example on repeated calls with identical arguments.
			if (css == _css && logo == _theme?.Logo) return;
			_css = css;
			// Replaces any earlier theme, so colors set by SetTheme are dropped and NavMenu
			// receives only the logo.
			_theme = new PageTheme(){Logo = logo};
			StateHasChanged();
		}
		
    }
}
