/*
 * Balance and account; an empty account counts as initialized but not logged in, while null counts
 * as neither.
 */
using System.Numerics;

namespace Welrodex.Client.Lib.Data;

public class SessionData
{
    public BigInteger? Balance { get; set; }
    public string Account { get; set; }

    public bool IsLoggedIn()
    {
        return !string.IsNullOrEmpty(Account);
    }

    public bool IsInitialized()
    {
        return Account != null;
    }
}
