/*
 * Code-behind for a Blazor workflow editor that keeps at most one selected state, transition or
 * workflow at a time. Adding a state or transition appends it to the bound Workflow and selects
 * it. Selecting a state or transition stores an element id, and after the next render the
 * component asks JavaScript to focus that element. Editing actions and selection do nothing when
 * EnableEditing is false.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.App.Model.Helpers;

namespace Welrodex.Client.Lib.Shared
{
	public partial class WorkflowBuilder
	{
		private string focusElement;

		private string EditButtonClass => EnableEditing ? "likeAButton" : string.Empty;

		[Parameter] public Workflow Workflow { get; set; }
		[Parameter] public WorkflowMetadata WorkflowMetadata { get; set; }
		public Transition SelectedTransition { get; set; }
		public State SelectedState { get; set; }
		public Workflow SelectedItem { get; set; }
		[Parameter] public EventCallback SelectedChanged { get; set; }
		[Inject] private IJSRuntime JsRuntime { get; set; }
		[Parameter] public bool EnableEditing { get; set; } = true;

		public void SetSelected(object item = null)
		{
			// Clearing all three selections first leaves at most one non-null, so HasSelected
			// reflects only the latest choice. Passing null or an unmatched type just clears the
			// selection.
			if (!EnableEditing) return;
			SelectedState = null;
			SelectedTransition = null;
			SelectedItem = null;

			switch (item)
			{
				case State state:
					SelectedState = state;
					FocusAfterRender("stateName");
					break;
				case Transition transition:
					SelectedTransition = transition;
					FocusAfterRender("transitionName");
					break;
				case Welrodex.App.Model.Workflow workflow:
					SelectedItem = workflow;
					break;
			}

			SelectedChanged.InvokeAsync();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await base.OnAfterRenderAsync(firstRender);
			// There is nothing to do unless FocusAfterRender set an id. The id is cleared only
			// after the JavaScript call succeeds, so a failed focus is retried on the next render.
			if (string.IsNullOrWhiteSpace(focusElement)) return;
			try
			{
				await JsRuntime.InvokeVoidAsync("MyLib.FocusElement", focusElement);
				focusElement = null;
			}
			catch
			{
				// ignored
			}
		}

		private void FocusAfterRender(string elementId)
		{
			focusElement = elementId;
		}

		private void AddTransition(State from, State to)
		{
			if (!EnableEditing) return;
			if (Workflow == null || WorkflowMetadata == null) return;

			var newTransition = new Transition { FromState = from, ToState = to };
			Workflow.Transitions.Add(newTransition);
			SetSelected(newTransition);
		}

		private void AddState()
		{
			if (!EnableEditing) return;
			if (Workflow == null || WorkflowMetadata == null) return;

			var newState = new State
			{
				Id = Workflow.States.Any() ? Workflow.States.Max(x => x.Id) + 1 : 0,
			};
			Workflow.States.Add(newState);
			SetSelected(newState);
		}

		public bool HasSelected()
		{
			return SelectedState != null || SelectedTransition != null || SelectedItem != null;
		}
	}
}
