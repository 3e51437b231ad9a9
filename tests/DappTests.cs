/*
 * xUnit and bUnit tests that drive the Compose page to build, publish and delete a group of
 * deployed workflows, and render the Dapp page inside ThemedMainLayout to check what a user of
 * that group sees. Each test takes a context and js from the shared AppFixture and saves its data
 * through that context's ServiceClient. It then renders components and checks results read back
 * from the server, the NavigationManager or js.CallsTo. SaveDeployed, SaveDapp and OpenDapp are
 * the shared setup steps. UI steps sit inside Ui.Retry, WaitForAssertion or Eventually because the
 * renders reach the server asynchronously.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Model;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>E1 (compose a dapp at /compose), E2 (publish and delete it) and E3 (use it at /dapp).</summary>
public class DappTests : IClassFixture<AppFixture>
{
    /// <summary>
    /// Because of IClassFixture, xUnit builds one AppFixture and hands the same instance to every
    /// test in this class, so each test uses its own context name to keep its data apart.
    /// </summary>
    private readonly AppFixture _app;
    public DappTests(AppFixture app)
    {
        // The wait timeout is set in the constructor, so it is in place before each test starts.
        // The property is static on BunitContext, so the value also holds for waits outside this
        // class.
        _app = app;
        // A dapp page loads in several rounds (group, wallet, items), each reaching the in-process server.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(15);
    }

    /// <summary>A deployed copy of one of the gallery's examples, saved by the user.</summary>
    private static async Task<WorkflowMetadata> SaveDeployed(BunitContext ctx, string example)
    {
        // The client comes from the test's own context, so the workflow is saved under whatever
        // identity that context was created with.
        var client = ctx.Services.GetRequiredService<ServiceClient>();
        // The example is looked up by its gallery url. The null-forgiving Spec access below throws
        // if that url is not found, instead of producing a half-built workflow.
        var seed = await client.GetWorkflowByUrl(example);
        var metadata = new WorkflowMetadata();
        // The spec is deserialized against the new metadata's Features, so the workflow and the
        // metadata it is synced into share one feature set.
        var workflow = new WorkflowSerializer().Deserialize(seed!.Spec, metadata.Features);
        // One word, so that the url can be named in an open-page condition ("{car1a2b3c4d__id} == '1'").
        workflow.ProjectName = workflow.ObjectName + metadata.Id[..8];
        // This runs after the rename, so what the metadata takes from the workflow already carries
        // the Id suffix.
        metadata.SyncFromWorkflow(ref workflow);
        metadata.SelectedChain = Blockchain.Polygon;
        metadata.SelectedBlockchainKind = BlockchainKind.Testnet;
        // The last digit is the example name's length mod 10. For example, "car-rental" (10) gives
        // a final 0 and "art-marketplace" (15) gives 5, so the two examples get different testnet
        // addresses.
        metadata.SetAddress(BlockchainKind.Testnet, "0x00000000000000000000000000000000000000d" + example.Length % 10);
        metadata.IsDeployed = true;
        await client.SaveWorkflow(metadata);
        return metadata;
    }

    /// <summary>
    /// Types a workflow url into the name box and presses the include button, then returns the same
    /// page so calls can be nested. Nesting adds urls in call order, and that order is what the
    /// saved group's Urls list is later compared against.
    /// </summary>
    private static async Task<IRenderedComponent<Compose>> Include(IRenderedComponent<Compose> page, string url)
    {
        await Ui.Retry(() => page.Find("input[placeholder='Workflow name']").ChangeAsync(url));
        await Ui.Retry(() => page.Find(".col-7 .createnew-textbtn1").ClickAsync());
        return page;
    }

    [Fact]
    public async Task E1_ComposeIncludesWorkflowsSetsThemeAndLogoAndLaysOutPagesWithWidgetsTasksAndParameters()
    {
        // js is used here only through CallsTo, which returns argument arrays for a named
        // JavaScript function.
        var (ctx, js) = await _app.NewContext("composer");
        var rental = await SaveDeployed(ctx, "car-rental");
        var art = await SaveDeployed(ctx, "art-marketplace");
        // The group url is derived from this name. For example, "Shop ab12cd" becomes
        // "shop-ab12cd" through the ToLower and Replace call used when reading it back.
        var name = "Shop " + rental.Id[..6];

        // Rendered without a Name, so the composer starts a new group at its first step.
        var page = ctx.Render<Compose>();
        page.WaitForAssertion(() => page.Find("input[type=text]").Change(name));
        // rental is included before art, which fixes the expected Urls order { rental.Url, art.Url
        // }.
        await Include(await Include(page, rental.Url), art.Url);
        // Waiting for the second project's name to show confirms both includes took effect before
        // the step is advanced.
        page.WaitForAssertion(() => Assert.Contains(art.Project, page.Markup));
        await Ui.Retry(() => page.Find(".createnew-textbtn3").ClickAsync());

        // Picks the third colour button. Index 2 throws if fewer than three are rendered, so the
        // wait keeps retrying until they are.
        page.WaitForAssertion(() => page.FindAll("button.btnColor")[2].Click());
        await Ui.Retry(() => page.Find("input[type=color]").ChangeAsync("#ff0000"));
        await Ui.Retry(() => page.Find(".modal-footer .btn-primary").ClickAsync());
        // A three-byte file is enough; only the returned image source is checked, not its content.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "logo.png", null, "image/png"));
        // The uploaded logo must come back as a src starting with "bafy", the same prefix later
        // required of the saved group's Logo.
        page.WaitForAssertion(() => Assert.Contains("bafy", page.Find("img.uploadImage").GetAttribute("src")));
        await Ui.Retry(() => page.Find(".createnew-textbtn3").ClickAsync());

        // Two pages; the first gets a Button running "Create" that opens the second, and a session parameter.
        page.WaitForAssertion(() => page.Find("img.addOnStateLine").Click());
        // Each addOnStateLine click adds a page whose name is then typed, so "Cars" is created
        // before "Car" and keeps index 0.
        await Ui.Retry(() => page.Find("#pageName").InputAsync("Cars"));
        await Ui.Retry(() => page.Find("img.addOnStateLine").ClickAsync());
        await Ui.Retry(() => page.Find("#pageName").InputAsync("Car"));
        // Selects "Cars" so the widget, task and parameter that follow attach to the first page.
        await Ui.Retry(() => page.FindAll(".stateCell .likeAButton").First(x => x.TextContent == "Cars").ClickAsync());
        await Ui.Retry(() => page.Find("div[data-bs-target='#addWidgetModal']").ClickAsync());
        await Ui.Retry(() => page.FindAll("#addWidgetModal .likeAButton").First(x => x.TextContent.Trim() == "Button").ClickAsync());
        // The first #stateSection select picks the workflow; the styled select after it offers
        // that workflow's transitions, from which "Create" is chosen.
        await Ui.Retry(() => page.Find("#stateSection select").ChangeAsync(rental.Url));
        await Ui.Retry(() => page.Find("#stateSection select[style]").ChangeAsync("Create"));
        await Ui.Retry(() => page.Find("a[data-bs-target='#addTaskModal']").ClickAsync());
        await Ui.Retry(() => page.FindAll("#addTaskModal button").First(x => x.TextContent == "Open page").ClickAsync());
        // Last() targets the select added by the Open page task, which names the target page
        // "Car".
        await Ui.Retry(() => page.FindAll("#stateSection select").Last().ChangeAsync("Car"));
        await Ui.Retry(() => page.FindAll("#editParametersModal button").First(x => x.TextContent == "Add").ClickAsync());
        // Last() targets the parameter row the Add click just created rather than any existing
        // row.
        await Ui.Retry(() => page.FindAll("#editParametersModal input[placeholder='Parameter name']").Last().ChangeAsync("shopper"));
        await Ui.Retry(() => page.FindAll("#editParametersModal .col-2 select").Last().ChangeAsync(nameof(PagePropertyType.Session)));
        await Ui.Retry(() => page.Find(".createnew-textbtn3").ClickAsync());
        page.WaitForAssertion(() => Assert.Contains("DApp successfully deployed!", page.Markup));

        // The url is rebuilt from the name the same way the composer derives it. The
        // null-forgiving operator makes a missing group fail on the asserts below.
        var saved = (await ctx.Services.GetRequiredService<ServiceClient>().GetGroupByUrl(name.ToLower().Replace(' ', '-')))!;
        Assert.Equal(new[] { rental.Url, art.Url }, saved.Urls);
        Assert.Equal("#ff0000", saved.PrimaryColor);
        Assert.StartsWith("bafy", saved.Logo);
        Assert.Equal(new[] { "Cars", "Car" }, saved.Pages.Select(x => x.Title));
        // Single() fails the test unless the first page holds exactly one widget, the Button added
        // above.
        var button = saved.Pages[0].GetWidgets().Single();
        Assert.Equal("Create", button.GetGroupTransitions().Single().Transition.Name);
        // Assert.Same requires the task's Page to be the very object at Pages[1], not an equal
        // copy, after the group is read back.
        Assert.Same(saved.Pages[1], button.GetGroupTransitions().Single().Tasks.OfType<OpenPageTask>().Single().Page);
        Assert.Contains(saved.Pages[0].PropertyInitialization, x => x.Name == "shopper" && x.Type == PagePropertyType.Session);
        Assert.True(saved.IsDeployed);
    }

    [Fact]
    public async Task E1_AWorkflowWithNoChainKeepsTheChainTakenFromAnEarlierOne()
    {
        var (ctx, _) = await _app.NewContext("composer-chains");
        var client = ctx.Services.GetRequiredService<ServiceClient>();
        // After SaveDeployed, this copy is re-saved with NEAR as its chain.
        var near = await SaveDeployed(ctx, "car-rental");
        near.SelectedChain = Blockchain.NEAR;
        await client.SaveWorkflow(near);
        var unset = await SaveDeployed(ctx, "art-marketplace"); // Polygon, the default: no chain chosen
        var name = "Chains " + near.Id[..6];

        var page = ctx.Render<Compose>();
        page.WaitForAssertion(() => page.Find("input[type=text]").Change(name));
        // The NEAR workflow is included first, so its chain is the one the composer has already
        // taken when the chainless one is added.
        await Include(await Include(page, near.Url), unset.Url);
        page.WaitForAssertion(() => Assert.Contains(unset.Project, page.Markup));
        await Ui.Retry(() => page.Find(".createnew-textbtn3").ClickAsync());
        // Read straight after the click: the group saved on advancing must already carry NEAR
        // rather than Polygon.
        Assert.Equal(Blockchain.NEAR, (await client.GetGroupByUrl(name.ToLower().Replace(' ', '-')))!.SelectedChain);
    }

    [Fact]
    public async Task E1_AnEmptyNameATakenUrlAndAnUnknownWorkflowAreRefused()
    {
        var (other, _) = await _app.NewContext("composer-other");
        // A group saved from a second context takes the url "taken-shop", so the name typed later
        // collides with it.
        await other.Services.GetRequiredService<ServiceClient>().SaveGroup(new WorkflowGroupMetadata { Name = "Taken shop" });
        var (ctx, js) = await _app.NewContext("composer2");

        var page = ctx.Render<Compose>();
        // The name box is still empty here, so advancing must be refused with the invalid-name
        // message.
        page.WaitForAssertion(() => page.Find(".createnew-textbtn3").Click());
        page.WaitForAssertion(() => Assert.Contains(js.CallsTo("MyLib.ShowMessage"), a => (string)a[0]! == "Invalid project name"));
        await Ui.Retry(() => page.Find("input[type=text]").ChangeAsync("Taken shop"));
        await Ui.Retry(() => page.Find(".createnew-textbtn3").ClickAsync());
        // The same name as the other context's group must be refused as a url clash.
        page.WaitForAssertion(() => Assert.Contains(js.CallsTo("MyLib.ShowMessage"), a => (string)a[0]! == "Url needs to be unique"));
        await Include(page, "no-such-flow");
        page.WaitForAssertion(() => Assert.Contains(js.CallsTo("MyLib.ShowMessage"), a => (string)a[0]! == "Cannot find workflow no-such-flow"));
        // After all three refusals the composer must still be on its first step.
        Assert.Contains("Insert details", page.Markup);
    }

    [Fact]
    public async Task E2_PublishingOpensTheDappAndDeletingRemovesIt()
    {
        var (ctx, js) = await _app.NewContext("publisher");
        var client = ctx.Services.GetRequiredService<ServiceClient>();
        var rental = await SaveDeployed(ctx, "car-rental");
        // EditStep Share makes the composer open this group directly at the publish step.
        var group = new WorkflowGroupMetadata { Name = "Rentals " + rental.Id[..6], EditStep = ComposerEditStep.Share, Urls = { rental.Url } };
        await client.SaveGroup(group);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();

        // Passing the group url as Name loads the saved group instead of starting a new one.
        var page = ctx.Render<Compose>(p => p.Add(x => x.Name, group.Url));
        page.WaitForAssertion(() => Assert.Contains("DApp successfully deployed!", page.Markup));
        await Ui.Retry(() => page.Find(".createnew-textbtn3").ClickAsync());
        // Publishing navigates to /dapp/{url} and marks the group deployed on the server.
        page.WaitForAssertion(() => Assert.EndsWith("dapp/" + group.Url, nav.Uri));
        Assert.True((await client.GetGroupByUrl(group.Url))!.IsDeployed);

        // The confirm handler returns true, so the delete confirmation is accepted.
        js.Handle("confirm", _ => true);
        await Ui.Retry(() => page.FindAll(".createnew-textbtn2").First(x => x.TextContent.Contains("Delete")).ClickAsync());
        // After deleting, the app returns to the site root and the group can no longer be fetched.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", nav.Uri));
        Assert.Null(await client.GetGroupByUrl(group.Url));
    }

    /// <summary>"Cars" lists the cars (a click opens "Car"); "Car" shows the car and a "Rent" button opening "Cars" when the condition holds.</summary>
    private static async Task<WorkflowGroupMetadata> SaveDapp(BunitContext ctx, WorkflowMetadata rental, string condition)
    {
        // The widget list is materialised once so Place can search it for each widget type.
        var registry = ctx.Services.GetRequiredService<WidgetRegistry>().GetWidgets().ToList();
        var cars = new Page { Title = "Cars", Children = { new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row } } };
        var car = new Page { Title = "Car", Children = { new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row } } };
        // Puts a widget of the given type, bound to the rental workflow, into the page's first
        // child. The cast requires that child to be a WidgetRepeaterLayoutItem, as both pages here
        // are built.
        WidgetLayoutItem Place(Page page, string type)
        {
            var widget = new WidgetLayoutItem { Widget = registry.First(x => x.Type == type), WorkflowUrl = rental.Url };
            ((WidgetRepeaterLayoutItem)page.Children[0]).Children.Add(widget);
            return widget;
        }
        // Single() requires the List widget to have exactly one load button; its transition gains
        // the task that opens "Car" when a row is clicked.
        Place(cars, "List").Widget.Buttons.OfType<WidgetLoadButton>().Single().GroupTransition.Tasks.Add(new OpenPageTask { Page = car });
        Place(car, "Details");
        // The Rent transition's OpenPageTask carries the condition, so the "Cars" page opens only
        // when the expression holds for the current page.
        Place(car, "Button").Widget.Buttons.OfType<WidgetAutoButton>().Single().GroupTransitions.Add(new GroupTransition
        {
            TransitionName = "Rent", Label = "Rent", Tasks = { new OpenPageTask { Page = cars, Expression = condition } }
        });
        // Both pages are saved in one group, so each OpenPageTask refers to a page inside the same
        // group.
        var group = new WorkflowGroupMetadata
        {
            Name = "Cars " + rental.Id[..6], IsDeployed = true, PrimaryColor = "#123456", Urls = { rental.Url }, Pages = { cars, car }
        };
        await ctx.Services.GetRequiredService<ServiceClient>().SaveGroup(group);
        return group;
    }

    /// <summary>
    /// Stubs UpdateAvailableDetector and renders the Dapp component as the layout's Body, so the
    /// themed styles wrap the page. A null page is passed through as is; tests that omit it expect
    /// the group's first page.
    /// </summary>
    private static IRenderedComponent<ThemedMainLayout> OpenDapp(BunitContext ctx, string name, string? page = null)
    {
        ctx.ComponentFactories.AddStub<Welrodex.Lib.Shared.UpdateAvailableDetector>();
        // The fragment's sequence numbers 0, 1 and 2 are the fixed positions Blazor's render tree
        // builder needs for the component and its two attributes.
        return ctx.Render<ThemedMainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b =>
        {
            b.OpenComponent<Dapp>(0);
            b.AddAttribute(1, nameof(Dapp.Name), name);
            b.AddAttribute(2, nameof(Dapp.Page), page);
            b.CloseComponent();
        })));
    }

    [Fact]
    public async Task E3_DappConnectsListsItemsOpensDetailsAndItsButtonRunsATransitionAndOpensTheOtherPage()
    {
        var (ctx, js) = await _app.NewContext("dapp-user");
        var rental = await SaveDeployed(ctx, "car-rental");
        // The condition compares the "{url__id}" page value with '1', so it holds for the car with
        // id 1.
        var group = await SaveDapp(ctx, rental, "{" + rental.Url + "__id} == '1'");
        FakeChain(js);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();

        var layout = OpenDapp(ctx, group.Url);
        // PrimaryColor "#123456" must reach the layout's style block as the primary500 CSS
        // variable.
        layout.WaitForAssertion(() => Assert.Contains("--dl-color-primary-primary500: #123456", layout.Find("style").TextContent));
        layout.WaitForAssertion(() => layout.Find(".datagrid tbody tr").Click());
        // Clicking the first row opens "car" with the row's id carried in the query as
        // {url}__id=1.
        await Eventually(() => Assert.EndsWith($"dapp/{group.Url}/car?{rental.Url}__id=1", nav.Uri));

        // The "car" page is rendered again explicitly at that page name, and the query set by
        // navigation supplies the id.
        var item = OpenDapp(ctx, group.Url, "car");
        item.WaitForAssertion(() => item.FindAll("button#btn_rent").Last().Click());
        // With id 1 the condition holds, so Rent opens "cars" and the query is kept on the new
        // url.
        item.WaitForAssertion(() => Assert.EndsWith($"dapp/{group.Url}/cars?{rental.Url}__id=1", nav.Uri));
        // The transition must reach the chain as a call whose fourth argument is "rent" and whose
        // seventh is "1", the id from the query.
        Assert.Contains(js.CallsTo("MyLib.RunMethodEthereum"), a => a[3]!.ToString() == "rent" && a[6]!.ToString() == "1");

        // The Navi's "Add item" tab hides the page; "Browse" shows it again.
        await Ui.Retry(() => item.FindAll(".navi li").First(x => x.TextContent.Contains("Add item")).ClickAsync());
        // Once the Navi's "Add item" tab is chosen, no Rent button is left in the markup.
        Assert.Empty(item.FindAll("button#btn_rent"));
    }

    [Fact]
    public async Task E3_AWebHookTaskIsCalledAndItsPageOpenedWhenAPageParameterHasNoValue()
    {
        var (ctx, _) = await _app.NewContext("dapp-user8");
        var next = new Page { Title = "Next" };
        var group = new WorkflowGroupMetadata { Name = "Hooks", Pages = { next } };
        // {car} and {note} in the url are filled from the page parameters, and the OpenPageTask
        // runs after the webhook task.
        var transition = new GroupTransition { Tasks = { new WebHookTask { Url = AppFixture.Endpoint + "standin/webhook/e3?car={car}&note={note}" }, new OpenPageTask { Page = next } } };
        // With car "7" and note null, the url's query becomes "?car=7&note=": a null parameter
        // yields an empty value rather than stopping the task.
        var page = new PageContext { Group = group, Parameters = { ["car"] = "7", ["note"] = null } };

        // The continuation is called on DappService directly, without rendering, with an empty
        // WidgetLayoutItem.
        await ctx.Services.GetRequiredService<DappService>().RunMethodContinuation(page, transition, 0, new WidgetLayoutItem());
        // Navigation to the "Next" page must follow the webhook task even though one parameter had
        // no value.
        Assert.EndsWith($"dapp/{group.Url}/{next.Url}", ctx.Services.GetRequiredService<NavigationManager>().Uri);
        // The lock on Store.Lock is taken before reading Webhooks, which the server side of the
        // fixture fills.
        lock (_app.Store.Lock) Assert.Contains(_app.Store.Webhooks, w => w.Path == "e3" && w.Query == "?car=7&note=");
    }

    [Fact]
    public async Task E3_DetailsAndWizardCreateAnItemWithTheValuesTypedIn()
    {
        var (ctx, js) = await _app.NewContext("dapp-user3");
        var rental = await SaveDeployed(ctx, "car-rental");
        var registry = ctx.Services.GetRequiredService<WidgetRegistry>().GetWidgets().ToList();
        var widgets = new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row };
        foreach (var type in new[] { "Details", "Wizard" })
        {
            var widget = new WidgetLayoutItem { Widget = registry.First(x => x.Type == type), WorkflowUrl = rental.Url };
            // Each widget's single auto button gets a Create transition, so both render a
            // #btn_create button.
            widget.Widget.Buttons.OfType<WidgetAutoButton>().Single().GroupTransitions.Add(new GroupTransition { TransitionName = "Create", Label = "Create" });
            widgets.Children.Add(widget);
        }
        var group = new WorkflowGroupMetadata { Name = "New cars " + rental.Id[..6], IsDeployed = true, Urls = { rental.Url }, Pages = { new Page { Title = "New", Children = { widgets } } } };
        await ctx.Services.GetRequiredService<ServiceClient>().SaveGroup(group);
        FakeChain(js);

        var layout = OpenDapp(ctx, group.Url);
        // Every lookup is scoped to one widget component, so the identical Price inputs and
        // #btn_create buttons of Details and Wizard are not confused.
        async Task Create<TWidget>(string price) where TWidget : IComponent
        {
            layout.WaitForAssertion(() => layout.FindComponent<TWidget>().Find("#btn_create"));
            await Ui.Retry(() => layout.FindComponent<TWidget>().Find("input[placeholder='Price']").ChangeAsync(price));
            await Ui.Retry(() => layout.FindComponent<TWidget>().Find("#btn_create").ClickAsync());
        }
        // Details runs first, so its price is the first create call expected below.
        await Create<Welrodex.Client.Lib.Shared.Widgets.Details>("8.5");
        await Create<Welrodex.Client.Lib.Shared.Widgets.Wizard>("9.25");
        // Typed prices are scaled by 10^18: 8.5 becomes 8500000000000000000 and 9.25 becomes
        // 9250000000000000000, each sent under "price" with a bignumber_ prefix in the argument
        // dictionary.
        await Eventually(() => Assert.Equal(new[] { "bignumber_8500000000000000000", "bignumber_9250000000000000000" },
            js.CallsTo("MyLib.RunMethodEthereum").Where(a => a[3]!.ToString() == "create").Select(a => ((IDictionary<string, object>)a[4]!)["price"])));
    }

    [Fact]
    public async Task E3_AListWithAStateFilterChosenInTheComposerShowsTheItemsInThatState()
    {
        var (ctx, js) = await _app.NewContext("dapp-user4");
        var rental = await SaveDeployed(ctx, "car-rental");
        // A bare List with no state filter; the filter is chosen in the composer below.
        var list = new WidgetLayoutItem { Widget = ctx.Services.GetRequiredService<WidgetRegistry>().GetWidgets().First(x => x.Type == "List"), WorkflowUrl = rental.Url };
        var group = new WorkflowGroupMetadata
        {
            Name = "Free cars " + rental.Id[..6], EditStep = ComposerEditStep.Pages, Urls = { rental.Url },
            Pages = { new Page { Title = "Cars", Children = { new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row, Children = { list } } } } }
        };
        var client = ctx.Services.GetRequiredService<ServiceClient>();
        await client.SaveGroup(group);

        var compose = ctx.Render<Compose>(p => p.Add(x => x.Name, group.Url));
        compose.WaitForAssertion(() => compose.FindAll(".stateCell .likeAButton").First(x => x.TextContent == "Cars").Click());
        await Ui.Retry(() => compose.Find(".widgetContent").ClickAsync());
        // Ticking "Available" in the List's multiselect sets its state filter, and the button text
        // then shows the choice.
        await Ui.Retry(() => compose.FindAll(".multiselect li label").First(x => x.TextContent.Trim() == "Available").QuerySelector("input")!.ChangeAsync(true));
        compose.WaitForAssertion(() => Assert.Contains("Available", compose.Find(".multiselect button").TextContent));
        await Ui.Retry(() => compose.Find(".createnew-textbtn3").ClickAsync());
        compose.WaitForAssertion(() => Assert.Contains("DApp successfully deployed!", compose.Markup));

        // Three Available cars (status 0) and a rented one (status 1).
        FakeChain(js);
        // Items get ids 1 to 4 from their positions; statuses 0, 1, 0, 0 make id 2 the only rented
        // car.
        var items = new[] { 0, 1, 0, 0 }.Select((status, i) => new Dictionary<string, object> { ["id"] = i + 1, ["status"] = status, ["owner"] = "0xa11ce" }).ToList();
        // The handler returns the items whose id is at least the fourth argument, serialized as
        // JSON. A request starting at "1" gets all four, so the count seen depends on the filter
        // alone.
        js.Handle("MyLib.GetPageEthereum", a => new { items = System.Text.Json.JsonSerializer.Serialize(items.Where(x => (int)x["id"] >= int.Parse(a[3]!.ToString()!))) });
        var saved = (await client.GetGroupByUrl(group.Url))!;
        // The group the composer wrote is re-read and saved with IsDeployed set before it is
        // opened at /dapp.
        saved.IsDeployed = true;
        await client.SaveGroup(saved);
        var layout = OpenDapp(ctx, group.Url);
        // Only the three status-0 cars may appear; the rented car with id 2 must be filtered out.
        layout.WaitForAssertion(() => Assert.Equal(3, layout.FindAll(".datagrid tbody tr").Count));
    }

    [Fact]
    public async Task E3_AChainSelectorListsTheChosenChainsItemsOnAPageWithoutAnIslandParameter()
    {
        var (ctx, js) = await _app.NewContext("dapp-user5");
        var rental = await SaveDeployed(ctx, "car-rental"); // on Polygon only
        var registry = ctx.Services.GetRequiredService<WidgetRegistry>().GetWidgets().ToList();
        var cars = new Page { Title = "Cars" };
        // The selector's load button gets a task opening "cars", so choosing a chain reloads the
        // same page.
        var selector = new WidgetLayoutItem { Widget = registry.First(x => x.Type == "BlockchainSelector"), WorkflowUrl = rental.Url };
        selector.Widget.Buttons.OfType<WidgetLoadButton>().Single().GroupTransition.Tasks.Add(new OpenPageTask { Page = cars });
        var list = new WidgetLayoutItem { Widget = registry.First(x => x.Type == "List"), WorkflowUrl = rental.Url };
        // The selector and the List sit together on the one page, which starts with no island
        // parameter.
        cars.Children.Add(new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row, Children = { selector, list } });
        var group = new WorkflowGroupMetadata { Name = "Chains " + rental.Id[..6], IsDeployed = true, Urls = { rental.Url }, Pages = { cars } };
        await ctx.Services.GetRequiredService<ServiceClient>().SaveGroup(group);
        FakeChain(js);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();

        // The List asks the chosen chain for its items: none on Redbelly, where the workflow has no address.
        foreach (var chain in new[] { "Redbelly", "Polygon" })
        {
            var layout = OpenDapp(ctx, group.Url, "cars");
            // Each chain's choice is made from a fresh render of "cars" before any island is set
            // by this iteration.
            await Ui.Retry(() => layout.Find($"img[alt='Choose {chain}']").ClickAsync());
            await Eventually(() => Assert.EndsWith($"dapp/{group.Url}/cars?island={chain}Testnet", nav.Uri));
            // Rendering again after navigation lets the List load with the island now in the url.
            OpenDapp(ctx, group.Url, "cars");
            // Last() takes the latest GetPageEthereum call; Polygon comes second, so its check
            // cannot be met by the Redbelly call.
            await Eventually(() => Assert.Equal($"{chain}Testnet", ((Welrodex.Model.Services.Network)js.CallsTo("MyLib.GetPageEthereum").Last()[0]!).Island));
        }
    }

    [Fact]
    public async Task E3_AnOpenPageTaskWhoseConditionDoesNotHoldStaysOnThePage()
    {
        var (ctx, js) = await _app.NewContext("dapp-user2");
        var rental = await SaveDeployed(ctx, "car-rental");
        // The condition wants id 2, but the url below carries id 1, so the page-opening task must
        // not fire.
        var group = await SaveDapp(ctx, rental, "{" + rental.Url + "__id} == '2'");
        FakeChain(js);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // Navigating first puts __id=1 into the query before the "car" page renders.
        nav.NavigateTo($"dapp/{group.Url}/car?{rental.Url}__id=1");

        var item = OpenDapp(ctx, group.Url, "car");
        item.WaitForAssertion(() => item.FindAll("button#btn_rent").Last().Click());
        // The Rent transition itself still runs on the chain even though the condition fails.
        item.WaitForAssertion(() => Assert.Contains(js.CallsTo("MyLib.RunMethodEthereum"), a => a[3]!.ToString() == "rent"));
        Assert.EndsWith($"dapp/{group.Url}/car?{rental.Url}__id=1", nav.Uri);
    }

    [Fact]
    public async Task E3_AButtonWhoseWalletSignInIsDeclinedEndsItsSpinnerAndRunsNothing()
    {
        var (ctx, js) = await _app.NewContext("dapp-user6");
        var rental = await SaveDeployed(ctx, "car-rental");
        var button = new WidgetLayoutItem { Widget = ctx.Services.GetRequiredService<WidgetRegistry>().GetWidgets().First(x => x.Type == "Button"), WorkflowUrl = rental.Url };
        // Create has no other tasks, so the button's only effect would be the chain call checked
        // below.
        button.Widget.Buttons.OfType<WidgetAutoButton>().Single().GroupTransitions.Add(new GroupTransition { TransitionName = "Create", Label = "Create" });
        var page = new Page { Title = "New", Children = { new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row, Children = { button } } } };
        var group = new WorkflowGroupMetadata { Name = "Declined " + rental.Id[..6], IsDeployed = true, Urls = { rental.Url }, Pages = { page } };
        await ctx.Services.GetRequiredService<ServiceClient>().SaveGroup(group);
        FakeChain(js);
        // ConnectWallet answers with an error object, so the wallet sign-in is refused.
        js.Handle("MyLib.ConnectWallet", _ => new { error = "The user rejected the request." });

        var layout = OpenDapp(ctx, group.Url);
        layout.WaitForAssertion(() => layout.Find("button#btn_create").Click());
        // The wait needs a HideSpinner call with false as its second argument once the sign-in
        // fails.
        layout.WaitForAssertion(() => Assert.Contains(js.CallsTo("MyLib.HideSpinner"), a => a[1] is false));
        // No chain method may run after the refused sign-in.
        Assert.Empty(js.CallsTo("MyLib.RunMethodEthereum"));
    }

    [Fact]
    public async Task E3_AnHtmlWidgetShowsTheUserIdConstantWhenTheParentHandsTheDappOver()
    {
        var (ctx, js) = await _app.NewContext("dapp-user7");
        var rental = await SaveDeployed(ctx, "car-rental");
        var html = new WidgetLayoutItem { Widget = ctx.Services.GetRequiredService<WidgetRegistry>().GetWidgets().First(x => x.Type == "Html") };
        // The Html widget's single input holds a paragraph whose text is the user-id key in
        // braces, to be replaced with the page value.
        html.Widget.Inputs.Single().Value = "<p id=\"user\">{" + KnownPagePropertyKeys.WelrodexUserId + "}</p>";
        var page = new Page { Title = "Me", Children = { new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row, Children = { html } } } };
        // Declaring the key as a Constant page property is what allows a value handed in by the
        // host to fill it.
        page.PropertyInitialization.Add(new PageProperty { Name = KnownPagePropertyKeys.WelrodexUserId, Type = PagePropertyType.Constant });
        var client = ctx.Services.GetRequiredService<ServiceClient>();
        var group = new WorkflowGroupMetadata { Name = "Me " + rental.Id[..6], IsDeployed = true, Urls = { rental.Url }, Pages = { page } };
        await client.SaveGroup(group);
        FakeChain(js);
        // Authenticate supplies the user id the rendered paragraph must show.
        var userId = (await ctx.Services.GetRequiredService<AuthenticationStateProvider>().Authenticate()).UserId;

        // The group is read back from the server, so DappHost is given the stored copy rather than
        // the object built above.
        var loaded = await client.GetGroupByUrl(group.Url);
        ctx.ComponentFactories.AddStub<Welrodex.Lib.Shared.UpdateAvailableDetector>();
        var layout = ctx.Render<ThemedMainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b =>
        {
            // DappHost receives both the url and the loaded group, unlike OpenDapp, which passes
            // only names.
            b.OpenComponent<DappHost>(0);
            b.AddAttribute(1, nameof(DappHost.Name), group.Url);
            b.AddAttribute(2, nameof(DappHost.Group), loaded);
            b.CloseComponent();
        })));
        // The placeholder must be replaced by the authenticated user's id exactly, with no other
        // text in the paragraph.
        layout.WaitForAssertion(() => Assert.Equal(userId, layout.Find("p#user").TextContent));
    }
}
