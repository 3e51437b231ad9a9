using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Flurl.Http;
using Flurl.Http.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Model;
using Welrodex.Model.Services;
using Welrodex.StandIn.Server;

namespace Welrodex.Tests.Support;

/// <summary>
/// For the token tests: the browser wallet as the wallet stand-in (stubs/js/wallet.js) would answer, sending deploys
/// and contract calls to the in-process chain stand-in; the compiler calls (Flurl) sent to the in-process server; and
/// paid claims given to a user by the test alone.
/// </summary>
public static class TokenSupport
{
    /// <summary>Connects a wallet with <paramref name="account"/>; MyLib.EthereumDeploy and RunMethodEthereum reach the chain stand-in.</summary>
    public static void ConnectWallet(this AppFixture app, FakeJsRuntime js, string account)
    {
        UseServerCompiler(app);
        js.Handle("MyLib.ConnectWallet", _ => new { account });
        js.Handle("MyLib.EthereumDeploy", args => ToChain(app, (Network)args[0]!, "deploy",
            new { From = account, Bytecode = ((CompiledBytecode)args[1]!).@object, Name = args[2] }, r => r["Address"]));
        js.Handle("MyLib.RunMethodEthereum", args => ToChain(app, (Network)args[0]!, "call",
            new { From = account, To = args[2], Method = args[3], Args = args[4] }, r => r["Result"]));
    }

    private static object ToChain(AppFixture app, Network network, string path, object body, Func<JsonObject, JsonNode?> item)
    {
        var answer = Task.Run(() => app.Server.CreateClient().PostAsJsonAsync($"chain/{network.Details.ChainId}/{path}", body)).Result;
        var json = answer.Content.ReadFromJsonAsync<JsonObject>().Result!;
        return new { error = json["Error"]?.ToString(), item = item(json)?.ToString() };
    }

    /// <summary>The fixture whose server gets the compiler calls: Flurl keeps one client per host for the whole run.</summary>
    private static AppFixture? _compilerServer;

    private static void UseServerCompiler(AppFixture app)
    {
        _compilerServer = app;
        CompilerEndpoints.Configure(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            { ["Compilers:SolCompile"] = AppFixture.Endpoint + "solCompile" }).Build());
        FlurlHttp.ConfigureClient(AppFixture.Endpoint, c => c.Settings.HttpClientFactory = new ServerFactory());
    }

    private sealed class ServerFactory : DefaultHttpClientFactory
    {
        public override HttpMessageHandler CreateMessageHandler() => new ToCompilerServer();
    }

    private sealed class ToCompilerServer : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            new HttpMessageInvoker(_compilerServer!.Server.Server.CreateHandler()).SendAsync(request, cancellationToken);
    }

    /// <summary>Gives the user (by owner id) the claims, on the stand-in server, as only a test may.</summary>
    public static void GrantClaims(this AppFixture app, string userId, ProfileClaims claims)
    {
        var store = app.Server.Services.GetRequiredService<Store>();
        lock (store.Lock)
            store.Users.Values.Single(u => u.OwnerId == userId).Profile["Claims"] = (int)claims;
    }

    /// <summary>The stored token, as the stand-in server keeps it.</summary>
    public static JsonObject? StoredToken(this AppFixture app, string id)
    {
        var store = app.Server.Services.GetRequiredService<Store>();
        lock (store.Lock) return store.Tokens.GetValueOrDefault(id)?.DeepClone().AsObject();
    }
}
