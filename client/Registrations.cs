/*
 * Builds the client's service collection from configuration. Storage and authorization come first,
 * then the named HTTP clients: "WebAPI" sends every request through BearerTokenHandler, "ChainAPI"
 * has no such handler, and a plain HttpClient points at the app's own origin.
 * Web3AuthenticationStateProvider is registered once per scope and handed out under three
 * interfaces, so within a scope they all resolve to the same instance and share one login state.
 * After the services, some static URL settings on pages and helpers are overwritten from
 * configuration where the key is present.
 */
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.App.Model.Services;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Client.Lib.Shared;
using Welrodex.Model.Services;

namespace Welrodex.Client;

/// <summary>Every service the library injects or constructs; the program and the tests both call this.</summary>
public static class Registrations
{
    /// <summary>
    /// Takes the configuration that supplies the endpoint and URL keys read below, and returns the
    /// same collection so calls can be chained.
    /// </summary>
    public static IServiceCollection AddWelrodexClient(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddAuthorizationCore();
        services.AddBlazoredLocalStorage();
        services.AddBlazoredSessionStorage();

        // "WebAPI" carries the signed-in user's token; the service clients build their calls on the named clients.
        services.AddTransient<BearerTokenHandler>();
        // The "ServiceEndpoint" value goes straight into new Uri, so a missing key throws when the
        // client is first created rather than falling back to anything.
        services.AddHttpClient("WebAPI", c => c.BaseAddress = new Uri(configuration["ServiceEndpoint"]!))
            .AddHttpMessageHandler<BearerTokenHandler>();
        // Requests on "ChainAPI" do not pass through BearerTokenHandler, so they get no bearer
        // token from it.
        services.AddHttpClient("ChainAPI", c => c.BaseAddress = new Uri(configuration["ChainServiceEndpoint"]!));
        // The app's own origin (NavMenu injects a plain HttpClient).
        services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(sp.GetRequiredService<NavigationManager>().BaseUri) });

        // One login provider in all its roles.
        services.AddScoped<Web3AuthenticationStateProvider>();
        // These forwarding factories resolve the one scoped Web3AuthenticationStateProvider, so
        // authentication state, access tokens and login all come from one instance; registering
        // the concrete type for each interface separately would create separate instances.
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<Web3AuthenticationStateProvider>());
        services.AddScoped<IAccessTokenProvider>(sp => sp.GetRequiredService<Web3AuthenticationStateProvider>());
        services.AddScoped<ILoginProvider>(sp => sp.GetRequiredService<Web3AuthenticationStateProvider>());
        services.AddSingleton<NetworkService>();
        services.AddSingleton<WalletUpdateHandler>();
        services.AddSingleton<MetadataService>();
        services.AddSingleton<SubscribeHandler>();
        services.AddSingleton<RightPaneState>();
        services.AddSingleton<WidgetRegistry>();
        services.AddScoped<ServiceClient>();
        services.AddScoped<ChainServiceClient>();
        services.AddScoped<DappService>();

        // The flows, asked for by concrete type (IServiceProviderExtensions.GetFlow).
        services.AddScoped<NearFlow>();
        // Each EVM flow is built through AddFlow, which supplies its own logger; NearFlow above is
        // resolved by DI alone.
        services.AddFlow<PolygonFlow>();
        services.AddFlow<AuroraFlow>();
        services.AddFlow<TaraxaFlow>();
        services.AddFlow<RedbellyFlow>();
        services.AddFlow<EthereumFlow>();
        services.AddFlow<ScrollFlow>();
        services.AddFlow<AvalancheFlow>();
        services.AddFlow<EvmosFlow>();
        services.AddFlow<BaseFlow>();
        services.AddFlow<BttcFlow>();
        services.AddFlow<BinanceFlow>();
        // These static settings are applied during registration, so they are in place before the
        // host is built and any page reads them.
        CompilerEndpoints.Configure(configuration);
        // When the key is absent, configuration returns null and the property keeps its current
        // default value.
        Welrodex.Client.Lib.Services.NavigationManagerExtensions.BlobUrlFormat = configuration["BlobUrl"] ?? Welrodex.Client.Lib.Services.NavigationManagerExtensions.BlobUrlFormat;
        Welrodex.Client.Lib.Shared.FiatSubscriptionPopUp.PricingUrl = configuration["PricingUrl"] ?? Welrodex.Client.Lib.Shared.FiatSubscriptionPopUp.PricingUrl;
        Welrodex.Client.Lib.Shared.FiatSubscriptionPopUp.PaymentDappUrl = configuration["PaymentDappUrl"] ?? Welrodex.Client.Lib.Shared.FiatSubscriptionPopUp.PaymentDappUrl;
        Welrodex.Client.Lib.Pages.Subscribe.CheckoutUrl = configuration["CheckoutUrl"] ?? Welrodex.Client.Lib.Pages.Subscribe.CheckoutUrl;
        Welrodex.Client.Lib.Pages.Profile.BillingPortalUrl = configuration["BillingPortalUrl"] ?? Welrodex.Client.Lib.Pages.Profile.BillingPortalUrl;
        return services;
    }

    /// <summary>The EVM flows take a plain ILogger, which DI does not provide: each gets one named after it.</summary>
    private static void AddFlow<TFlow>(this IServiceCollection services) where TFlow : class =>
        services.AddScoped(sp => ActivatorUtilities.CreateInstance<TFlow>(sp,
            sp.GetRequiredService<ILoggerFactory>().CreateLogger<TFlow>()));
}
