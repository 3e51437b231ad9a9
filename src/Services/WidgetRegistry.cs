/*
 * Holds a catalogue of widget kinds keyed by string, filled with a fixed set at construction and
 * extendable through Register. Each entry records a display name, the component class's simple
 * name, at most one button and default inputs. GetWidgets returns entries passed through CloneNew
 * and ordered by display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Shared.Widgets;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Services
{
    public class WidgetRegistry
    {
        /// <summary>
        /// Register writes through the indexer, so a repeated key replaces the earlier entry
        /// instead of throwing.
        /// </summary>
        private IDictionary<string, WidgetRegistration> Registry { get; } = new Dictionary<string, WidgetRegistration>();

        /// <summary>
        /// Registers eleven built-in widgets. typeof(...).Name stores the bare class name without
        /// its namespace.
        /// </summary>
        public WidgetRegistry()
        {
            Register("details", "Details", typeof(Details).Name, new WidgetAutoButton() { Title = "Buttons" });
            Register("grid", "Grid", typeof(Grid).Name, new WidgetLoadButton { Title = "Item Click" });
            // bool.ToString produces "True" and "False", so the defaults are stored as those
            // strings.
            Register("list", "List", typeof(List).Name, new WidgetLoadButton { Title = "Item Click" }, new List<WidgetInput>
            {
                new ()
                {
                    Key = "ShowSearch",
                    Value = true.ToString(),
                },
                new ()
                {
                    Key = "ShowHeaderAndFooter",
                    Value = true.ToString(),
                },
                new ()
                {
                    Key = "ShowOnlyMine",
                    Value = false.ToString(),
                },
            });
            Register("cart_small", "Cart", typeof(SmallCart).Name, new WidgetLoadButton { Title = "Click" });
            Register("steps", "Steps", typeof(Steps).Name);
            Register("wizard", "Wizard", typeof(Wizard).Name, new WidgetAutoButton() { Title = "Transitions" });
            Register("banner", "Banner", typeof(Banner).Name, new WidgetLoadButton { Title = "Click" });
            // With a null button the html widget gets an empty button list. Its Content input has
            // no default value.
            Register("html", "HTML", typeof(Html).Name, null, new List<WidgetInput>()
            {
                new ()
                {
                    Key = "Content",
                    IsMultiLine = true,
                },
            });
            Register("button", "Button", typeof(Button).Name, new WidgetAutoButton { Title = "Buttons" });
            Register("web_button", "Web Button", typeof(WebButton).Name, new WidgetLoadButton { Title = "Buttons" });
            Register("blockchain_selector", "Blockchain Selector", typeof(BlockchainSelector).Name, new WidgetLoadButton() { Title = "Buttons" }, new List<WidgetInput>
            {
                new ()
                {
                    // Lists every Blockchain value except None, in enum order, joined by commas.
                    Key = "Chains",
                    Value = string.Join(",", Enum.GetValues<Blockchain>().Where(x => x != Blockchain.None).Select(x => x.ToString())),
                },
                new ()
                {
                    Key = "Kind",
                    Value = BlockchainKind.Testnet.ToString(),
                },
            });
        }

        /// <summary>
        /// A null button becomes an empty list and null inputs become a new empty list. A given
        /// inputs list is stored as passed.
        /// </summary>
        public void Register(string key, string title, string type, WidgetButton button = null, IList<WidgetInput> inputs = null)
        {
            Registry[key] = new WidgetRegistration
            {
                Key = key,
                Name = title,
                Type = type,
                Buttons = button != null ? new List<WidgetButton>() { button } : new List<WidgetButton>(),
                Inputs = inputs ?? new List<WidgetInput>(),
            };
        }

        public IEnumerable<WidgetRegistration> GetWidgets()
        {
            // Deferred query, so each enumeration reflects widgets registered up to that point,
            // sorted by title.
            return Registry.Values.Select(x => x.CloneNew()).OrderBy(x => x.Name);
        }
    }
}
