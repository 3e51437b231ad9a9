namespace Welrodex.Model;

/// <summary>Lower-cased, the name is what the JavaScript login receives and what "CachedAdapter" stores.</summary>
public enum LoginMethod
{
    Email,
    Google,
    Metamask,
    UsernamePassword,
}
