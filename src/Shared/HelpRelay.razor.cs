/*
 * Drives one help popover, positioned by JS beside a target element, either as a guided tour
 * through RelayList or as a one-off message from Show. On the first parameter set that carries a
 * RelayList, it reads a "tips shown" flag from local storage, waits two seconds and shows tip 1.
 * "Next tip" advances the step number, "Skip tips" saves the flag and ends the tour, and "Got it"
 * only hides the popover. _content holds the current message and is rendered as raw HTML. Every JS
 * call targets the same popover id, so tour tips and Show messages replace each other.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Blazored.LocalStorage;

namespace Welrodex.Client.Lib.Shared
{
    public class HelpRelay : ComponentBase
    {
        private const string CssScope = "b-rjd5hpkqc9";

        /// <summary>
        /// The lowercased name both builds the Bootstrap class, e.g. Right gives
        /// "bs-popover-right", and is passed to the JS positioning call.
        /// </summary>
        public enum HelpRelayPosition
        {
            Top = 0,
            Left = 1,
            Right = 2,
            Bottom = 3,
        }

        [Inject]
        private ILocalStorageService LocalStorage { set; get; }

        [Inject]
        private IJSRuntime JsRuntime { set; get; }

        /// <summary>
        /// Keys are step numbers starting at 1, because _key starts at 0 and is incremented before
        /// each lookup. Item1 is a target element id and Item2 the message HTML. A gap ends the
        /// tour: with keys 1, 2 and 4, the step after 2 finds no key 3, and 4 is never reached.
        /// </summary>
        [Parameter]
        public SortedList<int, (string, string)> RelayList { get; set; }

        [Parameter]
        public string TipsName { get; set; }

        [Parameter]
        public HelpRelayPosition Position { get; set; } = HelpRelayPosition.Right;

        private string _content;
        private int _key = default;
        private bool _initialized = false;
        public bool _disabled = false;
        private bool _showNavi = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "popover hide bs-popover-" + Position.ToString().ToLower());
            builder.AddAttribute(2, "role", "tooltip");
            builder.AddAttribute(3, "id", "helpRelayPopover");
            builder.AddAttribute(4, "style", "display:none");
            builder.AddAttribute(5, CssScope);
            builder.AddMarkupContent(6, "<div class=\"arrow\" style b-rjd5hpkqc9></div>\r\n\t<div class=\"arrow secondArrow\" style b-rjd5hpkqc9></div>\r\n\t");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "popover-body");
            builder.AddAttribute(9, CssScope);
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, CssScope);
            // Cast to MarkupString, so tip text is inserted as HTML, not escaped.
            builder.AddContent(12, (MarkupString)_content);
            builder.CloseElement();
            if (_showNavi)
            {
                builder.OpenElement(13, "p");
                builder.AddAttribute(14, "class", "popover-footer");
                builder.AddAttribute(15, CssScope);
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "btnSecondary btnSmall");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MarkAsShown));
                builder.AddAttribute(19, CssScope);
                builder.AddContent(20, "Skip tips");
                builder.CloseElement();
                builder.AddMarkupContent(21, "\r\n\t\t\t\t");
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "btnPrimary btnSmall");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Next));
                builder.AddAttribute(25, CssScope);
                builder.AddContent(26, "Next tip");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(27, "p");
                builder.AddAttribute(28, "class", "popover-footer");
                builder.AddAttribute(29, CssScope);
                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "class", "btnSecondary btnSmall");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideMessage));
                builder.AddAttribute(33, CssScope);
                builder.AddContent(34, "Got it");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync()
        {
            // _initialized limits the tour start to the first qualifying parameter set. An empty
            // _content also means no Show message is already on screen.
            if (string.IsNullOrWhiteSpace(_content) && RelayList != null && !_initialized)
            {
                _initialized = true;
                // A missing key yields null, which falls back to "False". An unparsable value
                // fails TryParse. Either way _disabled stays false, and only a stored true value
                // disables the tour.
                _disabled = bool.TryParse(await LocalStorage.GetItemAsStringAsync(GetStorageKey()) ?? false.ToString(), out var value) && value;
                
                await Task.Delay(2000);
                // Next moves _key from 0 to 1, so the tour opens on the first key.
                await Next();
            }
        }

        private async Task Next()
        {
            // Incremented even when the tour is disabled or the key is missing, so a later Next
            // never revisits a step.
            _key++;
            await HideMessage();
            // When disabled, missing or past the end, nothing is shown after the hide, which is
            // how skipping and finishing both end the tour.
            if (!_disabled && RelayList != null && RelayList.TryGetValue(_key, out var data))
            {
                _showNavi = true;
                await ShowMessage(data.Item1, data.Item2);
            }
        }

        private async Task MarkAsShown()
        {
            // Set before Next runs, so that call hides the current tip without showing another.
            _disabled = true;
            await LocalStorage.SetItemAsStringAsync(GetStorageKey(), true.ToString());
            await Next();
        }

        private string GetStorageKey()
        {
            // Named per TipsName, so each tour keeps its own skip flag; an empty TipsName gives
            // the bare prefix.
            return "TipsShown_" + TipsName;
        }

        /// <summary>
        /// Public entry for a single message. HideMessage resets _showNavi, so the footer shows
        /// only "Got it".
        /// </summary>
        public async Task Show(string element, string message)
        {
            await HideMessage();
            await ShowMessage(element, message);
        }

        private async Task HideMessage()
        {
            _showNavi = false;

            // Calls JS only after some message has been set. _content is never cleared, so every
            // later hide also calls JS.
            if (!string.IsNullOrWhiteSpace(_content))
            {
                // Same JS function as ShowMessage, but with a null selector instead of a target.
                await JsRuntime.InvokeVoidAsync("MyLib.ShowPopOver", null, "helpRelayPopover", Position.ToString().ToLower());
            }
        }

        private async Task ShowMessage(string element, string message)
        {
            _content = message;

            // The element id becomes an id selector, e.g. "saveBtn" becomes "#saveBtn".
            await JsRuntime.InvokeVoidAsync("MyLib.ShowPopOver", "#" + element, "helpRelayPopover", Position.ToString().ToLower());
        }
    }
}
