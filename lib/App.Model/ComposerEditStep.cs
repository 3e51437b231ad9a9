namespace Welrodex.App.Model;

/// <summary>The steps of the dapp composer, in order.</summary>
public enum ComposerEditStep
{
    DAppDetails,
    Design,
    Pages,
    Share
}
