using System.ComponentModel;

namespace Welrodex.App.Model;

/// <summary>Where a page parameter takes its value from.</summary>
public enum PagePropertyType
{
    [Description("Workflow")] Workflow,
    [Description("Querystring")] Querystring,
    [Description("Session")] Session,
    [Description("Wallet address")] WalletAddress,
    [Description("Constant")] Constant,
    [Description("Other property")] Other
}
