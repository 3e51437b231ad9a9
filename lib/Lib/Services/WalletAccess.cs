namespace Welrodex.Lib.Services;

/// <summary>What a wallet may do, in increasing order.</summary>
public enum WalletAccess
{
    None,
    ReadAccess,
    ReadWriteAccess
}
