namespace Welrodex.App.Model.Extension;

/// <summary>Pages import this namespace (Details); nothing in it is used yet.</summary>
public static class ExtensionNamespace
{
}
