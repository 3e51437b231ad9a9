/*
 * Checks the Profile page and the subscription pop-ups in bUnit contexts from the shared
 * AppFixture. Each test clicks buttons and fills inputs, then checks three things: the rendered
 * markup, the JS interop calls the fake runtime records, and the server's Store read directly.
 * When a test needs an account state that the UI cannot reach, it writes that state into Store
 * under Store.Lock; the server works on the same Store. OrderedAudit sets up an audit between an
 * auditor and an owner, and the G6 tests then move it through its stages and check which party may
 * change what.
 */
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.App.Model;
using Welrodex.App.Model.Services.Records;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Shared;
using Welrodex.Model;
using Welrodex.Model.Exceptions;
using Welrodex.StandIn.Server;
using Welrodex.Tests.Support;
using static Welrodex.Tests.Support.Ui;
using Xunit;

namespace Welrodex.Tests;

/// <summary>Jobs G1–G6: the profile page, gasless switch, API keys, auditor profile, payments and audits.</summary>
public class ProfileTests : IClassFixture<AppFixture>
{
    /// <summary>
    /// xUnit makes one AppFixture for the whole class, so the Store persists from test to test;
    /// this is why most tests sign in under a name from Unique.
    /// </summary>
    private readonly AppFixture _app;
    public ProfileTests(AppFixture app) => _app = app;

    /// <summary>
    /// The server reads and writes the same Store, so every direct access below happens inside lock
    /// (Store.Lock).
    /// </summary>
    private Store Store => _app.Store;

    [Fact]
    public async Task G1_FreeUserSeesPlanAndCreditsAndUpgradeOpensThePricingModal()
    {
        // The context is signed in as a fresh user; js records each interop call for CallsTo and
        // lets a test script answers with Handle.
        var (ctx, js) = await _app.NewContext(Unique("free"));
        // The pop-up is rendered in the same context as the page, so it receives the subscribe
        // request raised by the page's Upgrade button.
        var popUp = ctx.Render<FiatSubscriptionPopUp>();
        var page = Open<Profile>(ctx, "Upgrade now");
        Assert.Contains("Free", page.Markup);
        Assert.Contains("AI credits: 10/mo", page.Find("#subscription").TextContent);
        Assert.Contains("Workflow credits: 5", page.Find("#subscription").TextContent);

        // The pop-up listens to the subscribe handler once it has loaded the credits; until then a click does nothing.
        await Eventually(() =>
        {
            Button(page, "Upgrade now").Click();
            // ShowSubscribe is recorded only once a click has reached the loaded pop-up, so this
            // assertion ends the retries.
            Assert.NotEmpty(js.CallsTo("MyLib.ShowSubscribe"));
        });
        // Only the prefix of the iframe source is asserted, so the value of baseUrl itself is not
        // pinned.
        Assert.StartsWith(FiatSubscriptionPopUp.PricingUrl + "/pricingembed?baseUrl=", popUp.Find("#pricingiframe").GetAttribute("src"));
    }

    [Fact]
    public async Task G1_TheTokensTabHasItsPaneListingMyTokens()
    {
        var (ctx, _) = await _app.NewContext(Unique("tokens"));
        // The token is saved through the service before rendering, so the Tokens pane has an entry
        // to load.
        await ctx.Services.GetRequiredService<ServiceClient>().SaveToken(new TokenMetadata { Object = "Profile Coin", Symbol = "PRC" });
        var page = Open<Profile>(ctx, "Upgrade now");
        // Bootstrap switches to the pane named by the tab's data-bs-target, so this attribute has
        // to match the pane's id "#tokens".
        Assert.Equal("#tokens", page.Find("#tokens-tab").GetAttribute("data-bs-target"));
        // Tokens appear only after an asynchronous load, so the test waits for them instead of
        // asserting on the first render.
        page.WaitForAssertion(() => Assert.Contains("Profile Coin", page.Find("#tokens").TextContent));
    }

