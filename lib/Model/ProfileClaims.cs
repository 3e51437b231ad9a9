namespace Welrodex.Model;

/// <summary>What a user may do; paid claims are granted by the service only.</summary>
[Flags]
public enum ProfileClaims
{
    None = 0,
    Developer = 1,
    Subscription = 2,
    Auditor = 4,
    AllowUnlock = 8,
    CompilerService = 16,
    Admin = 32
}
