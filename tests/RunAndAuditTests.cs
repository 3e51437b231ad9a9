/*
 * Tests the Run and Review pages against workflows built from the gallery's "car-rental" spec and
 * saved as deployed on a Polygon testnet address. SaveDeployedWorkflow takes an optional edit to
 * the deserialized workflow, which it applies before syncing and saving. FakeChain and js.Handle
 * script the blockchain calls, and assertions read their recorded arguments. The D9 test also
 * saves an auditor profile and orders an audit through Review, which runs the payment redirect and
 * comes back unpaid.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Model;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>D7 (run a deployed workflow at /flow) and D9 (order an audit at /audit).</summary>
public class RunAndAuditTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;
    public RunAndAuditTests(AppFixture app)
    {
        _app = app;
        // DefaultWaitTimeout is static, so this 30-second wait applies to every bUnit wait in the
        // process once any test of this class has been constructed.
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(30); // the wallet connects and the chain answers asynchronously
    }

    /// <summary>A deployed copy of the gallery's car rental (Create → Available, Rent → Rented ...), saved by the user.</summary>
    private static async Task<WorkflowMetadata> SaveDeployedWorkflow(BunitContext ctx, Action<Workflow>? change = null)
    {
        var client = ctx.Services.GetRequiredService<ServiceClient>();
        // The gallery's car rental is the seed, so every workflow here has its Create and Rent
        // transitions and its Price property.
        var seed = await client.GetWorkflowByUrl("car-rental");
        var metadata = new WorkflowMetadata();
        // The spec is deserialized with the new metadata's Features, so the Workflow matches the
        // metadata it will be synced into.
        var workflow = new WorkflowSerializer().Deserialize(seed!.Spec, metadata.Features);
        // Taking the first 8 characters of the new Id keeps each saved project name distinct.
        workflow.ProjectName = "Rental " + metadata.Id[..8];
        // The caller's edit runs before SyncFromWorkflow, so the edited workflow is the one that
        // gets saved.
        change?.Invoke(workflow);
        metadata.SyncFromWorkflow(ref workflow);
        metadata.SelectedChain = Blockchain.Polygon;
        metadata.SelectedBlockchainKind = BlockchainKind.Testnet;
        metadata.SetAddress(BlockchainKind.Testnet, "0x00000000000000000000000000000000000000c1");
        // The chain, kind, address and IsDeployed flag together make the Run and Review pages
        // treat the workflow as deployed.
        metadata.IsDeployed = true;
        await client.SaveWorkflow(metadata);
        return metadata;
    }

    [Fact]
    public async Task D7_RunPageListsItemsCreatesOneAndRunsTheNextTransitionOnAnItem()
    {
        var (ctx, js) = await _app.NewContext("runner");
        // Create is paid its price in the chain's own currency, sent as the call's value.
        var metadata = await SaveDeployedWorkflow(ctx, w => w.Transitions.First(t => t.Name == "Create").Payment.Add(
            new Payment { FundsOrigin = PaymentFundsOrigin.In, ValueProperty = (MoneyProperty)w.Properties.First(p => p.Name == "Price") }));
        FakeChain(js);

        // With only Url set, Run shows the item list and the create form; the Id parameter
        // switches it to a single item.
        var list = ctx.Render<Run>(p => p.Add(x => x.Url, metadata.Url));
        list.WaitForAssertion(() => Assert.Contains("#1", list.Markup));
        await Ui.Retry(() => list.Find("input[placeholder='Price']").ChangeAsync("2"));
        await list.InvokeAsync(() => list.Find("#btn_create").Click());
        list.WaitForAssertion(() => Assert.Contains("#2", list.Markup));
        // Arguments 3 and 5 of the call are the method and the value: the entered price 2, scaled
        // by 10^18, becomes 2000000000000000000.
        Assert.Contains(js.CallsTo("MyLib.RunMethodEthereum"), a => a[3]!.ToString() == "create" && a[5]?.ToString() == "2000000000000000000");

        var item = ctx.Render<Run>(p => p.Add(x => x.Url, metadata.Url).Add(x => x.Id, 1));
        item.WaitForAssertion(() => item.Find("#btn_rent"));
        // A single item shows only the transitions open from its state, so Create is absent.
        Assert.Empty(item.FindAll("#btn_create"));
        await item.InvokeAsync(() => item.Find("#btn_rent").Click());
        item.WaitForAssertion(() => Assert.Contains("Rented", item.Find(".stateCell.currentState").TextContent));
        // After Rent, argument 6 of the call is the item id "1", and the item now shows Rented.
        Assert.Contains(js.CallsTo("MyLib.RunMethodEthereum"), a => a[3]!.ToString() == "rent" && a[6]!.ToString() == "1");
        Assert.Contains("History", item.Markup);
    }

    [Fact]
    public async Task D7_AnItemShowsItsPriceAndDeadlineAsEntered()
    {
        var (ctx, js) = await _app.NewContext("runner3");
        var metadata = await SaveDeployedWorkflow(ctx);
        FakeChain(js);
        // What the contract stores for a price of 12.5 (18 decimals) and a deadline (unix seconds).
        js.Handle("MyLib.LoadEthereum", _ => new { item = "{\"id\":1,\"status\":0,\"owner\":\"0xa11ce\",\"price\":12500000000000000000,\"deadline\":1798713000}" });

        var item = ctx.Render<Run>(p => p.Add(x => x.Url, metadata.Url).Add(x => x.Id, 1));
        // The stored price is shown scaled back to 12.5, not as the raw stored integer.
        item.WaitForAssertion(() => Assert.Contains("12.5", item.FindAll("p").Single(x => x.TextContent.StartsWith("Price:")).TextContent));
        // The deadline is shown in local time in the yyyy-MM-ddTHH:mm format, so the expected text
        // is built with that same conversion.
        Assert.Contains(DateTimeOffset.FromUnixTimeSeconds(1798713000).ToLocalTime().ToString("yyyy-MM-ddTHH:mm"), item.FindAll("p").Single(x => x.TextContent.StartsWith("Deadline:")).TextContent);
        Assert.DoesNotContain("12500000000000000000", item.Markup);
    }

    [Fact]
    public async Task D7_UnknownWorkflowAndAFailedTransitionAreReported()
    {
        var (ctx, js) = await _app.NewContext("runner2");
        // A second context for the same user renders the pages for the unknown URL apart from the
        // item test.
        var (unknownCtx, _) = await _app.NewContext("runner2");
        var unknown = unknownCtx.Render<Run>(p => p.Add(x => x.Url, "no-such-workflow"));
        unknown.WaitForAssertion(() => Assert.Contains("Cannot retrieve workflow!", unknown.Markup));
        // Review reports an unknown workflow with the same message as Run.
        var unknownAudit = unknownCtx.Render<Review>(p => p.Add(x => x.Url, "no-such-workflow"));
        unknownAudit.WaitForAssertion(() => Assert.Contains("Cannot retrieve workflow!", unknownAudit.Markup));

        // Rent's parameters (tenant, deadline) are left empty: the contract refuses, the item stays where it was.
        var metadata = await SaveDeployedWorkflow(ctx);
        // FakeChain is given an error text here, so the Rent call fails with it.
        FakeChain(js, "execution reverted: missing parameters");
        var item = ctx.Render<Run>(p => p.Add(x => x.Url, metadata.Url).Add(x => x.Id, 1));
        item.WaitForAssertion(() => item.Find("#btn_rent"));
        await item.InvokeAsync(() => item.Find("#btn_rent").Click());
        item.WaitForAssertion(() => Assert.Contains(js.CallsTo("MyLib.HideSpinner"),
            a => a[0]!.ToString()!.Contains("missing parameters") && (bool)a[1]! == false));
        Assert.Contains("Available", item.Find(".stateCell.currentState").TextContent);
    }

    [Fact]
    public async Task D9_AuditPageListsAnAuditorOrdersThroughThePaymentAndComesBackNotPaid()
    {
        // "auditor" has the Auditor role by the stand-in server's settings.
        var (auditorCtx, _) = await _app.NewContext("auditor");
        await auditorCtx.Services.GetRequiredService<ServiceClient>().SaveAuditor(new Auditor
        {
            Name = "Careful Audits", QueueHours = 8, DurationHours = 16,
            AddOns = { new AuditItem { Name = "Formal proof", Cost = 100 } }
        });

        var (ctx, js) = await _app.NewContext("orderer");
        var metadata = await SaveDeployedWorkflow(ctx);
        var page = ctx.Render<Review>(p => p.Add(x => x.Url, metadata.Url));
        // Review lists the saved auditor by name, which also shows that the auditor's profile has
        // loaded.
        page.WaitForAssertion(() => Assert.Contains("Careful Audits", page.Markup));

        // Ordered without an auditor: asked to choose one, nothing is prepared.
        await page.InvokeAsync(() => page.Find(".createnew-textbtn1").Click());
        Assert.Contains(js.CallsTo("MyLib.ShowMessage"), a => a[0]!.ToString() == "Please select an auditor");

        // Selecting the auditor brings up its scope details, including "Lines of code", before the
        // order is placed again.
        await page.InvokeAsync(() => page.Find(".auditor").Click());
        page.WaitForAssertion(() => Assert.Contains("Lines of code", page.Markup));
        await page.InvokeAsync(() => page.Find(".createnew-textbtn1").Click());
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        // Placing the order navigates away with a sessionId in the URI.
        page.WaitForAssertion(() => Assert.Contains("sessionId=", nav.Uri));

        // The payment stand-in takes nothing and leads back with the session.
        nav.NavigateTo(nav.GetUriWithQueryParameter("sessionId", nav.Uri.Split("sessionId=")[1]));
        var back = ctx.Render<Review>(p => p.Add(x => x.Url, metadata.Url));
        // A fresh Review reads the session's audit and shows that it is still not paid.
        back.WaitForAssertion(() => Assert.Contains("Status: Not paid", back.Markup));
        Assert.Contains("Careful Audits", back.Markup);
        Assert.Contains("Lines of code", back.Markup); // the ordered audit keeps the scope it was priced on
    }
}
