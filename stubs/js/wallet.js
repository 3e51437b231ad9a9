/*
 * Stand-in for the browser wallets the app talks to: MetaMask, as an EIP-1193 provider at window.ethereum, and the
 * NEAR wallet, at window.near. Nothing is really signed: the wallets approve every request at once and send
 * deployments, contract calls and signatures to the chain stand-in of the stand-in server (stubs/Server/Chain.cs):
 *   POST {server}/chain/{chainId}/deploy  { From, Bytecode | Wasm, Address?, Name? } -> { Address, TxHash }
 *   POST {server}/chain/{chainId}/call    { From, To, Method, Args, Value? }         -> { Result, TxHash? }
 *   POST {server}/chain/sign              { Account, Message }                       -> { Signature }
 * Each browser has one EVM account and one NEAR account, made up once and kept in localStorage. The server is
 * window.WelrodexStandInServer, else the origin of ChainServiceEndpoint (or ServiceEndpoint) in the client's
 * appsettings.json, else http://127.0.0.1:5080.
 *
 * window.ethereum.request({ method, params }) answers eth_requestAccounts, eth_accounts, eth_chainId, net_version,
 * wallet_switchEthereumChain, wallet_addEthereumChain, wallet_requestPermissions, wallet_getPermissions,
 * wallet_revokePermissions, personal_sign, and two methods of this stand-in:
 *   welrodex_deployContract [{ bytecode, name }]         -> { Address, TxHash }
 *   welrodex_callContract   [{ to, method, args, value, chainId? }] -> { Result, TxHash } (chainId: a read on that
 *                           chain without switching to it, as through the network's RPC)
 * Events: connect, accountsChanged, chainChanged.
 *
 * window.near, the NEAR wallet: isSignedIn(), requestSignIn({ networkId }) -> accountId (approved at once; the
 * network, "testnet" or "mainnet", is kept for the calls after it), getAccountId(), signOut(),
 * deployContract({ contractId, wasm }) -> contractId (a new one when none is given),
 * functionCall({ contractId, methodName, args, deposit }) -> result, viewFunction({ contractId, methodName, args }) -> result.
 */
