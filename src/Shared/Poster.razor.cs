/*
 * Code-behind for a Blazor component that shows one workflow. Opening it first awaits the parent's
 * Use callback, then navigates by deployment state unless a current state is set. Transition
 * clicks are passed to the parent's TransitionClick callback.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using System;
using Welrodex.App.Model;
using Welrodex.App.Model.Helpers;
using Welrodex.Client.Lib.Services;

namespace Welrodex.Client.Lib.Shared
{
    public partial class Poster
    {
        [Inject] NavigationManager NavigationManager { get; set; }
        [Parameter] public WorkflowMetadata WorkflowMetadata { get; set; }
        [Parameter] public Workflow Workflow { get; set; }
        [Parameter] public State CurrentState { get; set; }
        [Parameter] public bool HasActiveState { get; set; }
        [Parameter] public Func<Workflow, Task> Use { get; set; }
        [Parameter] public Func<Transition, Task> TransitionClick { get; set; }

        private async Task OpenWorkflow()
        {
            if (Use != null)
            {
                await Use.Invoke(Workflow);
            }
            // With a current state set, only the Use callback runs and no navigation follows.
            if (CurrentState != null) return;
            // Deployed workflows open their summary; others open the workflow itself.
            if (WorkflowMetadata.IsDeployed)
            {
                NavigationManager.OpenSummary(WorkflowMetadata);
            }
            else
            {
                NavigationManager.OpenWorkflow(WorkflowMetadata);
            }
        }

        private async Task ClickTransition(Transition transition)
        {
            // When no callback is bound this yields null, so the await is skipped.
            var task = TransitionClick?.Invoke(transition);
            if (task != null)
            {
                await task;
            }
        }
    }
}
