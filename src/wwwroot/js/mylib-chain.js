/*
 * MyLib's chain calls, used by the flows (src/Services/Flow) and the wallet components. They reach the chains through
 * the browser wallets: window.ethereum (EIP-1193) for the EVM chains, window.near for NEAR; here both are the
 * wallet stand-in (stubs/js/wallet.js), which must be loaded first.
 * `network` is the Network the flows pass: { island, chain, kind, gasPolicy, faucet, profileUrl,
 * details: { chainId, chainName, nativeCurrency, rpcUrls, blockExplorerUrls } }.
 * Answers have the shapes of the flows' response types: { error, item }, { error, items } (items: a JSON array as
 * text), { error, account, signature }; errors are reported in `error`, except where the flow expects a throw.
 */
(function () {
    const MyLib = window.MyLib = window.MyLib || {};
    const message = e => (e && (e.message || e.reason)) || String(e);
    const chainIdOf = network => network && network.details && network.details.chainId;
    const asText = value => value == null ? null : typeof value === 'string' ? value : JSON.stringify(value);

    async function item(work) {
        try { return { error: null, item: asText(await work()) }; } catch (e) { return { error: message(e), item: null }; }
    }

    async function items(work) {
        try { return { error: null, items: JSON.stringify((await work()) || []) }; } catch (e) { return { error: message(e), items: null }; }
    }

    // --- EVM ---

    /** Connects the wallet and moves it to the network's chain. */
    async function evm(network) {
        const eth = window.ethereum;
        if (!eth) throw new Error('Wallet is not connected.');
        const [account] = await eth.request({ method: 'eth_requestAccounts' });
        const chainId = chainIdOf(network);
        if (chainId && String(await eth.request({ method: 'eth_chainId' })).toLowerCase() !== chainId.toLowerCase()) {
            try {
                await eth.request({ method: 'wallet_switchEthereumChain', params: [{ chainId }] });
            } catch (e) {
                if (e.code !== 4902) throw e;
                await eth.request({ method: 'wallet_addEthereumChain', params: [network.details] });
            }
        }
        return { eth, account };
    }

    const callContract = async (eth, call) => (await eth.request({ method: 'welrodex_callContract', params: [call] })).Result;

    async function evmCall(network, to, method, args, value) {
        return callContract((await evm(network)).eth, { to, method, args: args || {}, value: value || null });
    }

    /** A read: on the network's chain, without moving the wallet there. */
    async function evmRead(network, to, method, args) {
        const eth = window.ethereum;
        if (!eth) throw new Error('Wallet is not connected.');
        const chainId = chainIdOf(network);
        if (!chainId) return evmCall(network, to, method, args);
        await eth.request({ method: 'eth_requestAccounts' });
        return callContract(eth, { to, method, args: args || {}, chainId });
    }

    MyLib.EthereumDeploy = (network, bytecode, name, args, wait, asUpgradeable) => item(async () => {
        const { eth } = await evm(network);
        const code = typeof bytecode === 'string' ? bytecode : bytecode && (bytecode.object || bytecode.Object);
        return (await eth.request({ method: 'welrodex_deployContract', params: [{ bytecode: code, name }] })).Address;
    });

    MyLib.RunMethodEthereum = (network, abi, address, method, params, deposit, id, unused, isUpdate) =>
        item(() => isUpdate === false ? evmRead(network, address, method, params) : evmCall(network, address, method, params, deposit));

    MyLib.RunCurrencyMethodEthereum = (network, tokenAddress, method, params, isUpdate) =>
        item(() => evmCall(network, tokenAddress, method, params));

    MyLib.GetLatestEthereum = (network, abi, address, howMany) =>
        items(() => evmRead(network, address, 'getLatest', { howMany }));

    // version 1: the contract's getPage can keep to the caller's items; 2: it cannot.
    MyLib.GetPageEthereum = (network, abi, address, cursor, howMany, onlyMine, version) =>
        items(() => evmRead(network, address, 'getPage', { cursor, howMany, onlyMine: version === 1 && !!onlyMine }));

    MyLib.LoadEthereum = (network, abi, address, id) =>
        item(() => evmRead(network, address, 'getItem', { id }));

    MyLib.GetVerifiedAccountEthereum = async (network, payload) => {
        try {
            const { eth, account } = await evm(network);
            const signature = await eth.request({ method: 'personal_sign', params: [payload, account] });
            return { error: null, account, signature };
        } catch (e) {
            return { error: message(e), account: null, signature: null };
        }
    };

    // --- Wallet connection, for the chain wallet components (Welrodex.Lib.Shared.Blockchain) ---

    const listeners = new Set();
    let subscribed = false;

    function notify(account, chainId) {
        for (const ref of [...listeners]) {
            ref.invokeMethodAsync('WalletChanged', account, chainId).catch(() => listeners.delete(ref));
        }
    }

    // EVM chains: the injected EIP-1193 provider, connected and moved to the network (evm).
    async function connectEthereum(network, dotnetRef) {
        const eth = window.ethereum;
        if (!eth) return { error: 'No browser wallet found. Please install MetaMask.' };
        const { account } = await evm(network);
        if (dotnetRef) listeners.add(dotnetRef);
        if (!subscribed && eth.on) {
            subscribed = true;
            eth.on('accountsChanged', async accounts => notify(accounts && accounts[0] || null, await eth.request({ method: 'eth_chainId' })));
            eth.on('chainChanged', async chainId => notify((await eth.request({ method: 'eth_accounts' }))[0] || null, chainId));
        }
        return { error: null, account: account || null, chainId: await eth.request({ method: 'eth_chainId' }) };
    }

    // NEAR: the injected NEAR wallet (window.near): signs in and reports the account id.
    async function connectNear(network) {
        const near = window.near;
        if (!near) return { error: 'No NEAR wallet found.' };
        if (!near.isSignedIn()) await near.requestSignIn({ networkId: chainIdOf(network) });
        return { error: null, account: near.getAccountId(), chainId: chainIdOf(network) };
    }

    // Connects the wallet for the network; returns { error, account, chainId }.
    // dotnetRef gets WalletChanged(account, chainId) when the browser wallet switches account or chain.
    MyLib.ConnectWallet = async function (network, dotnetRef) {
        try {
            return network.chain === 'NEAR' ? await connectNear(network) : await connectEthereum(network, dotnetRef);
        } catch (e) {
            return { error: message(e) };
        }
    };

    // --- NEAR ---

    /** Signs in to the NEAR wallet on the network's id (testnet, mainnet). */
    async function near(network) {
        const wallet = window.near;
        if (!wallet) throw new Error('No NEAR wallet found.');
        await wallet.requestSignIn({ networkId: chainIdOf(network) || 'testnet' });
        return wallet;
    }

    async function deployNear(network, contractAddress, wasm) {
        if (!wasm) throw new Error('There is no compiled contract to deploy.');
        return (await near(network)).deployContract({ contractId: contractAddress, wasm });
    }

    MyLib.DeployContractFromWasm = deployNear;
    MyLib.DeployContractFromJson = deployNear;

    MyLib.RunMethod = (network, contractAddress, account, method, params, transactionKey, attachedDeposit) =>
        item(async () => (await near(network)).functionCall({ contractId: contractAddress, methodName: method, args: params, deposit: attachedDeposit }));

    MyLib.GetLatest = (network, howMany, contractAddress, account) =>
        items(async () => (await near(network)).viewFunction({ contractId: contractAddress, methodName: 'getLatest', args: { howMany } }));

    MyLib.GetPage = (network, cursor, howMany, onlyMine, contractAddress, account) =>
        items(async () => (await near(network)).viewFunction({ contractId: contractAddress, methodName: 'getPage', args: { cursor, howMany, onlyMine: !!onlyMine, account } }));

    MyLib.GetItem = (network, id, contractAddress, account) =>
        item(async () => (await near(network)).viewFunction({ contractId: contractAddress, methodName: 'getItem', args: { id } }));

    // No social profiles are kept for NEAR accounts here: none are found.
    MyLib.GetProfilesNear = async (network, keys) => ({ error: null, profiles: [] });
})();
