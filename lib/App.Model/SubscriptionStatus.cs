/*
 * Two subscription states, with Free being the default value (0).
 */
namespace Welrodex.App.Model;

public enum SubscriptionStatus
{
    Free,
    Active
}
