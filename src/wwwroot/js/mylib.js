/*
 * MyLib, the app's own script: the UI helpers the pages call (messages, the spinner of ModalMessage,
 * modals, popovers, the code viewer) and the sign-in calls of Web3AuthenticationStateProvider and
 * LoginDisplay. Sign-in goes through the sign-in provider at window.StandInSignIn (stubs/js/signin.js);
 * Metamask through window.ethereum. Needs Bootstrap 5 (window.bootstrap). The chain calls are in mylib-chain.js.
 */
(function () {
    const MyLib = window.MyLib = window.MyLib || {};
    const $id = id => document.getElementById(id);
    const escape = text => String(text ?? '').replace(/[&<>"']/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;', "'": '&#39;' }[c]));

    // --- Modals -------------------------------------------------------------------------------------------
    // Bootstrap ignores show/hide while a modal is still fading, so the wanted state is set again once the fade ends
    // (an open or a close by the user is wanted too).
    function setModal(el, show) {
        if (!el) return;
        if (!window.bootstrap) { el.style.display = show ? 'block' : 'none'; return; }
        if (!el.dataset.myLibWanted) {
            ['shown.bs.modal', 'hidden.bs.modal'].forEach(e => el.addEventListener(e, () => setModal(el, el.dataset.myLibWanted === 'show')));
            ['show.bs.modal', 'hide.bs.modal'].forEach(e => el.addEventListener(e, () => el.dataset.myLibWanted = e.slice(0, 4)));
        }
        el.dataset.myLibWanted = show ? 'show' : 'hide';
        const apply = () => {
            const wanted = el.dataset.myLibWanted === 'show';
            if (wanted !== el.classList.contains('show')) {
                const modal = bootstrap.Modal.getOrCreateInstance(el);
                wanted ? modal.show() : modal.hide();
            }
            if (!document.querySelector('.modal.show')) {
                document.querySelectorAll('.modal-backdrop').forEach(b => b.remove());
                document.body.classList.remove('modal-open');
                document.body.style.removeProperty('overflow');
                document.body.style.removeProperty('padding-right');
            }
        };
        apply();
        setTimeout(apply, 450);
    }

    function messageModal(wide) {
        let el = $id('myLibMessageModal');
        if (!el) {
            el = document.createElement('div');
            el.innerHTML =
                '<div class="modal fade" id="myLibMessageModal" tabindex="-1" role="dialog" aria-hidden="true">' +
                '<div class="modal-dialog modal-dialog-scrollable" role="document"><div class="modal-content">' +
                '<div class="modal-header right"><button type="button" class="close btn-close" data-bs-dismiss="modal" aria-label="Close"></button></div>' +
                '<div class="modal-body" id="myLibMessageBody"></div>' +
                '<div class="modal-footer"><button type="button" class="btnSecondary" id="myLibMessageCopy">Copy</button>' +
                '<button type="button" class="btn-primary" data-bs-dismiss="modal">Close</button></div>' +
                '</div></div></div>';
            el = el.firstChild;
            document.body.appendChild(el);
            $id('myLibMessageCopy').addEventListener('click', () => {
                const code = el.querySelector('code');
                if (code && navigator.clipboard) navigator.clipboard.writeText(code.textContent);
            });
        }
        el.querySelector('.modal-dialog').classList.toggle('modal-lg', !!wide);
        return el;
    }

    /** Shows a message (closing the spinner); the text may hold HTML. asCode shows it as code (a spec), with a Copy button. */
    MyLib.ShowMessage = function (html, asCode) {
        if (!window.bootstrap) { alert(asCode ? html : String(html ?? '').replace(/<[^>]*>/g, '')); return; }
        setModal($id('spinnerModal'), false); // a message ends the spinner it follows
        const el = messageModal(asCode);
        $id('myLibMessageBody').innerHTML = asCode
            ? '<pre style="white-space:pre-wrap;max-height:60vh"><code>' + escape(html) + '</code></pre>'
            : String(html ?? '');
        $id('myLibMessageCopy').style.display = asCode ? '' : 'none';
        setModal(el, true);
    };

    /** Shows ModalMessage's spinner modal with a text: busy (turning, no close button) or done. */
    function spinner(modal, text, busy) {
        $id('spinnerImage').style.display = busy ? '' : 'none';
        $id('spinnerText').innerHTML = String(text ?? '');
        $id('spinnerClose').style.display = busy ? 'none' : '';
        setModal(modal, true);
    }

    /** Opens ModalMessage's spinner with a text; it can't be closed until HideSpinner. */
    MyLib.ShowSpinner = function (text) {
        const modal = $id('spinnerModal');
        if (modal) spinner(modal, text, true);
    };

    /** Ends the spinner with a message: a success closes it shortly, a failure stays until closed. */
    MyLib.HideSpinner = function (message, success) {
        const modal = $id('spinnerModal');
        if (!modal) { if (!success && message) MyLib.ShowMessage(message); return; }
        spinner(modal, message, false);
        if (success) setTimeout(() => setModal(modal, false), 1500);
    };

    MyLib.CloseAllModals = function () {
        document.querySelectorAll('.modal').forEach(el => {
            if (el.classList.contains('show') || el.dataset.myLibWanted === 'show') setModal(el, false);
        });
        hidePopovers();
    };

    MyLib.ShowLicense = () => setModal($id('license'), true);
    MyLib.ShowSubscribe = () => setModal($id('subscribeModal'), true);
    MyLib.ShowBuy = () => setModal($id('buyModal'), true);

    // Calls the component back whenever the modal is closed; registering again replaces the callback.
    const popupCallbacks = {};
    MyLib.OnPopupClose = function (modalId, dotnetRef, method) {
        popupCallbacks[modalId] = { dotnetRef, method };
    };
    document.addEventListener('hidden.bs.modal', e => {
        const callback = e.target && popupCallbacks[e.target.id];
        if (callback) callback.dotnetRef.invokeMethodAsync(callback.method).catch(err => console.warn(err));
    });

    // --- Popovers: markup already in the page (class "popover", display:none), placed next to an element ---
    let popoverAnchor = null;

    function hidePopovers(except) {
        document.querySelectorAll('.popover.show').forEach(p => {
            if (p !== except) { p.classList.remove('show'); p.style.display = 'none'; }
        });
        if (!except) popoverAnchor = null;
    }

    function place(popover, anchor, placement) {
        const r = anchor.getBoundingClientRect(), gap = 8;
        const w = popover.offsetWidth, h = popover.offsetHeight;
        let top, left;
        switch (placement) {
            case 'bottom': top = r.bottom + gap; left = r.left + r.width / 2 - w / 2; break;
            case 'left': top = r.top + r.height / 2 - h / 2; left = r.left - w - gap; break;
            case 'right': top = r.top + r.height / 2 - h / 2; left = r.right + gap; break;
            default: top = r.top - h - gap; left = r.left + r.width / 2 - w / 2; break;
        }
        left = Math.max(4, Math.min(left, window.innerWidth - w - 4));
        top = Math.max(4, Math.min(top, window.innerHeight - h - 4));
        Object.assign(popover.style, { position: 'fixed', inset: 'auto', top: top + 'px', left: left + 'px', transform: 'none', margin: '0' });
        const arrow = popover.querySelector('.popover-arrow');
        if (arrow && (placement === 'top' || placement === 'bottom' || !placement))
            arrow.style.left = Math.max(8, r.left + r.width / 2 - left - 8) + 'px';
    }

    /**
     * Shows the popover with the id next to the element (a DOM element or a selector), on the placement side
     * (default bottom). With an element clicked again it toggles; with no element it hides the popover.
     */
    MyLib.ShowPopOver = function (elem, popoverId, placement) {
        const popover = $id(popoverId);
        if (!popover) return;
        const anchor = typeof elem === 'string' ? document.querySelector(elem) : elem;
        if (!anchor || (anchor === popoverAnchor && popover.classList.contains('show'))) {
            popover.classList.remove('show');
            popover.style.display = 'none';
            popoverAnchor = null;
            return;
        }
        hidePopovers(popover);
        popoverAnchor = anchor;
        placement = placement || 'bottom';
        popover.classList.remove('bs-popover-top', 'bs-popover-bottom', 'bs-popover-left', 'bs-popover-right', 'bs-popover-start', 'bs-popover-end');
        popover.classList.add('bs-popover-' + placement, 'show');
        popover.setAttribute('data-popper-placement', placement);
        popover.style.display = 'block';
        place(popover, anchor, placement);
        // The content may be rendered just after this call.
        requestAnimationFrame(() => { if (popoverAnchor === anchor) place(popover, anchor, placement); });
    };

    // A click outside the open popover and its element closes it.
    document.addEventListener('click', e => {
        if (!popoverAnchor || popoverAnchor.contains(e.target)) return;
        const open = document.querySelector('.popover.show');
        if (open && !open.contains(e.target) && open.id !== 'helpRelayPopover') hidePopovers();
    }, true);

    // --- Small helpers ------------------------------------------------------------------------------------
    MyLib.FocusElement = function (id) {
        const el = $id(id);
        if (el) el.focus();
    };

    MyLib.UserClick = function (element) {
        if (element) element.click();
    };

    /** Shows generated source in the page's #ide section (the page adds its withCode class). */
    MyLib.ShowCode = function (code) {
        const ide = $id('ide');
        if (!ide) { MyLib.ShowMessage(code, true); return; }
        ide.innerHTML = '<pre style="height:100%;overflow:auto;margin:0"><code>' + escape(code) + '</code></pre>';
        const section = $id('ideSection');
        if (section) section.style.display = 'block';
    };

    MyLib.HideCode = function () {
        const ide = $id('ide');
        if (ide) ide.innerHTML = '';
        const section = $id('ideSection');
        if (section) section.style.display = 'none';
    };

    // --- Sign-in ------------------------------------------------------------------------------------------
    const sessionKey = 'myLib.login';
    const readSession = () => { try { return JSON.parse(localStorage.getItem(sessionKey)); } catch (e) { return null; } };

    // A stable made-up address for a name (the provider's wallet of a social login).
    function addressOf(text) {
        let out = '';
        for (let seed = 0; out.length < 40; seed++) {
            let h = 0x811c9dc5 ^ seed;
            for (const c of String(text).toLowerCase() + ':' + seed) h = Math.imul(h ^ c.charCodeAt(0), 0x01000193);
            out += (h >>> 0).toString(16).padStart(8, '0');
        }
        return '0x' + out.slice(0, 40);
    }

    MyLib.IsMetamaskInstalled = () => !!(window.ethereum && window.ethereum.isMetaMask);

    /**
     * Logs in with the method ("metamask", "google", "email", "usernamepassword") and answers a LoginState
     * { status, address, token, chain, user { aggregateVerifier, email, name, idToken, oAuthAccessToken,
     * oAuthIdToken, verifierId } }. A kept login of the same method is reused unless methodSwitch is set.
     */
    MyLib.LoginWeb3Auth = async function (method, methodSwitch) {
        if (!window.StandInSignIn) throw new Error('The sign-in provider is not ready yet.');
        let address = null, chain = null, hint = null;
        if (method === 'metamask') {
            if (!window.ethereum) throw new Error('Wallet is not connected.');
            const accounts = await window.ethereum.request({ method: 'eth_requestAccounts' });
            if (!accounts || !accounts.length) throw new Error('Wallet is not connected.');
            address = accounts[0];
            chain = await window.ethereum.request({ method: 'eth_chainId' });
            hint = address;
        }
        const kept = readSession();
        if (!methodSwitch && kept && kept.method === method && (!hint || kept.name === hint.toLowerCase()))
            hint = kept.name;
        const signIn = await window.StandInSignIn.signIn(method, hint);
        // A cancelled prompt fails as a closed sign-in dialog does.
        if (!signIn || !signIn.token) throw new Error('The sign-in was cancelled.');
        address = address || addressOf(signIn.name);
        localStorage.setItem(sessionKey, JSON.stringify({ method, name: signIn.name, address }));
        return {
            status: 'connected', address, token: signIn.token, chain: chain || '',
            user: {
                aggregateVerifier: 'standin-' + method, email: signIn.email || '', name: signIn.name,
                idToken: signIn.token, oAuthAccessToken: '', oAuthIdToken: signIn.token, verifierId: signIn.name
            }
        };
    };

    MyLib.LogoutWeb3Auth = async function () {
        localStorage.removeItem(sessionKey);
        if (window.StandInSignIn && window.StandInSignIn.signOut) await window.StandInSignIn.signOut();
    };

    // --- Account abstraction (gasless): an AA wallet per signed-in address and network ---------------------
    const aa = { dotnetRef: null, chainUpdated: null, getJwt: null, enabled: false, isAdmin: false, network: null, chainId: null };

    async function updateAa() {
        if (!aa.dotnetRef) return;
        const chainId = aa.chainId || (aa.network && aa.network.details && aa.network.details.chainId) || '';
        let aaWallet = '';
        const session = readSession();
        if (aa.enabled && session && session.address) {
            const island = aa.network && aa.network.island;
            const jwt = await aa.dotnetRef.invokeMethodAsync(aa.getJwt, island);
            if (jwt) aaWallet = addressOf('aa:' + session.address + ':' + (island || chainId));
        }
        await aa.dotnetRef.invokeMethodAsync(aa.chainUpdated, chainId, aaWallet);
    }

    /**
     * Keeps the AA wallet of the signed-in user: calls back chainUpdatedMethod(chainId, aaWallet) now and on
     * every chain change, asking getJwtMethod(island) for the provider key first.
     */
    MyLib.ConfigureAA = function (dotnetRef, chainUpdatedMethod, getJwtMethod, aaEnabled, isAdmin, network) {
        const first = !aa.dotnetRef;
        Object.assign(aa, { dotnetRef, chainUpdated: chainUpdatedMethod, getJwt: getJwtMethod, enabled: !!aaEnabled, isAdmin: !!isAdmin, network });
        if (first && window.ethereum && window.ethereum.on)
            window.ethereum.on('chainChanged', chainId => { aa.chainId = chainId; updateAa().catch(e => console.warn(e)); });
        updateAa().catch(e => console.warn(e));
    };

    MyLib.UpdateAa = function (enabled) {
        aa.enabled = !!enabled;
        updateAa().catch(e => console.warn(e));
    };
})();
