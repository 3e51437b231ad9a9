// Wallet connection for the chain wallet components (Welrodex.Lib.Shared.Blockchain): additions to window.MyLib.
// `network` is a Welrodex.Model.Services.Network as Blazor serializes it:
// { island, chain, kind, gasPolicy, faucet, profileUrl, details: { chainId, chainName, nativeCurrency, rpcUrls, blockExplorerUrls } }.
(function () {
    const MyLib = window.MyLib = window.MyLib || {};
    const listeners = new Set();
    let subscribed = false;

    function notify(account, chainId) {
        for (const ref of [...listeners]) {
            ref.invokeMethodAsync('WalletChanged', account, chainId).catch(() => listeners.delete(ref));
        }
    }

    // EVM chains: the injected EIP-1193 provider. Asks for the accounts, then switches (or adds) the network.
    async function connectEthereum(network, dotnetRef) {
        const eth = window.ethereum;
        if (!eth) return { error: 'No browser wallet found. Please install MetaMask.' };
        const details = network.details || {};
        const accounts = await eth.request({ method: 'eth_requestAccounts' });
        let chainId = await eth.request({ method: 'eth_chainId' });
        if (details.chainId && String(chainId).toLowerCase() !== details.chainId.toLowerCase()) {
            try {
                await eth.request({ method: 'wallet_switchEthereumChain', params: [{ chainId: details.chainId }] });
            } catch (e) {
                if (e.code !== 4902) throw e;
                await eth.request({ method: 'wallet_addEthereumChain', params: [details] });
            }
            chainId = await eth.request({ method: 'eth_chainId' });
        }
        if (dotnetRef) listeners.add(dotnetRef);
        if (!subscribed && eth.on) {
            subscribed = true;
            eth.on('accountsChanged', async a => notify(a && a[0] || null, await eth.request({ method: 'eth_chainId' })));
            eth.on('chainChanged', async c => notify((await eth.request({ method: 'eth_accounts' }))[0] || null, c));
        }
        return { error: null, account: accounts && accounts[0] || null, chainId: chainId };
    }

    // NEAR: the injected NEAR wallet (window.near): signs in and reports the account id.
    async function connectNear(network) {
        const near = window.near;
        if (!near) return { error: 'No NEAR wallet found.' };
        if (!near.isSignedIn()) await near.requestSignIn({ networkId: network.details && network.details.chainId });
        return { error: null, account: near.getAccountId(), chainId: network.details && network.details.chainId };
    }

    // Connects the wallet for the network; returns { error, account, chainId }.
    // dotnetRef gets WalletChanged(account, chainId) when the browser wallet switches account or chain.
    MyLib.ConnectWallet = async function (network, dotnetRef) {
        try {
            return network.chain === 'NEAR' ? await connectNear(network) : await connectEthereum(network, dotnetRef);
        } catch (e) {
            return { error: (e && e.message) || String(e) };
        }
    };
})();
