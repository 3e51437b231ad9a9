/*
 * Picks the blockchain-specific IFlow service from dependency injection according to the account's
 * selected chain. A null account or a chain without a case throws ArgumentOutOfRangeException; a
 * listed chain whose flow type is not registered yields null from GetService rather than an
 * exception.
 */
namespace Welrodex.Client.Lib.Services;

using System;
using Flow;
using Microsoft.Extensions.DependencyInjection;
using Welrodex.Model;

public static class IServiceProviderExtensions
{
    public static IFlow GetFlow(this IServiceProvider serviceProvider, AccountMetadata account)
    {
        return account?.SelectedChain switch
        {
            Blockchain.NEAR => serviceProvider.GetService<NearFlow>(),
            Blockchain.Polygon => serviceProvider.GetService<PolygonFlow>(),
            Blockchain.Aurora => serviceProvider.GetService<AuroraFlow>(),
            Blockchain.Taraxa => serviceProvider.GetService<TaraxaFlow>(),
            Blockchain.Redbelly => serviceProvider.GetService<RedbellyFlow>(),
            Blockchain.Ethereum => serviceProvider.GetService<EthereumFlow>(),
            Blockchain.Scroll => serviceProvider.GetService<ScrollFlow>(),
            Blockchain.Avalanche => serviceProvider.GetService<AvalancheFlow>(),
            Blockchain.Evmos => serviceProvider.GetService<EvmosFlow>(),
            Blockchain.Base => serviceProvider.GetService<BaseFlow>(),
            Blockchain.BTTC => serviceProvider.GetService<BttcFlow>(),
            Blockchain.Binance => serviceProvider.GetService<BinanceFlow>(),
            _ => throw new ArgumentOutOfRangeException($"Blockchain not implemented: {account?.SelectedChain}"),
        };
    }
}
