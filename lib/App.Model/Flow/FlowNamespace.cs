namespace Welrodex.App.Model.Flow;

/// <summary>Pages import this namespace (Deploy); nothing in it is used yet.</summary>
public static class FlowNamespace
{
}