    [Fact]
    public async Task G2_PaidUserTurnsGaslessTransactionsOffAndOn()
    {
        var name = Unique("paid");
        var (ctx, js) = await _app.NewContext(name);
        lock (Store.Lock)
        {
            // Users are keyed by "standin|" plus the sign-in name, the same key the signed-in
            // context resolves to.
            var profile = Store.Users["standin|" + name].Profile;
            // The profile is changed before the page renders, so the first load already sees an
            // active Pro plan that ends 30 days from now.
            profile["SubscriptionStatus"] = (int)SubscriptionStatus.Active;
            profile["PlanName"] = "Pro";
            profile["PlanExpiry"] = DateTimeOffset.UtcNow.AddDays(30);
        }
        var page = Open<Profile>(ctx, "Turn OFF gasless transactions");
        Assert.Contains("Plan: Pro", page.Markup);

        // ClickAsync(new()) sends empty mouse event arguments, and the test awaits the handler.
        await Button(page, "Turn OFF gasless transactions").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Disabled", page.Find("#subscription").TextContent));
        // After turning gasless off, the server profile holds AaDisabled as true; the UI text
        // alone does not prove that.
        lock (Store.Lock) Assert.True(Store.Users["standin|" + name].Profile.Bool("AaDisabled"));
        await Button(page, "Turn ON gasless transactions").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Enabled", page.Find("#subscription").TextContent));
        // These are the first arguments of the UpdateAa calls in call order: false after turning
        // off, then true after turning back on.
        Assert.Equal(new object?[] { false, true }, js.CallsTo("MyLib.UpdateAa").Select(a => a[0]));
    }

    [Fact]
    public async Task G3_ApiKeyIsGeneratedListedCopiedAndRevokedOnlyWhenConfirmed()
    {
        var (ctx, js) = await _app.NewContext(Unique("keys"));
        var page = Open<Profile>(ctx, "Generate new API key");
        await Button(page, "Generate new API key").ClickAsync(new());
        page.WaitForAssertion(() => page.Find("#api input[type=text]"));
        var key = page.Find("#api input[type=text]").GetAttribute("value")!;
        // The list shows only the first 10 characters of the key followed by "...", while the text
        // input holds the whole key.
        Assert.Contains(key[..10] + "...", page.Find("#api").TextContent);

        await Button(page, "Copy to clipboard").ClickAsync(new());
        // The clipboard receives the full key, not the shortened one, and only one write happens.
        Assert.Equal(key, js.CallsTo("navigator.clipboard.writeText").Single()[0]);
        Assert.Contains("Copied to clipboard!", page.Markup);

        // Declined: nothing is revoked.
        js.Handle("confirm", _ => false);
        await Button(page, "Revoke key").ClickAsync(new());
        Assert.Contains(key[..10] + "...", page.Find("#api").TextContent);
        // The server still holds exactly one key, so the refusal was kept on the server and not
        // just in the view.
        Assert.Single(await ctx.Services.GetRequiredService<ServiceClient>().GetApiKeys(null));

        js.Handle("confirm", _ => true);
        await Button(page, "Revoke key").ClickAsync(new());
        page.WaitForAssertion(() => Assert.DoesNotContain("Revoke key", page.Markup));
        // The input that held the new key is also gone, not only the revoke button.
        Assert.Empty(page.FindAll("#api input[type=text]"));
        Assert.Empty(await ctx.Services.GetRequiredService<ServiceClient>().GetApiKeys(null));
    }

