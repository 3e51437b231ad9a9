using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Welrodex.Tests.Support;

/// <summary>
/// The fake browser answering as a real one does: a JS call always completes later, never at once, so a page
/// renders first when its first JS call (e.g. a session storage read) is awaited, as in the browser.
/// </summary>
public sealed class AsyncJsRuntime(FakeJsRuntime js) : IJSRuntime
{
    public async ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args)
    {
        await Task.Yield();
        return await js.InvokeAsync<TValue>(identifier, args);
    }

    public async ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        await Task.Yield();
        return await js.InvokeAsync<TValue>(identifier, cancellationToken, args);
    }

    /// <summary>A context like AppFixture.NewContext's, with JS calls completing as in the browser.</summary>
    public static async Task<(BunitContext Context, FakeJsRuntime Js)> NewContext(AppFixture app, string userName)
    {
        var (ctx, js) = await app.NewContext();
        ctx.Services.AddSingleton<IJSRuntime>(new AsyncJsRuntime(js));
        // Blazored.LocalStorage lists its keys with eval("Object.keys(localStorage)")
        js.Handle("eval", _ => js.LocalStorage.Keys.ToArray());
        await app.SignIn(ctx, js, userName);
        return (ctx, js);
    }
}
