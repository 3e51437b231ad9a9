/*
 * Renders the widget's first input as raw markup after replacing {name} tokens with HTML-encoded
 * page parameters and stripping any tokens left unmatched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;

namespace Welrodex.Client.Lib.Shared.Widgets
{
    public class Html : ComponentBase, IPageWidget
    {
        private readonly Regex _placeholderRegex = new Regex(@"\{[^\}]*\}");
        private string _html = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, (MarkupString)_html);
        }
        
        [Parameter] public PageContext PageContext { get; set; }
        [Parameter] public WidgetLayoutItem LayoutItem { get; set; }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            // With no layout item, widget or inputs, the template is empty.
            var html = LayoutItem?.Widget?.Inputs?.FirstOrDefault()?.Value ?? string.Empty;
            foreach (var kv in PageContext?.Parameters ?? new Dictionary<string, object>())
            {
                // Each parameter value is turned into text and HTML-encoded before it replaces its
                // {key} token.
                html = html.Replace("{" + kv.Key + "}", WebUtility.HtmlEncode(kv.Value.ToString()));
            }

            // Removes every remaining brace pair, so "Hi {user}" with no user parameter becomes
            // "Hi ".
            html = _placeholderRegex.Replace(html, string.Empty);
            _html = html;
        }
    }
}
