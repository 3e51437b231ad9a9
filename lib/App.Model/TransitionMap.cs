using Welrodex.Model;

namespace Welrodex.App.Model;

/// <summary>A call of a transition of another flow, its parameters mapped from this one's.</summary>
public class TransitionMap
{
    public Workflow ExternalWorkflow { get; set; }
    public Transition ExternalTransition { get; set; }
    public IList<ParameterMap> Parameters { get; set; } = new List<ParameterMap>();
    /// <summary>Calls only when it holds; none means always.</summary>
    public PropertyCalculation Condition { get; set; }
    public BlockchainKind SelectedBlockchainKind { get; set; }
    public Blockchain SelectedChain { get; set; }
}
