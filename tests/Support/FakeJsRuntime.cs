/*
 * Stands in for the browser's JavaScript runtime. Every call is recorded in Calls, and the storage
 * identifiers read and write the two in-memory dictionaries. An "import" call returns a Module
 * whose calls come back through the same method as "path:function". Any other identifier goes to
 * the handler a test registered with Handle, or else answers null. Each answer then passes through
 * Convert, which returns it unchanged when it already has the requested type and otherwise sends
 * it through JSON, so a handler can return an anonymous object shaped like the script's result.
 */
using System.Text.Json;
using Microsoft.JSInterop;

namespace Welrodex.Tests.Support;

/// <summary>
/// The browser side of a test: local and session storage kept in dictionaries, handlers a test registers for
/// MyLib's functions, and every call recorded. Unhandled calls answer the default value; "import" answers a module.
/// </summary>
public sealed class FakeJsRuntime : IJSRuntime
{
    public Dictionary<string, string> LocalStorage { get; } = new();
    public Dictionary<string, string> SessionStorage { get; } = new();
    /// <summary>
    /// Every append and every CallsTo read takes the lock on this list.
    /// </summary>
    public List<(string Identifier, object?[] Args)> Calls { get; } = new();
    private readonly Dictionary<string, Func<object?[], object?>> _handlers = new();

    /// <summary>
    /// A later Handle call for the same identifier replaces the earlier handler.
    /// </summary>
    public void Handle(string identifier, Func<object?[], object?> handler) => _handlers[identifier] = handler;

    public IEnumerable<object?[]> CallsTo(string identifier)
    {
        // ToList copies the matches while the lock is held, so the caller enumerates a snapshot.
        lock (Calls) return Calls.Where(c => c.Identifier == identifier).Select(c => c.Args).ToList();
    }

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        // A null argument list becomes empty, so the recorded call and any handler always get an
        // array.
        args ??= Array.Empty<object?>();
        lock (Calls) Calls.Add((identifier, args));
        var result = identifier switch
        {
            "localStorage.getItem" => LocalStorage.GetValueOrDefault((string)args[0]!),
            "sessionStorage.getItem" => SessionStorage.GetValueOrDefault((string)args[0]!),
            "localStorage.setItem" => LocalStorage[(string)args[0]!] = (string)args[1]!,
            "sessionStorage.setItem" => SessionStorage[(string)args[0]!] = (string)args[1]!,
            "localStorage.removeItem" => LocalStorage.Remove((string)args[0]!),
            "sessionStorage.removeItem" => SessionStorage.Remove((string)args[0]!),
            "localStorage.key" => LocalStorage.Keys.ElementAtOrDefault(System.Convert.ToInt32(args[0])),
            "localStorage.length" => LocalStorage.Count,
            "localStorage.clear" => Clear(LocalStorage),
            "eval" when !_handlers.ContainsKey("eval") => LocalStorage.Keys.ToArray(), // Blazored.LocalStorage's eval("Object.keys(localStorage)")
            "import" => new Module(this, (string)args[0]!),
            _ => _handlers.TryGetValue(identifier, out var handler) ? handler(args) : null
        };
        // The result is already complete, so an awaited call continues synchronously;
        // AsyncJsRuntime adds the yield a real browser would have.
        return ValueTask.FromResult(Convert<TValue>(result));
    }

    /// <summary>A JS module: its calls are recorded (and handled) as "path:function".</summary>
    private sealed class Module(FakeJsRuntime js, string path) : IJSObjectReference
    {
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => js.InvokeAsync<TValue>(path + ":" + identifier, args);
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) =>
            js.InvokeAsync<TValue>(path + ":" + identifier, args);
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    private static object? Clear(Dictionary<string, string> storage) { storage.Clear(); return null; }

    /// <summary>
    /// A void call always yields default, whatever the handler returned; a null answer gives
    /// default too, so an unhandled call asking for an int gets 0.
    /// </summary>
    private static TValue Convert<TValue>(object? result) => result switch
    {
        _ when typeof(TValue) == typeof(Microsoft.JSInterop.Infrastructure.IJSVoidResult) => default!,
        null => default!,
        TValue value => value,
        _ => JsonSerializer.Deserialize<TValue>(JsonSerializer.Serialize(result))!
    };
}