(function () {
    const store = window.localStorage;
    const key = name => 'standInWallet.' + name;
    const hex = bytes => Array.from(bytes, b => b.toString(16).padStart(2, '0')).join('');
    const made = (name, make) => store.getItem(key(name)) || (store.setItem(key(name), make()), store.getItem(key(name)));

    let serverBase;
    function server() {
        return serverBase = serverBase || (async () => {
            if (window.WelrodexStandInServer) return window.WelrodexStandInServer.replace(/\/$/, '');
            try {
                const settings = await (await fetch('appsettings.json')).json();
                const endpoint = settings.ChainServiceEndpoint || settings.ServiceEndpoint;
                if (endpoint) return new URL(endpoint, location.href).origin;
            } catch (e) { /* no settings: the default */ }
            return 'http://127.0.0.1:5080';
        })();
    }

    function failure(code, message) {
        const error = new Error(message);
        error.code = code;
        return error;
    }

    async function post(path, body) {
        const response = await fetch((await server()) + path, {
            method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(body)
        });
        let answer;
        try { answer = await response.json(); } catch (e) { answer = {}; }
        if (answer.Error || !response.ok) throw failure(-32000, answer.Error || `HTTP ${response.status} ${response.statusText}`);
        return answer;
    }

    // --- EVM (MetaMask) ---
    const account = () => made('account', () => '0x' + hex(crypto.getRandomValues(new Uint8Array(20))));
    const connected = () => store.getItem(key('connected')) === 'true';
    const currentChain = () => store.getItem(key('chainId')) || '0xaa36a7';
    const normalize = id => typeof id === 'number' ? '0x' + id.toString(16) : /^\d+$/.test(id) ? '0x' + Number(id).toString(16) : String(id).toLowerCase();
    const listeners = {};
    const emit = (event, value) => (listeners[event] || []).slice().forEach(handler => {
        try { handler(value); } catch (e) { console.error(e); }
    });
    const sender = () => {
        if (!connected()) throw failure(4100, 'The wallet is not connected: request the accounts first.');
        return account();
    };

    const ethereum = {
        isMetaMask: true,
        isStandIn: true,
        get selectedAddress() { return connected() ? account() : null; },
        get chainId() { return currentChain(); },
        isConnected: () => true,
        on(event, handler) { (listeners[event] = listeners[event] || []).push(handler); return this; },
        removeListener(event, handler) { listeners[event] = (listeners[event] || []).filter(h => h !== handler); return this; },
        async request({ method, params }) {
            params = params || [];
            switch (method) {
                case 'eth_requestAccounts':
                case 'wallet_requestPermissions':
                    if (!connected()) {
                        store.setItem(key('connected'), 'true');
                        emit('connect', { chainId: currentChain() });
                        emit('accountsChanged', [account()]);
                    }
                    return method === 'eth_requestAccounts' ? [account()] : [{ parentCapability: 'eth_accounts' }];
                case 'eth_accounts': return connected() ? [account()] : [];
                case 'wallet_getPermissions': return connected() ? [{ parentCapability: 'eth_accounts' }] : [];
                case 'wallet_revokePermissions':
                    store.removeItem(key('connected'));
                    emit('accountsChanged', []);
                    return null;
                case 'eth_chainId': return currentChain();
                case 'net_version': return String(parseInt(currentChain(), 16));
                case 'wallet_addEthereumChain':
                case 'wallet_switchEthereumChain': {
                    const id = normalize(params[0] && params[0].chainId);
                    if (!id || id === 'undefined') throw failure(-32602, 'No chainId given.');
                    if (id !== currentChain()) {
                        store.setItem(key('chainId'), id);
                        emit('chainChanged', id);
                    }
                    return null;
                }
                case 'personal_sign': {
                    const [message, address] = params;
                    return (await post('/chain/sign', { Account: address || sender(), Message: message })).Signature;
                }
                case 'welrodex_deployContract': {
                    const p = params[0] || {};
                    return post(`/chain/${encodeURIComponent(currentChain())}/deploy`, { From: sender(), Bytecode: p.bytecode, Name: p.name });
                }
                case 'welrodex_callContract': {
                    const p = params[0] || {};
                    return post(`/chain/${encodeURIComponent(p.chainId ? normalize(p.chainId) : currentChain())}/call`,
                        { From: connected() ? account() : '0x0000000000000000000000000000000000000000', To: p.to, Method: p.method, Args: p.args || {}, Value: p.value || null });
                }
                default:
                    throw failure(4200, `The wallet stand-in does not support ${method}.`);
            }
        }
    };
    window.ethereum = ethereum;

    // --- NEAR ---
    const nearName = () => made('near', () => 'standin-' + hex(crypto.getRandomValues(new Uint8Array(4))));
    window.near = {
        get networkId() { return store.getItem(key('near.network')) || 'testnet'; },
        accountIdOn: networkId => nearName() + (networkId === 'mainnet' ? '.near' : '.testnet'),
        getAccountId() { return this.isSignedIn() ? this.accountIdOn(this.networkId) : null; },
        isSignedIn: () => store.getItem(key('near.signedIn')) === 'true',
        async requestSignIn(options) {
            if (options && options.networkId) store.setItem(key('near.network'), options.networkId);
            store.setItem(key('near.signedIn'), 'true');
            return this.getAccountId();
        },
        signOut() { store.removeItem(key('near.signedIn')); },
        sender() {
            if (!this.isSignedIn()) throw failure(4100, 'Sign in to the NEAR wallet first.');
            return this.getAccountId();
        },
        async deployContract({ contractId, wasm }) {
            const chain = encodeURIComponent(this.networkId);
            return (await post(`/chain/${chain}/deploy`, { From: this.sender(), Wasm: wasm, Address: contractId || null })).Address;
        },
        async functionCall({ contractId, methodName, args, deposit }) {
            return (await post(`/chain/${encodeURIComponent(this.networkId)}/call`,
                { From: this.sender(), To: contractId, Method: methodName, Args: args || {}, Value: deposit || null })).Result;
        },
        async viewFunction({ contractId, methodName, args }) {
            return (await post(`/chain/${encodeURIComponent(this.networkId)}/call`,
                { From: this.getAccountId() || '', To: contractId, Method: methodName, Args: args || {} })).Result;
        }
    };
})();
