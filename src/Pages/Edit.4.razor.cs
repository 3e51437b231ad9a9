namespace Welrodex.Client.Lib.Pages
{
    using Microsoft.AspNetCore.Components;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using stt = Welrodex.App.Model;

    partial class Edit
    {
        private async Task UpdateWorkflow()
        {
            _workflowMetadata.SyncToWorkflow(ref workflow);
            await Client.SaveWorkflow(_workflowMetadata);
        }

        private void SetTransitionName(string name, stt.Transition transition)
        {
            transition.Name = name;
        }

        private void SetFromState(ChangeEventArgs e, stt.Transition transition)
        {
            transition.FromState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
        }

        private void SetToState(ChangeEventArgs e, stt.Transition transition)
        {
            transition.ToState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
        }

        private void SetTransitionDescription(string description, stt.Transition transition)
        {
            transition.Description = description;
        }

        private bool IsSelectableProperty(stt.Property x, stt.Transition transition)
        {
            if (x.Name?.ToLower() != "id" && x.Name?.ToLower() != "status")
            {
                return !transition.Properties.Any(p => p.Name == x.Name);
            }
            return false;
        }

        private void RemoveProperty(stt.Transition transition, stt.Property prop)
        {
            transition.Properties.Remove(prop);
        }

        private void AddCalculation(stt.Transition transition)
        {
            transition.Calculations.Add(new());
        }

        private void AddEvent(stt.Transition transition)
        {
            transition.Events.Add(MetadataService.GetEventTypes().First());
        }

        private void AddRpc(stt.Transition transition)
        {
            transition.Rpc.Add(new());
        }

        private void SetTrueState(ChangeEventArgs e, stt.ConditionalState condition)
        {
            condition.TrueState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
        }

        private void SetFalseState(ChangeEventArgs e, stt.ConditionalState condition)
        {
            condition.FalseState = workflow.States.FirstOrDefault(s => s.Name == (string)e.Value);
        }

        private void SetConditionalCondition(stt.ConditionalState condition, string value)
        {
            condition.Condition = value;
        }

        private void SetConditionalName(string name, stt.ConditionalState condition){
            condition.Name = name;
        }

        private void SetValidation(stt.PropertyCalculation validation, string value)
        {
            validation.Property.Name = value;
        }

        private void RemoveValidation(stt.PropertyCalculation validation, stt.Transition transition)
        {
            transition.Validations.Remove(validation);
        }

        private void RemoveCalculation(stt.PropertyCalculation calculation, stt.Transition transition)
        {
            transition.Calculations.Remove(calculation);
        }

        private void SetCalculationProperty(stt.PropertyCalculation calculation, ChangeEventArgs e, List<stt.Property> calculatableProperties)
        {
            calculation.Property = calculatableProperties.FirstOrDefault(s => s.Name == (string)e.Value);
        }

        #region events
        private void RemoveEvent(stt.IssueInvoiceTransitionEvent transitionEvent, stt.Transition transition)
        {
            transition.Events.Remove(transitionEvent);
        }

        private void SetEventArticle(stt.IssueInvoiceTransitionEvent transitionEvent, stt.StringProperty value)
        {
            transitionEvent.Article = value;
        }

        private void SetEventAmount(stt.IssueInvoiceTransitionEvent transitionEvent, stt.StringProperty value)
        {
            transitionEvent.Amount = value;
        }

        private void SetEventCurrency(stt.IssueInvoiceTransitionEvent transitionEvent, stt.StringProperty value)
        {
            transitionEvent.Currency = value;
        }

        private void SetEventFrom(stt.IssueInvoiceTransitionEvent transitionEvent, stt.AddressProperty value)
        {
            transitionEvent.From = value;
        }

        private void SetEventTo(stt.IssueInvoiceTransitionEvent transitionEvent, stt.AddressProperty value)
        {
            transitionEvent.To = value;
        }

        private void SetEventInvoiceId(stt.IssueInvoiceTransitionEvent transitionEvent, stt.IntegerProperty value)
        {
            transitionEvent.InvoiceId = value;
        }
        #endregion events

        #region rpc
        private void RemoveRpc(stt.TransitionMap rpc, stt.Transition transition)
        {
            transition.Rpc.Remove(rpc);
        }

        private bool IsRpcCandidate(stt.Transition x, stt.TransitionMap rpc) =>
            !x.Payment.Any(payment => IsSenderFundedExternalPayment(payment, rpc));

        private bool IsSenderFundedExternalPayment(stt.Payment x, stt.TransitionMap rpc) =>
            x.FundsOrigin == stt.PaymentFundsOrigin.Sender
            && rpc.ExternalWorkflow.Url != ((stt.ContractMetadata)_workflowMetadata).Url;

        private bool IsCompatibleProperty(stt.ParameterMap param, stt.Property p) =>
            param.ExternalParameter.IsCompatibleWith(p);

        private void RemoveRpcCondition(stt.TransitionMap rpc)
        {
            rpc.Condition = null;
        }
        #endregion rpc

        #region Payments
        private void RemovePayment(stt.Transition transition, stt.Payment payment)
        {
            transition.Payment.Remove(payment);
        }

        private void SetPaymentFundsOrigin(stt.Payment payment, stt.PaymentFundsOrigin origin)
        {
            payment.FundsOrigin = origin;
        }
        #endregion Payments

        #region property (access rights)
        private void SetWorkflowAccessRightFlowUrl(stt.WorkflowAccessRight workflowAccessRight, string value)
        {
            workflowAccessRight.FlowUrl = value;
        }

        private async Task UpdateAdministerers(stt.MultipleAddressAccessRight multipleAddressAccessRight, IList<string> list)
        {
            await UpdateMultiAccess(multipleAddressAccessRight, list);
        }
        #endregion
    }
}
