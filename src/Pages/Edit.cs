/*
 * Provides the logic behind a Blazor page for editing one workflow's states, transitions,
 * payments, access rights, validations, events and calls into other workflows. OnInitializedAsync
 * loads the workflow metadata by the route Name and checks that the current user owns it. It then
 * deserializes the spec into `workflow` and resolves its related workflows into `related`. Each
 * handler then changes that object graph in place, and UpdateWorkflow syncs the graph back into
 * the metadata and saves it. Saving also sets the metadata EditStep, which decides where the user
 * goes next: back to settings, or on to deployment after validation passes.
 */
using System.Collections;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Welrodex.App.Model.Validators;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Lib;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Pages;

[Authorize]
[Layout(typeof(MainLayout))]
[Route("/edit/{Name}")]
public partial class Edit : ComponentBase
{
    public IList<WorkflowMetadata> _workflowList;
    private string focusElement ;
    /// <summary>
    /// Starts as an empty instance so markup and handlers have an object before loading.
    /// OnInitializedAsync replaces it with the fetched metadata, or sets it to null before throwing
    /// when the fetch or ownership check fails.
    /// </summary>
    private WorkflowMetadata _workflowMetadata = new WorkflowMetadata();
    /// <summary>
    /// Holds the deserialized workflows referenced by `workflow`. Only SetRelated fills it, and the
    /// validator and SetMappedParamProperty read it.
    /// </summary>
    private IList<Workflow> related;
    /// <summary>
    /// The editable model that every handler mutates. It is replaced on load, by the AI prompt
    /// result, and possibly by SyncToWorkflow, which takes it by ref.
    /// </summary>
    private Workflow workflow = new Workflow();
    [Parameter] public string Name { get; set; }
    [Inject] private RightPaneState RightPanel { get; set; }
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private IJSRuntime JsRuntime { get; set; }
    [Inject] private MetadataService MetadataService { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private ServiceClient Client { get; set; }
    [Inject] public AuthenticationStateProvider _authStateProvider { get; set; }
    /// <summary>
    /// Null or empty means the last Validate call found nothing; otherwise it holds the messages
    /// shown by SaveAndDeploy.
    /// </summary>
    private IList<string> _errors;

    /// <summary>
    /// Holds the current state or transition selection. Move and RemoveSelectedTransition read it,
    /// and it is cleared after removals and before the AI panel opens.
    /// </summary>
    private WorkflowBuilder _builder;
    private string _aiPrompt = "";
    private bool _aiOpen;

    private void RunAiCommand()
    {
        // Clears the current selection so no state or transition editor stays open behind the AI
        // panel.
        _builder.SetSelected(null);
        _aiOpen = true;
    }

    private bool Validate()
    {
        // Reset first so errors from an earlier call never survive a successful run.
        _errors = null;
        if (
            !new WorkflowDeploymentValidator(_workflowMetadata, workflow, related).Validate(out var errors))
            _errors = errors;
        // Passes when the validator left no list or an empty one.
        return _errors == null || !_errors.Any();
    }

    protected override async Task OnInitializedAsync()
    {
        // A blank route Name skips loading entirely and navigates back to the details page.
        if (!string.IsNullOrWhiteSpace(Name))
        {
            var authState = await _authStateProvider.Authenticate();
                    
            _workflowMetadata = await Client.GetWorkflowByUrl(Name);
                    
            // Rejects both a missing workflow and one owned by another user. The metadata is
            // cleared before throwing so nothing else works on a workflow the user does not own.
            if (_workflowMetadata == null || authState.UserId != _workflowMetadata.User)
            {
                _workflowMetadata = null;
                throw new Exception("Cannot retrieve workflow!");
            }
            
            // Workflows that have not reached the Design step are sent to OpenWorkflow. Execution
            // still continues below after that call.
            if (_workflowMetadata.EditStep < WorkflowEditStep.Design)
            {
                Navigation.OpenWorkflow(_workflowMetadata);
            }

            // The spec is interpreted together with the stored Features. The related flows are
            // then resolved before the page renders them.
            workflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec, _workflowMetadata.Features);
            await SetRelated();
            // A non-empty AuditedSpec marks the workflow as audited, so the user is warned that
            // editing it voids the audit.
            if (!string.IsNullOrWhiteSpace(_workflowMetadata.AuditedSpec))
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage",
                    "This workflow is audited. Modification to the smart-contract workflow is risky and voids any assurances made by the audit.");
            }
        }
        else
        {
            PreviousPage();
        }

        // Re-renders the page whenever the metadata raises OnUpdate. The subscription is made on
        // both branches of the check above.
        _workflowMetadata.OnUpdate += () => StateHasChanged();
    }

    private async Task SetRelated()
    {
        // Collected into a fresh list so a flow that fails or is missing is simply left out. As a
        // result, `related` can hold fewer entries than GetRelated returns.
        var relatedNew = new List<Workflow>();
        // Each reference is fetched by URL one at a time. A failure is reported to the user and
        // the loop goes on with the next reference.
        foreach (var referencedFlow in workflow.GetRelated())
        {
            try
            {
                var relatedMetadata = await Client.GetWorkflowByUrl(referencedFlow);
                if (relatedMetadata != null)
                    relatedNew.Add(new WorkflowSerializer().Deserialize(relatedMetadata.Spec, relatedMetadata.Features));
                else
                    await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage",
                        "Please reconfigure related flow. Cannot find " + referencedFlow);
            }
            catch (Exception ex)
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
            }
        }

        // The field and the workflow model both receive the same rebuilt list, replacing whatever
        // was there before.
        related = relatedNew.ToList();
        workflow.SetRelated(related);
    }

    private void PreviousPage()
    {
        Navigation.NavigateTo("details/" + _workflowMetadata.Url);
    }

    private void NextPage()
    {
        Navigation.NavigateTo("deploy/" + _workflowMetadata.Url);
    }

    private void AddParameter(ChangeEventArgs e, Transition transition)
    {
        // Candidates exclude "id" and "status" in any letter case, plus any property whose name
        // the transition already has. For example, choosing "Status" or a name already in the list
        // matches nothing, so no parameter is added.
        var selectedProperty = workflow.Properties
            .Where(x => x.Name.ToLower() != "id" && x.Name.ToLower() != "status" &&
                        !transition.Properties.Any(p => p.Name == x.Name)).FirstOrDefault(s => s.Name == (string) e.Value);
        if (selectedProperty != null) transition.Properties.Add(selectedProperty);
    }

    private void SetPaymentAddress(ChangeEventArgs e, Transition transition, Payment payment)
    {
        if (payment == null) return;
        // Looks the chosen name up among the address properties passed through
        // WithWorkflowAndOwnerAddress. A name that matches none sets the address to null.
        payment.AddressProperty = workflow.Properties.OfType<AddressProperty>().WithWorkflowAndOwnerAddress().FirstOrDefault(s => s.Name == (string) e.Value);
    }
    
    private void SetPaymentFromAddress(ChangeEventArgs e, Transition transition, Payment payment)
    {
        if (payment == null) return;
        payment.FromAddressProperty = workflow.Properties.OfType<AddressProperty>().WithWorkflowAndOwnerAddress().FirstOrDefault(s => s.Name == (string) e.Value);
    }

    private void SetPaymentValue(ChangeEventArgs e, Transition transition, Payment payment)
    {
        if (payment == null) return;
        // Only money properties qualify as the payment value. An unmatched name clears it.
        payment.ValueProperty = workflow.Properties.OfType<MoneyProperty>().FirstOrDefault(s => s.Name == (string) e.Value);
    }

    private void SetAccessRightAddress(ChangeEventArgs e, AccessRight accessRight)
    {
        // Only a restricted access right carries an address, so any other kind is left unchanged.
        if (accessRight is not RestrictedAccessRight restrictedAccessRight) return;
        restrictedAccessRight.Address = workflow.Properties.OfType<AddressProperty>().FirstOrDefault(s => s.Name == (string) e.Value);
    }

    private void SetAccessRight(ChangeEventArgs e, Transition transition)
    {
        // Maps the option text to a new access-right object, replacing the old one and any
        // settings it held. Any text not listed, such as "Restricted", produces a
        // RestrictedAccessRight.
        transition.AccessRight = e.Value.ToString() switch
        {
            "Multiple" => new MultipleAddressAccessRight(),
            "Open" => new OpenAccessRight(),
            "Owner" => new OwnerAccessRight(),
            "Other flow" => new WorkflowAccessRight(),
            "Internal" => new InternalAccessRight(),
            _ => new RestrictedAccessRight()
        };
    }

    private void AddValidation(Transition transition)
    {
        // The new validation starts with an unnamed boolean property. SetValidation later writes
        // its Name.
        transition.Validations.Add(new PropertyCalculation {Property = new BooleanProperty()});
    }

    private void AddRpcCondition(TransitionMap transition)
    {
        // Creates a condition with a placeholder boolean named "-", which RemoveRpcCondition can
        // set back to null.
        transition.Condition = new PropertyCalculation {Property = new BooleanProperty {Name = "-"}};
    }

    private void AddPayment(Transition transition)
    {
        transition.Payment.Add(new Payment() );
    }
    
    private void AddAllowance(Transition transition)
    {
        // The SelfCallOnly origin is what IsAllowance uses to list this payment as an allowance
        // rather than a payment.
        transition.Payment.Add(new Payment() {FundsOrigin = PaymentFundsOrigin.SelfCallOnly});
    }
    private void RemoveTransition(Transition transition)
    {
        workflow.Transitions.Remove(transition);
        _builder.SetSelected(null);
    }

    private void RemoveState(State selectedState)
    {
        // Iterates over a copy because removing from the list being enumerated would throw. Every
        // transition that starts at the state or resolves to it through ToState.GetState() is
        // dropped with it.
        foreach (var transition in workflow.Transitions.ToList())
            if (transition.FromState == selectedState || transition.ToState.GetState() == selectedState)
                workflow.Transitions.Remove(transition);
        workflow.States.Remove(selectedState);
        _builder.SetSelected(null);
    }

    private void Move(int move)
    {
        // Works out the target position from the selected state's current index. For example, with
        // states [A, B, C], B selected and move +1, the index becomes 2. Removing B gives [A, C],
        // and inserting at 2 gives [A, C, B].
        var index = workflow.States.IndexOf(_builder.SelectedState) + move;

        // Moving past either end is ignored. For example, A at index 0 with move -1 gives -1, so
        // the list stays as it is.
        if (index == workflow.States.Count || index < 0) return;

        workflow.States.Remove(_builder.SelectedState);
        workflow.States.Insert(index, _builder.SelectedState);
    }

    private void ChangeToConditional(Transition transition)
    {
        var state = transition.ToState;

        // Wraps the existing target as the true branch, so the transition keeps its destination
        // until a false state and condition are set.
        transition.ToState = new ConditionalState
        {
            TrueState = state
        };
    }

    private void ChangeToNonConditional(Transition transition)
    {
        var conditionalState = transition.ToState as ConditionalState;

        // Unwraps back to the true branch, and the false branch and condition are discarded.
        transition.ToState = conditionalState.TrueState;
    }

    private async Task SaveAndEditSettings()
    {
        // Moves the workflow back to the Basics step before saving, so the settings page applies.
        _workflowMetadata.EditStep = WorkflowEditStep.Basics;
        await UpdateWorkflow();
        PreviousPage();
    }

    private async Task SaveAndDeploy()
    {
        // Nothing is saved when validation fails. The errors are joined with HTML line breaks into
        // one message.
        if (!Validate())
        {
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", string.Join("<br/>", _errors));
            return;
        }

        // Marks the workflow for the Audit step, then saves and opens the deploy page.
        _workflowMetadata.EditStep = WorkflowEditStep.Audit;
        await UpdateWorkflow();
        NextPage();
    }

    private async Task Export()
    {
        await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", new WorkflowSerializer().Serialize(workflow), true);
    }

    private async Task Delete()
    {
        // Uses the browser's confirm dialog. Declining stops before any delete request is sent.
        if (!await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure?")) return;
        await Client.DeleteWorkflow(_workflowMetadata, _workflowMetadata.Id);
        Navigation.NavigateTo("/");
    }

    /// <summary>
    /// Set by SetSearchText. Find(TransitionMap) uses it as the URL of the workflow to call.
    /// </summary>
    private string _searchText;

    private async Task Find(TransitionMap transitionMap)
    {
        try
        {
            var externalFlowMetadata = await Client.GetWorkflowByUrl(_searchText);
            if (externalFlowMetadata == null) throw new Exception("Cannot find workflow " + _searchText);
            // The external workflow's spec, blockchain kind and chain are copied onto the call
            // mapping so parameters and transitions can be chosen from it.
            transitionMap.ExternalWorkflow = new WorkflowSerializer().Deserialize(externalFlowMetadata.Spec, externalFlowMetadata.Features);
            transitionMap.SelectedBlockchainKind = externalFlowMetadata.SelectedBlockchainKind;
            transitionMap.SelectedChain = externalFlowMetadata.SelectedChain;
            // Rebuilds `related` after the mapping changes, so later lookups by Url in
            // SetMappedParamProperty can see the workflows referenced now.
            await SetRelated();
        }
        catch (Exception ex)
        {
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
        }
    }

    private async Task Find(WorkflowAccessRight accessRight)
    {
        try
        {
            var externalFlowMetadata = await Client.GetWorkflowByUrl(accessRight.FlowUrl);
            if (externalFlowMetadata == null) throw new Exception("Cannot find workflow " + accessRight.FlowUrl);
            // Replaces the typed value with the Url stored on the found metadata. Lookup errors
            // only produce a message and leave FlowUrl as typed.
            accessRight.FlowUrl = externalFlowMetadata.Url;
        }
        catch (Exception ex)
        {
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
        }
    }

    private void SetExternalTransition(string transitionname, TransitionMap rpc)
    {
        rpc.ExternalTransition = rpc.ExternalWorkflow.Transitions.FirstOrDefault(t => t.Name == transitionname);
        // Parameters are rebuilt from scratch for each newly chosen external transition.
        rpc.Parameters.Clear();
        // An external transition that starts from a state acts on an existing item, so an integer
        // "Id" parameter goes first. For example, a transition with properties Amount and Note
        // yields Id, Amount, Note. A transition with no FromState yields only Amount and Note.
        if (rpc.ExternalTransition.FromState != null)
            rpc.Parameters.Add(new ParameterMap
            {
                ExternalParameter = new IntegerProperty {Name = "Id"}
            });
        foreach (var prop in rpc.ExternalTransition.Properties)
            rpc.Parameters.Add(new ParameterMap
            {
                ExternalParameter = prop
            });
    }

    private void SetMappedParamProperty(ParameterMap param, ChangeEventArgs e)
    {
        // The option value has the form "workflowUrl:propertyName", with an empty URL part meaning
        // this workflow.
        var values = (e.Value as string).Split(":");
        param.WorkflowUrl = string.IsNullOrWhiteSpace(values.First()) ? null : values.First();

        // ":caller" maps the parameter to the caller's address instead of a stored property.
        if (values.Last() == "caller" && string.IsNullOrWhiteSpace(param.WorkflowUrl))
        {
            param.Property = new CallerAddressProperty();
            return;
        }

        // For example, ":Price" is looked up in this workflow, and "flowA:Price" in the related
        // workflow whose Url is "flowA". Single throws unless exactly one related workflow has
        // that Url.
        var mappedWorkflow = string.IsNullOrWhiteSpace(param.WorkflowUrl) ? workflow : related.Single(x => x.Url == param.WorkflowUrl);
        param.Property = mappedWorkflow.FindProperty(values.Last());
    }

    private async Task ProcessAiPrompt()
    {
        await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Please wait...");

        // Declared outside the try so the error message can include the returned spec when
        // applying it fails.
        string resultSpec = string.Empty;
        
        try
        {
            var authState = await AuthenticationStateProvider.Authenticate();
            // Stops only when the state explicitly says the user is not authenticated. A null
            // state compares as not false and goes on.
            if (authState?.IsAuthenticated == false)
                throw new Exception("AI generation requires authentication.");
            
            resultSpec = await Client.RunAiCommand(_aiPrompt, _workflowMetadata, workflow, authState);
            // The returned spec replaces the whole workflow model through the metadata, so the
            // builder then shows the generated version.
            workflow = _workflowMetadata.UpdateFromSpec(resultSpec);
            await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
        }
        catch (Exception ex)
        {
            // The spec is appended only when one came back, which helps show why it could not be
            // applied.
            var specMessage = string.IsNullOrWhiteSpace(resultSpec) ? string.Empty : "\r\nSpec:\r\n" + resultSpec;
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message + specMessage);
        }

    }

    private HelpRelay _helpRelay;

    private async Task ShowHelp(string element, string message, string url = null)
    {
        // Every help bubble on this page opens to the left of its anchor element.
        _helpRelay.Position = HelpRelay.HelpRelayPosition.Left;
        // A "Read more" link is appended only when a non-blank URL is given.
        await _helpRelay.Show(element,
            message + (string.IsNullOrWhiteSpace(url) ? string.Empty : $"<br/><br/><a href='{url}'>Read more...</a>"));
    }

    private async Task UpdateMultiAccess(MultipleAddressAccessRight multipleAddressAccessRight, IList<string> list)
    {
        // Replaces the list instead of merging it. The new list holds the address properties,
        // passed through WithOwnerAddress, whose Name appears among the toggled options, and the
        // null-conditional tolerates null entries.
        multipleAddressAccessRight.Addresses =
            workflow.Properties.OfType<AddressProperty>().WithOwnerAddress().Where(x => list.Contains(x?.Name)).ToList();
    }

    private void RemoveSelectedTransition()
    {
        RemoveTransition(_builder.SelectedTransition);
    }

    private async Task ShowParametersHelp()
    {
        await ShowHelp("parametersHelp",
            "These are the smart contract method (transition) parameters. If the parameter is an item property the given new value will be saved on the item.",
            "https://academy.example/docs/contract_maker/transitions/parameters");
    }

    private async Task ShowAllowanceHelp()
    {
        await ShowHelp("allowanceHelp",
            "An allowance approval can be added - this can be used to set a larger allowance and deduct from it in a rent-type application later in the workflow. Do not add allowance for normal payments (it is done automatically).",
            "https://academy.example/docs/contract_maker/transitions/payments");
    }

    private async Task ShowAccessHelp()
    {
        await ShowHelp("accessHelp",
            "Controls who has rights to execute the smart contract method. Also sets a role if not yet set: for example if your item has an 'Author' role but the 'Author' is not set yet, then whoever executes the transition becomes the items 'Author'.",
            "https://academy.example/docs/contract_maker/transitions/acccess_restrictions");
    }

    private async Task ShowValidationHelp()
    {
        await ShowHelp("validationHelp",
            "Before doing anything, validate the correctness of information. When validation fails, nothing will get saved and error will be returned to the executor. If item properties have a Fk type property you can also reference values from referenced smart contract.",
            "https://academy.example/docs/contract_maker/transitions/validation");
    }

    private void OnValidationsChanged()
    {
        StateHasChanged();
    }

    private async Task ShowConditionHelp()
    {
        await ShowHelp("conditionHelp",
            "Use for branching purposes. If a condition is true the transition executes normally, but if it is false an alternative state will be set for the item. For example if condition is set to 'Stock == 0' the next state will be 'Out of stock', otherwise 'Active'.",
            "https://academy.example/docs/contract_maker/transitions/conditions");
    }

    private async Task ShowCalculationsHelp()
    {
        await ShowHelp("calculationsHelp",
            "Use all kinds of formulas to set values of properties here. For example Stock = Stock - 1 will reduce Stock by one. If there exists a Fk type property, another smart contracts properties can be used in the formula.",
            "https://academy.example/docs/contract_maker/transitions/calculations");
    }

    private void OnCalculationsChanged()
    {
        StateHasChanged();
    }

    private async Task ShowEventsHelp()
    {
        await ShowHelp("eventsHelp",
            "Additional optional events to fire during smart contract execution.",
            "https://academy.example/docs/contract_maker/transitions/events");
    }

    private async Task ShowCallHelp()
    {
        await ShowHelp("callHelp",
            "Compose groups of interdependent workflows by calling workflow methods of other workflows. Use it to initiate sub-processes in other departments, related workflows or partner workflows. ",
            "https://academy.example/docs/contract_maker/transitions/calling_other_flows");
    }

    private void SetSearchText(string value)
    {
        _searchText = value;
    }

    private void OnCallChanged()
    {
        StateHasChanged();
    }

    private async Task ShowPaymentHelp()
    {
        await ShowHelp("paymentHelp",
            "Payments are token transfers. Transfer can be made from workflows address or from callers address. If token (ERC20) is used for payment, an automatic allowance call is executed. A separate allowance-only call can be added by adding a payment with mode 'Approve allowance' - this can be used to set a larger allowance and deduct from it in a rent-type application later in the workflow.",
            "https://academy.example/docs/contract_maker/transitions/payments");
    }

    private async Task UpdateWorkflow()
    {
        // Syncs the edited model into the metadata before saving, because the save call receives
        // only the metadata.
        _workflowMetadata.SyncToWorkflow(ref workflow);
        await Client.SaveWorkflow(_workflowMetadata);
    }

    private void SetTransitionName(string name, Transition transition)
    {
        transition.Name = name;
    }

    private void SetFromState(ChangeEventArgs e, Transition transition)
    {
        transition.FromState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
    }

    private void SetToState(ChangeEventArgs e, Transition transition)
    {
        transition.ToState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
    }

    private void SetTransitionDescription(string description, Transition transition)
    {
        transition.Description = description;
    }

    private bool IsSelectableProperty(Property property, Transition transition)
    {
        // "id" and "status" are never offered, in any letter case. Everything else is offered only
        // if the transition has no parameter with that name yet.
        if (property.Name?.ToLower() != "id" && property.Name?.ToLower() != "status")
        {
            return !transition.Properties.Any(p => p.Name == property.Name);
        }
        return false;
    }

    private void RemoveProperty(Transition transition, Property prop)
    {
        transition.Properties.Remove(prop);
    }

    private void AddCalculation(Transition transition)
    {
        transition.Calculations.Add(new());
    }

    private void AddEvent(Transition transition)
    {
        // New events start as the first type MetadataService returns, and an empty type list would
        // make First throw.
        transition.Events.Add(MetadataService.GetEventTypes().First());
    }

    private void AddRpc(Transition transition)
    {
        transition.Rpc.Add(new());
    }

    private void SetTrueState(ChangeEventArgs e, ConditionalState condition)
    {
        condition.TrueState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
    }

    private void SetFalseState(ChangeEventArgs e, ConditionalState condition)
    {
        condition.FalseState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
    }

    private void SetConditionalCondition(ConditionalState condition, string value)
    {
        condition.Condition = value;
    }

    private void SetConditionalName(string name, ConditionalState condition){
        condition.Name = name;
    }

    private void SetValidation(PropertyCalculation validation, string value)
    {
        validation.Property.Name = value;
    }

    private void RemoveValidation(PropertyCalculation validation, Transition transition)
    {
        transition.Validations.Remove(validation);
    }

    private void RemoveCalculation(PropertyCalculation calculation, Transition transition)
    {
        transition.Calculations.Remove(calculation);
    }

    private void SetCalculationProperty(PropertyCalculation calculation, ChangeEventArgs e, List<Property> calculatableProperties)
    {
        // The chosen name is resolved only within the list the caller passes in. A name outside it
        // sets the calculation's property to null.
        calculation.Property = calculatableProperties.FirstOrDefault(s => s.Name == (string)e.Value);
    }

    #region events
    private void RemoveEvent(IssueInvoiceTransitionEvent transitionEvent, Transition transition)
    {
        transition.Events.Remove(transitionEvent);
    }

    private void SetEventArticle(IssueInvoiceTransitionEvent transitionEvent, StringProperty value)
    {
        transitionEvent.Article = value;
    }

    private void SetEventAmount(IssueInvoiceTransitionEvent transitionEvent, StringProperty value)
    {
        transitionEvent.Amount = value;
    }

    private void SetEventCurrency(IssueInvoiceTransitionEvent transitionEvent, StringProperty value)
    {
        transitionEvent.Currency = value;
    }

    private void SetEventFrom(IssueInvoiceTransitionEvent transitionEvent, AddressProperty value)
    {
        transitionEvent.From = value;
    }

    private void SetEventTo(IssueInvoiceTransitionEvent transitionEvent, AddressProperty value)
    {
        transitionEvent.To = value;
    }

    private void SetEventInvoiceId(IssueInvoiceTransitionEvent transitionEvent, IntegerProperty value)
    {
        transitionEvent.InvoiceId = value;
    }
    #endregion events

    #region rpc
    private void RemoveRpc(TransitionMap rpc, Transition transition)
    {
        transition.Rpc.Remove(rpc);
    }

    /// <summary>
    /// A call is offered only when no payment on the transition is funded by the sender and bound
    /// to another workflow. For example, a payment with origin In plus a call to a flow with a
    /// different Url hides that call, while the same payment with a call back into this workflow
    /// does not.
    /// </summary>
    private bool IsRpcCandidate(Transition transition, TransitionMap rpc) =>
        !transition.Payment.Any(payment => IsSenderFundedExternalPayment(payment, rpc));

    /// <summary>
    /// Compares the call target's Url with this workflow's own Url to decide whether the call
    /// leaves the workflow.
    /// </summary>
    private bool IsSenderFundedExternalPayment(Payment payment, TransitionMap rpc) =>
        payment.FundsOrigin == PaymentFundsOrigin.In
        && rpc.ExternalWorkflow.Url != _workflowMetadata.Url;

    /// <summary>
    /// Whether a local property can feed an external parameter is decided by the external
    /// parameter's own IsCompatibleWith.
    /// </summary>
    private bool IsCompatibleProperty(ParameterMap param, Property property) =>
        param.ExternalParameter.IsCompatibleWith(property);

    private void RemoveRpcCondition(TransitionMap rpc)
    {
        rpc.Condition = null;
    }
    #endregion rpc

    #region Payments
    private void RemovePayment(Transition transition, Payment payment)
    {
        transition.Payment.Remove(payment);
    }

    private void SetPaymentFundsOrigin(Payment payment, PaymentFundsOrigin origin)
    {
        payment.FundsOrigin = origin;
    }
    #endregion Payments

    #region property (access rights)
    private void SetWorkflowAccessRightFlowUrl(WorkflowAccessRight workflowAccessRight, string value)
    {
        workflowAccessRight.FlowUrl = value;
    }

    private async Task UpdateAdministerers(MultipleAddressAccessRight multipleAddressAccessRight, IList<string> list)
    {
        await UpdateMultiAccess(multipleAddressAccessRight, list);
    }
    #endregion

    #region editor predicates
    // An allowance is a payment added by AddAllowance (self call only); the others are payments.
    private bool IsAllowance(Payment payment) => payment.FundsOrigin == PaymentFundsOrigin.SelfCallOnly;

    private bool IsPayment(Payment payment) => !IsAllowance(payment);

    /// <summary>
    /// SelfCallOnly is kept out of the choices, so only AddAllowance creates allowances.
    /// </summary>
    private bool IsSelectableFundsOrigin(PaymentFundsOrigin origin) => origin != PaymentFundsOrigin.SelfCallOnly;

    // A transient address is not stored, so it cannot restrict access.
    private bool IsRestrictableAddress(AddressProperty address) => !address.Transient;

    // UpdateMultiAccess matches the toggled options on Name.
    private string GetAddressOptionName(AddressProperty address) => address?.Name;

    /// <summary>
    /// Selections and options use the same Name, so the selected state and toggled options line up.
    /// </summary>
    private string GetAddressSelectionName(AddressProperty address) => GetAddressOptionName(address);

    /// <summary>
    /// Applies the same case-insensitive "id" and "status" exclusion as IsSelectableProperty, but
    /// does not check the transition's parameters.
    /// </summary>
    private bool IsCalculatable(Property property) =>
        property.Name?.ToLower() != "id" && property.Name?.ToLower() != "status";

    /// <summary>
    /// Shows the property name followed by the description attached to its Type enum value.
    /// </summary>
    private string DescribeParameter(Property property) =>
        property.Name + " " + Welrodex.Model.Helpers.EnumExtensions.GetEnumDescription(property.Type);
    #endregion
}
