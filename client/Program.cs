using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Welrodex.Client;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.Services.AddWelrodexClient(builder.Configuration);
await builder.Build().RunAsync();
