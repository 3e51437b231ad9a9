/*
 * Edits a calculation element's condition text with an autocomplete list. OnParametersSet builds
 * the suggestions, and picking one (BubbleUp, or Enter in SetActiveElement) appends it to the
 * condition. TrySetParsedCondition then rewrites the text into its parsed-and-printed form. Focus
 * opens the list and a delayed blur closes it, normalizing the text again. The hidden
 * StateHasChanged tells the parent through StateChanged only once the list is closed.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using Welrodex.App.Model;
using Welrodex.App.Model.Helpers;
using Welrodex.Client.Lib.Helpers;

namespace Welrodex.Client.Lib.Shared
{
    public partial class Intellisense
    {
        [Parameter] public IHaveCalculation CalculationElement { get; set; }
        [Parameter] public Property Property { get; set; }
        [Parameter] public Workflow Workflow { get; set; }
        [Parameter] public IList<Workflow> Related { get; set; }
        [Parameter] public EventCallback StateChanged { get; set; }

        private ElementReference noTextInput;
        private ElementReference textInput;
        private string[] autocompleteElements;
        private string error;

        /// <summary>
        /// The getter yields null when no element is bound, but the setter needs
        /// CalculationElement.
        /// </summary>
        public string Condition
        {
            get
            {
                return CalculationElement?.Condition;
            }
            set
            {
                CalculationElement.Condition = value;
                StateHasChanged();
            }
        }

        private string activeElement = string.Empty;

        /// <summary>
        /// Appends a non-blank suggestion padded with spaces, normalizes the text, then refocuses
        /// the text input without awaiting the focus call.
        /// </summary>
        private async Task BubbleUp(string element)
        {
            if (!string.IsNullOrWhiteSpace(element))
            {
                CalculationElement.Condition = CalculationElement.Condition + " " + element + " ";
                StateHasChanged();
                TrySetParsedCondition();
                _ = textInput.FocusAsync();
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            // Blazor runs this after OnParametersSet, so the suggestions are built before the
            // incoming condition is normalized.
            TrySetParsedCondition();
        }

        /// <summary>
        /// Enter commits the highlighted entry, or with none just normalizes and focuses the other
        /// input, and returns empty to clear the highlight. The arrow keys return the new highlight
        /// with wrap-around, and any other key returns empty.
        /// </summary>
        private async Task<string> SetActiveElement(KeyboardEventArgs keyboardEventArgs, string activeElement, IList<string> autocompleteElements)
        {
            var activeIndex = autocompleteElements.IndexOf(activeElement);
            if (keyboardEventArgs.Key == "Enter")
            {
                if (!string.IsNullOrWhiteSpace(activeElement))
                {
                    CalculationElement.Condition = CalculationElement.Condition + " " + activeElement + " ";
                    StateHasChanged();
                    TrySetParsedCondition();
                    await textInput.FocusAsync();
                }
                else
                {
                    TrySetParsedCondition();
                    await noTextInput.FocusAsync();
                }
            }
            else if (keyboardEventArgs.Key == "ArrowUp")
            {
                // With 5 entries, index 0 or an unlisted entry (-1) becomes 5, so entry 4, the
                // last, is returned.
                if (activeIndex <= 0)
                {
                    activeIndex = autocompleteElements.Count;
                }
                return autocompleteElements[activeIndex - 1];
            }
            else if (keyboardEventArgs.Key == "ArrowDown")
            {
                // With 5 entries, index 4 resets to -1, so entry 0 is returned.
                if (activeIndex + 1 >= autocompleteElements.Count)
                {
                    activeIndex = -1;
                }
                return autocompleteElements[activeIndex + 1];
            }
            return string.Empty;
        }

        /// <summary>
        /// Round-trips the condition through ConditionHelper parsing and printing. It writes and
        /// re-renders only when the text changes, and any exception keeps the typed text and
        /// returns false.
        /// </summary>
        private bool TrySetParsedCondition()
        {
            try
            {
                var printed = ConditionHelper.ToConditions(CalculationElement, Property, Workflow, Related).Print(default(ConditionPrintStrategy), null, Related);
                if (CalculationElement.Condition != printed)
                {
                    CalculationElement.Condition = printed;
                    StateHasChanged();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // Suggestions are the named workflow properties, each related workflow's properties as
            // "ObjectName Flow Name", and fixed keywords. Enum properties add "random value" and
            // address properties add "empty", and Distinct drops repeats.
            autocompleteElements = Workflow.Properties.Where(x => !string.IsNullOrWhiteSpace(x.Name)).Select(x => x.Name)
                .Concat(Related.SelectMany(r => r.Properties.Select(x => r.ObjectName + " Flow " + x.Name)))
                .Concat(new[] { "contract owner", "now", "caller", "count", "workflow balance" })
                .Concat(Property is EnumProperty ? new[] { "random value" } : Enumerable.Empty<string>())
                .Concat(Property is AddressProperty ? new[] { "empty" } : Enumerable.Empty<string>())
                .Distinct().ToArray();
        }

        private bool showAutocomplete;
        private bool isFocused;

        private void OnFocus()
        {
            isFocused = true;
            showAutocomplete = true;
            StateHasChanged();
        }

        /// <summary>
        /// A one-shot 500 ms timer closes the list only if focus has not returned meanwhile. It
        /// then normalizes the condition and disposes itself.
        /// </summary>
        private void OnBlur(FocusEventArgs focusEventArgs)
        {
            isFocused = false;
            var timer = new Timer(500);
            timer.AutoReset = false;
            timer.Enabled = true;
            timer.Elapsed += (sender, args) =>
            {
                if (!isFocused && showAutocomplete)
                {
                    showAutocomplete = false;
                    TrySetParsedCondition();
                    StateHasChanged();
                }
                timer.Stop();
                timer.Dispose();
            };
            timer.Start();
        }

        /// <summary>
        /// Hides the base method for calls from this class. It raises StateChanged only with no
        /// error and the list closed, so the parent isn't notified mid-selection.
        /// </summary>
        protected new void StateHasChanged()
        {
            base.StateHasChanged();
            if (string.IsNullOrWhiteSpace(error) && !showAutocomplete)
            {
                StateChanged.InvokeAsync();
            }
        }

        [Inject] 
        private IJSRuntime JsRuntime { get; set; }

        [Inject]
        private ServiceClient Client { get; set; }
    }
}
