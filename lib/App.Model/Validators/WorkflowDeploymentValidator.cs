/*
 * Collects every problem that keeps a workflow from being generated and reports success only when
 * the list is empty. It checks the metadata's object name and the states and transitions as a
 * whole. It then checks each transition's target, access right, formulas, payments and calls, and
 * finally the foreign keys. References to other flows are resolved against the related workflows
 * passed in.
 */
namespace Welrodex.App.Model.Validators;

/// <summary>Checks that a workflow is complete enough to generate its contract.</summary>
public class WorkflowDeploymentValidator
{
    private readonly WorkflowMetadata _metadata;
    private readonly Workflow _workflow;
    private readonly IList<Workflow> _related;

    public WorkflowDeploymentValidator(WorkflowMetadata metadata, Workflow workflow, IList<Workflow> related)
    {
        _metadata = metadata;
        _workflow = workflow;
        // A null list counts as no related flows, so every reference to another flow is then
        // reported as missing.
        _related = related ?? new List<Workflow>();
    }

    public bool Validate(out IList<string> errors)
    {
        errors = new List<string>();
        if (string.IsNullOrWhiteSpace(_metadata.Object))
            errors.Add("The object needs a name.");
        if (!_workflow.States.Any())
            errors.Add("Add at least one state.");
        if (!_workflow.Transitions.Any(x => x.FromState == null))
            errors.Add("Add a transition creating new items (one without a from state).");
        // State names are compared trimmed and case-sensitively, so "Open" and "Open " clash, but
        // "Open" and "open" do not.
        foreach (var name in _workflow.States.GroupBy(x => x.Name?.Trim()).Where(x => x.Count() > 1).Select(x => x.Key))
            errors.Add($"The state name '{name}' is used more than once.");
        if (_workflow.States.Any(x => string.IsNullOrWhiteSpace(x.Name)))
            errors.Add("Every state needs a name.");
        // Two transitions clash when their names give the same ToMemberCase form, the same form
        // Identifier uses.
        foreach (var name in _workflow.Transitions.GroupBy(x => x.Name?.ToMemberCase()).Where(x => x.Count() > 1).Select(x => x.Key))
            errors.Add($"The transition name '{name}' is used more than once.");
        foreach (var transition in _workflow.Transitions)
        {
            var label = transition.Name;
            if (string.IsNullOrWhiteSpace(label))
                errors.Add("Every transition needs a name.");
            if (transition.ToState == null)
                errors.Add($"Transition '{label}' needs a target state.");
            if (transition.ToState is ConditionalState conditional &&
                (string.IsNullOrWhiteSpace(conditional.Condition) || conditional.TrueState == null || conditional.FalseState == null))
                errors.Add($"The conditional target of '{label}' needs a condition and both states.");
            // This pattern matches only a RestrictedAccessRight whose Address is null, so an empty
            // string is not caught here.
            if (transition.AccessRight is RestrictedAccessRight { Address: null })
                errors.Add($"Transition '{label}' is restricted: choose the user.");
            if (transition.AccessRight is WorkflowAccessRight access && string.IsNullOrWhiteSpace(access.FlowUrl))
                errors.Add($"Transition '{label}' is restricted to another flow: choose the flow.");
            // Validations and calculations are checked together, and each one needs a target
            // property and a condition.
            if (transition.Validations.Concat(transition.Calculations).Any(x => x.Property == null || string.IsNullOrWhiteSpace(x.Condition)))
                errors.Add($"Transition '{label}' has an empty validation or calculation.");
            foreach (var payment in transition.Payment)
            {
                if (payment.ValueProperty == null || payment.AddressProperty == null)
                    errors.Add($"A payment of '{label}' needs an amount and a recipient.");
                // The payer address is required only when the funds come from an address.
                if (payment.FundsOrigin == PaymentFundsOrigin.Address && payment.FromAddressProperty == null)
                    errors.Add($"A payment of '{label}' needs the address it is paid from.");
            }
            foreach (var rpc in transition.Rpc)
            {
                if (rpc.ExternalWorkflow == null || rpc.ExternalTransition == null)
                    errors.Add($"A call of '{label}' needs a flow and a transition.");
                else if (rpc.ExternalWorkflow.Url != _workflow.Url && _related.All(x => x.Url != rpc.ExternalWorkflow.Url))
                    errors.Add($"The flow '{rpc.ExternalWorkflow.ProjectName}' called by '{label}' cannot be found.");
            }
        }
        // Each foreign key's FlowUrl must match the Url of one of the related flows.
        foreach (var property in _workflow.Properties.OfType<ForeignKeyProperty>().Where(x => _related.All(r => r.Url != x.FlowUrl)))
            errors.Add($"The flow linked by '{property.Name}' cannot be found.");
        return !errors.Any();
    }
}
