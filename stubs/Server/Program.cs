/*
 * Stand-in server for the services the client calls but that can't be had here. One in-memory
 * ASP.NET Core minimal-API program standing in for:
 *  - the product's web API at ServiceEndpoint (Profile/*, Workflow/*, WorkflowGroup/*, Token/*),
 *  - the chain API at ChainServiceEndpoint (chain/subscription) and the blockchains with their explorers and
 *    faucets (Chain.cs),
 *  - the compiler services (Compiler.cs),
 *  - the AI service (AI: a workflow spec computed from the prompt's words),
 *  - the upload / IPFS service (Upload, ipfs/{cid}),
 *  - the sign-in service's token check (standin/signin issues the token Profile/Verify checks),
 *  - the payment service and its pricing page (standin/pay, standin/pricingembed: take no payment, every check
 *    answers unpaid).
 * Nothing here ever grants a paid claim. Listens at http://127.0.0.1:5080 in tries.
 */
using Welrodex.StandIn.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
});
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
builder.Services.AddSingleton<Store>();

var app = builder.Build();
app.UseCors();
app.Services.GetRequiredService<Store>().LoadSeed(Path.Combine(AppContext.BaseDirectory, "seed.json"));

app.MapProfile();
app.MapWorkflows();
app.MapGroupsAndTokens();
app.MapServices();
app.MapChainStandIn();
app.MapCompilerStandIn();

app.Run();

public partial class Program { }
