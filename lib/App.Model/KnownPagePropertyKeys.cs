namespace Welrodex.App.Model;

/// <summary>Names of the constant page parameters.</summary>
public static class KnownPagePropertyKeys
{
    /// <summary>The signed-in user's id.</summary>
    public const string WelrodexUserId = "welrodex_user_id";

    /// <summary>Contract address of a workflow; {0} is the workflow's url.</summary>
    public const string WelrodexContractId = "welrodex_contract_id__{0}";
}
