/*
 * Immutable records describe pane contents; both variants derive from one empty base, so one value
 * can hold either.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Shared;

public record RightPaneEditContext;

public record WorkflowRightPaneEditContext(Workflow Workflow, IList<Workflow> RelatedFlows, Transition Transition) : RightPaneEditContext;

/// <summary>
/// Transfers and minting run through caller-supplied callbacks, each completing with a bool.
/// </summary>
public record TokenRightPaneEditContext(ContractMetadata Token, Func<MoneyProperty, AddressProperty, Task<bool>> ExecuteTransfer, Func<MoneyProperty, Task<bool>> Mint) : RightPaneEditContext;
