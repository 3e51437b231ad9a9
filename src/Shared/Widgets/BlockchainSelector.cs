/*
 * Renders a row of clickable logos, one per blockchain listed in the widget's inputs, and on a
 * click hands the chosen chain to the DappService continuation. The chain list and kind are parsed
 * in Initialize, which the base class reaches only once the layout item has a workflow and the
 * wallet is initialized, so until then the render tree stays empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;
using Welrodex.App.Model;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Shared.Widgets
{
    public class BlockchainSelector : PageWidgetBase
    {
        private IList<Blockchain> _chains;
        private BlockchainKind _kind;
        
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing is rendered until Initialize has parsed the inputs.
            if (_chains == null)
            {
                return;
            }
            
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "row");
            foreach (var chain in _chains)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "col");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "btnSecondary btnSmall");
                __builder.OpenElement(6, "img");
                __builder.AddAttribute(7, "class", "posterNetworkImg likeAButton");
                // Each iteration's chain is captured by its own lambda, so every logo selects its
                // own chain.
                __builder.AddAttribute(8, "onclick",EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async() => await Select(chain)));
                __builder.AddAttribute(9, "src", "_content/Welrodex.Client.Lib/assets/logo_" + chain.ToString().ToLower() + ".png");
                __builder.AddAttribute(10, "alt", "Choose " + chain.ToString());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        
        protected override async Task Initialize(WorkflowItem item)
        {
            await base.Initialize(item);

            // The "Chains" input is a comma-separated list whose entries are trimmed and parsed as
            // Blockchain names, so " A, B " yields A and B; a missing key or unknown name throws.
            _chains = LayoutItem.Widget.Inputs.First(x => x.Key == "Chains").Value.Split(",")
                .Select(x => x.Trim()).Select(System.Enum.Parse<Blockchain>).ToList();
            _kind = System.Enum.Parse<BlockchainKind>(LayoutItem.Widget.Inputs.First(x => x.Key == "Kind").Value);
        }

        private async Task Select(Blockchain chain)
        {
            // Passes the first group transition, or null if there is none, plus an "island" value
            // of the chain name followed by the kind name.
            await DappService.RunMethodContinuation(PageContext, LayoutItem.GetGroupTransitions().FirstOrDefault(), 
                Id, LayoutItem, ("island", $"{chain}{_kind}"));
        }
    }
}