    [Fact]
    public async Task G4_AuditorSavesAProfileWithLogoAndVerifiedWalletAndEmptyRequiredFieldsAreRefused()
    {
        // The "auditor" account has the Auditor role by the server's settings, so the Auditor tab
        // and its form are available.
        var (ctx, js) = await _app.NewContext("auditor");
        // The wallet connection is scripted to succeed with a fixed account and no error.
        js.Handle("MyLib.ConnectWallet", _ => new { error = (string?)null, account = "0x00000000000000000000000000000000000a0d17" });
        // The scripted signature is "0xs1gn:" followed by a[1], the message the page asks to sign,
        // so the check on the saved signature reveals that message.
        js.Handle("MyLib.GetVerifiedAccountEthereum", a => new { account = "0x00000000000000000000000000000000000a0d17", signature = "0xs1gn:" + a[1] });
        var client = ctx.Services.GetRequiredService<ServiceClient>();
        var page = Open<Profile>(ctx, "Auditor");
        await page.Find("#profile-tab").ClickAsync(new());
        // The Save button exists only once the profile tab's form has rendered.
        page.WaitForAssertion(() => Button(page, "Save profile"));

        // Empty required fields: messages, and nothing is sent.
        await Button(page, "Save profile").ClickAsync(new());
        Assert.Contains("The Name field is required.", page.Markup);
        Assert.Contains("The Logo field is required.", page.Markup);
        // If no "Saving..." spinner appears, the save never got past form validation.
        Assert.DoesNotContain(js.CallsTo("MyLib.ShowSpinner"), a => (string?)a[0] == "Saving...");
        // The server still has no auditor name, so nothing was stored.
        Assert.Null((await client.GetAuditor(null)).Name);

        // Each input is looked up again inside Ui.Retry, so an element replaced by a re-render
        // between Find and ChangeAsync is found afresh.
        await Ui.Retry(() => page.Find("input[placeholder^='Your display name']").ChangeAsync("Careful Audits"));
        await Ui.Retry(() => page.Find("input[placeholder='Your short description']").ChangeAsync("Audits with care"));
        await Ui.Retry(() => page.Find("input[placeholder^='GitHub profile']").ChangeAsync("careful"));
        await Ui.Retry(() => page.Find("input[placeholder^='Your website']").ChangeAsync("https://careful.example"));
        // The number inputs in #profile are filled by their position: 12, 8 and 16.
        foreach (var (value, i) in new[] { "12", "8", "16" }.Select((v, i) => (v, i)))
            await page.FindAll("#profile input[type=number]")[i].ChangeAsync(value);
        await Button(page, "Set blockchain wallet address").ClickAsync(new());
        // The set-address button disappears once the wallet has been connected and verified.
        page.WaitForAssertion(() => Assert.DoesNotContain("Set blockchain wallet address", page.Markup));
        // A small file named logo.png with type image/png goes through the page's first InputFile;
        // the preview image then shows the upload was accepted.
        page.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 137, 80, 78, 71 }, "logo.png", null, "image/png"));
        page.WaitForAssertion(() => Assert.Single(page.FindAll("#profile img.uploadImage")));
        await Button(page, "+ Add new add-on").ClickAsync(new());
        await Ui.Retry(() => page.Find(".addonrow input[type=text]").ChangeAsync("Formal proof"));

        await Button(page, "Save profile").ClickAsync(new());
        // Reading the auditor back from the server checks what was actually stored, not what the
        // form shows.
        var saved = await client.GetAuditor(null);
        Assert.Equal("Careful Audits", saved.Name);
        Assert.Equal("0x00000000000000000000000000000000000a0d17", saved.VerifiedAccount.Account);
        // Because of the scripted signature, this prefix proves that the message signed began with
        // "Welrodex Audit Agency".
        Assert.StartsWith("0xs1gn:Welrodex Audit Agency", saved.VerifiedAccount.Signature);
        // The saved Logo is a key under which Store.Uploads holds the uploaded file.
        Assert.NotNull(Store.Uploads.GetValueOrDefault(saved.Logo));
        Assert.Equal(new[] { "Formal proof" }, saved.AddOns.Select(x => x.Name));
        Assert.Equal(3, saved.GetTime());
    }

    [Fact]
    public async Task G4_ASaveTheServerRefusesShowsItsError()
    {
        var name = Unique("lapsed");
        var (ctx, js) = await _app.NewContext(name);
        // The Auditor claim is granted first, so the SaveAuditor call just below is accepted.
        lock (Store.Lock) Store.Users["standin|" + name].Profile["Claims"] = (int)ProfileClaims.Auditor;
        // Every required field is filled here, so the later Save passes form validation and
        // reaches the server.
        await ctx.Services.GetRequiredService<ServiceClient>().SaveAuditor(new Auditor { Name = "Lapsed Audits", Description = "Audits",
            GitHubProfile = "lapsed", Website = "https://lapsed.example", Logo = "bafylogo", VerifiedAccount = new AccountVerification { Account = "0xa11ce" } });
        var page = Open<Profile>(ctx, "Auditor");
        await page.Find("#profile-tab").ClickAsync(new());
        page.WaitForAssertion(() => Button(page, "Save profile"));

        // The role is withdrawn meanwhile: the server refuses the save.
        lock (Store.Lock) Store.Users["standin|" + name].Profile["Claims"] = 0;
        await Button(page, "Save profile").ClickAsync(new());
        // Messages collects the texts shown to the user, and the server's refusal text has to be
        // among them.
        Assert.Contains("Only auditors can save an auditor profile", Messages(js));
    }

    [Fact]
    public async Task G5_LifetimeUnlockGoesToThePaymentStandInAndAPaymentThatNeverCompletesLeavesTheUserUnpaid()
    {
        var name = Unique("buyer");
        var (ctx, js) = await _app.NewContext(name);
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var popUp = ctx.Render<FiatSubscriptionPopUp>();
        // The test waits for at least three renders of the pop-up before clicking, so the clicks
        // land after its initial loading renders.
        popUp.WaitForState(() => popUp.RenderCount >= 3);
        // The starting URI is kept so the test can show later that an unticked click navigates
        // nowhere.
        var start = nav.Uri;

        // Without the terms ticked nothing happens.
        await popUp.Find("#buyModal button.btnPrimary").ClickAsync(new());
        Assert.Equal(start, nav.Uri);

        await Ui.Retry(() => popUp.Find("#buyModal input[type=checkbox]").ChangeAsync(true));
        await popUp.Find("#buyModal button.btnPrimary").ClickAsync(new());
        // Once the terms are ticked, the buy button navigates to the pay page; the query value is
        // the URL-encoded "Lifetime unlock".
        Assert.Contains("/standin/pay?what=Lifetime%20unlock", nav.Uri);
        // Only the path and query are requested, through the test server's own HTTP client, so the
        // pay page is served in-process.
        var payPage = await _app.Server.CreateClient().GetStringAsync(new Uri(nav.Uri).PathAndQuery);
        Assert.Contains("takes no payment", payPage);

        // Back from the payment page (the modal closes): still unpaid.
        await popUp.InvokeAsync(() => popUp.Instance.SubscriptionFinished());
        Assert.Contains("Subscribe", popUp.Find(".frame111-frame126").TextContent);
        lock (Store.Lock) Assert.Equal(0, Store.Users["standin|" + name].Claims);
    }

    /// <summary>An audit a new owner ordered of a workflow from "Careful Audits", not paid, with a browser-like context for each party.</summary>
    private async Task<(BunitContext Auditor, BunitContext Owner, WorkflowMetadata Workflow, string Id)> OrderedAudit()
    {
        // "auditor@example.com" is an Auditor by the stand-in's settings.
        var (auditorCtx, _) = await AsyncJsRuntime.NewContext(_app, "auditor@example.com");
        var auditorClient = auditorCtx.Services.GetRequiredService<ServiceClient>();
        // The auditor is saved with an 8-hour queue and a 16-hour duration before the owner
        // orders, so PrepareAudit can price against a stored auditor.
        await auditorClient.SaveAuditor(new Auditor { Name = "Careful Audits", QueueHours = 8, DurationHours = 16 });
        var (ownerCtx, _) = await AsyncJsRuntime.NewContext(_app, Unique("owner"));
        var ownerClient = ownerCtx.Services.GetRequiredService<ServiceClient>();
        var workflow = new WorkflowMetadata { Project = "Audited rental", Url = Unique("audited") };
        await ownerClient.SaveWorkflow(workflow);
        // PrepareAudit is given the stored auditor, a return address and no add-ons ([]); the
        // result's SessionId is what StartAudit needs.
        var payment = await ownerClient.PrepareAudit(workflow, await auditorClient.GetAuditor(null), "http://localhost/audit", []);
        // StartAudit creates the audit record and returns its id; the audit is not paid yet, so
        // each caller sets the stage it needs.
        return (auditorCtx, ownerCtx, workflow, (await ownerClient.StartAudit(payment!.SessionId, null))!.Audit.Id);
    }

    [Fact]
    public async Task G5_TheSubscriptionPopUpShowsItsButtonToASignedInUser()
    {
        var (ctx, _) = await _app.NewContext(Unique("subscriber"));
        var popUp = ctx.Render<SubscriptionPopUp>();
        // The button text is checked only after the pop-up has loaded for the signed-in user.
        popUp.WaitForAssertion(() => Assert.Equal("Subscription", popUp.Find("button.btnSecondary").TextContent));
    }

    [Fact]
    public async Task G6_AuditorStartsAndCompletesAnAuditWithAReportAndItsOwnerReviewsIt()
    {
        var (auditorCtx, ownerCtx, workflow, id) = await OrderedAudit();
        // No payment completes in these tests, so the Paid stage is written straight into the
        // Store.
        lock (Store.Lock) Store.Audits[id]["Stage"] = (int)AuditStage.Paid; // paid by the test alone

        var list = Open<List>(auditorCtx, "audits-tab");
        // The audit's row is picked by the auditor's name; clicking it opens the row's actions.
        await Ui.Retry(() => list.FindAll("#audits tr").Single(r => r.TextContent.Contains("Careful Audits")).ClickAsync());
        // This wait is longer because the auditor's audit list loads asynchronously after the tab
        // opens.
        list.WaitForAssertion(() => Button(list, "Mark as started"), TimeSpan.FromSeconds(10));
        await Button(list, "Mark as started").ClickAsync(new());
        list.WaitForAssertion(() => Button(list, "Mark as complete"));

        // Completed without a report id: refused, the audit stays started.
        await Button(list, "Mark as complete").ClickAsync(new());
        // The server kept the audit at Started, so a completion without a report was rejected on
        // the server as well.
        lock (Store.Lock) Assert.Equal((int)AuditStage.Started, Store.Audits[id].Int("Stage"));

        await Ui.Retry(() => list.Find("#audits input[placeholder='Report IPFS CID']").ChangeAsync("bafyreport"));
        await Button(list, "Mark as complete").ClickAsync(new());
        list.WaitForAssertion(() => Assert.DoesNotContain("Mark as complete", list.Markup));
        // Completing with a report id stores it on the audited workflow as AuditReport.
        lock (Store.Lock) Assert.Equal("bafyreport", Store.Workflows[workflow.Id].Str("AuditReport"));

        var owned = Open<List>(ownerCtx, "audits-tab");
        // The owner picks the row by its stage text "Completed"; only a completed audit offers
        // Review.
        await Ui.Retry(() => owned.FindAll("#audits tr").Single(r => r.TextContent.Contains("Completed")).ClickAsync());
        owned.WaitForAssertion(() => Button(owned, "Review"), TimeSpan.FromSeconds(10));
        await Ui.Retry(() => owned.Find("#audits textarea").ChangeAsync("Thorough"));
        // The score select is set to "4", and the Store must record that score after the review.
        await Ui.Retry(() => owned.Find("#audits select").ChangeAsync("4"));
        await Button(owned, "Review").ClickAsync(new());
        // Once the review is accepted its form disappears, so the textarea is gone.
        owned.WaitForAssertion(() => Assert.Empty(owned.FindAll("#audits textarea")));
        lock (Store.Lock) Assert.Equal(4, Store.Audits[id].Int("Score"));
    }

    [Fact]
    public async Task G6_NoUserMarksAnAuditPaidAndOnlyItsAuditorMovesAPaidOne()
    {
        var (auditorCtx, ownerCtx, workflow, id) = await OrderedAudit();
        // Each party calls the server through its own context's ServiceClient, so each call
        // carries that party's sign-in.
        ServiceClient Client(BunitContext ctx) => ctx.Services.GetRequiredService<ServiceClient>();
        // The owner may not mark the audit Paid, and the auditor may not start an audit that is
        // still unpaid.
        await Assert.ThrowsAsync<WelrodexException>(() => Client(ownerCtx).PushAuditUpdate(new AuditHistory { AuditId = id, Stage = AuditStage.Paid }));
        await Assert.ThrowsAsync<WelrodexException>(() => Client(auditorCtx).PushAuditUpdate(new AuditHistory { AuditId = id, Stage = AuditStage.Started }));

        lock (Store.Lock) Store.Audits[id]["Stage"] = (int)AuditStage.Paid; // paid by the test alone
        // Even when the audit is paid, the owner cannot complete it with a report, and the auditor
        // cannot give it a score.
        await Assert.ThrowsAsync<WelrodexException>(() => Client(ownerCtx).PushAuditUpdate(new AuditHistory { AuditId = id, Stage = AuditStage.PaidReturnedSuccess, Report = "bafymadeup" }));
        await Assert.ThrowsAsync<WelrodexException>(() => Client(auditorCtx).PushAuditUpdate(new AuditHistory { AuditId = id, Score = 5 }));
        lock (Store.Lock)
        {
            // None of the refused updates changed the stage or added a report.
            Assert.Equal((int)AuditStage.Paid, Store.Audits[id].Int("Stage"));
            Assert.Null(Store.Workflows[workflow.Id].Str("AuditReport"));
        }
    }
}
