/*
 * Starts the WebAssembly client: mounts App on #app and HeadOutlet after head, registers services
 * through AddWelrodexClient, then runs.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Welrodex.Client;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
// Pages set the document title with PageTitle.
builder.RootComponents.Add<HeadOutlet>("head::after");
builder.Services.AddWelrodexClient(builder.Configuration);
await builder.Build().RunAsync();
