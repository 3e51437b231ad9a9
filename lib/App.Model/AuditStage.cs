/*
 * Stages of an audit in declared order; each Description gives the text Audit.Status shows through
 * EnumExtensions.GetEnumDescription.
 */
using System.ComponentModel;

namespace Welrodex.App.Model;

public enum AuditStage
{
    [Description("Not paid")] NotPaid,
    [Description("Paid")] Paid,
    [Description("Started")] Started,
    [Description("Completed")] PaidReturnedSuccess,
    [Description("Returned for fixes")] PaidReturnedFailToBuilder,
    [Description("Returned to client for fixes")] PaidReturnedFailToClient
}
