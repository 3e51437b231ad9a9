/*
 * Shows where an account is deployed: a logo for its chain, followed by a tag holding
 * GetDeploymentKindSummary. Without a Deployment it renders nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Shared;

public class DeploymentInfo : ComponentBase
{
    [Parameter] public AccountMetadata? Deployment { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Deployment == null)
            return;

        // A SelectedChain at its type's default value skips the logo. Otherwise the file name is
        // the lower-cased chain name, so a chain printing "Alpha" loads logo_alpha.png.
        if (Deployment.SelectedChain != default)
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "class", "posterNetworkImg");
            builder.AddAttribute(2, "src", "_content/Welrodex.Client.Lib/assets/logo_" + Deployment.SelectedChain.ToString().ToLower() + ".png");
            builder.AddAttribute(3, "alt", "Deployed on " + Deployment.SelectedChain.ToString());
            builder.CloseElement();
        }

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "tag");
        builder.AddContent(6, Deployment.GetDeploymentKindSummary());
        builder.CloseElement();
    }
}
