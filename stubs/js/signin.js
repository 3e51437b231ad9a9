/*
 * Stand-in for the sign-in provider (Web3Auth) that MyLib.LoginWeb3Auth calls. It asks for a user name or
 * e-mail (window.prompt) and trades it for a sign-in token at the stand-in server (POST standin/signin), the
 * token that Profile/Verify then checks. For Metamask the wallet's account is the name and nothing is asked.
 * The server is the client's ServiceEndpoint from appsettings.json (default http://127.0.0.1:5080/).
 *
 * window.StandInSignIn.signIn(method, name?) -> { token, name, email } or null when the user cancels;
 * window.StandInSignIn.signOut().
 */
(function () {
    let endpoint;
    function serviceEndpoint() {
        return endpoint = endpoint || (async () => {
            try {
                const settings = await (await fetch('appsettings.json')).json();
                if (settings.ServiceEndpoint) return settings.ServiceEndpoint;
            } catch (e) { /* no settings: the default */ }
            return 'http://127.0.0.1:5080/';
        })();
    }

    window.StandInSignIn = {
        async signIn(method, name) {
            if (!name) {
                name = window.prompt(method === 'email'
                    ? 'Sign-in stand-in: your e-mail address'
                    : `Sign-in stand-in (${method}): a user name or e-mail address`);
                if (!name || !name.trim()) return null;
            }
            const response = await fetch(new URL('standin/signin', await serviceEndpoint()), {
                method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify({ Name: name.trim() })
            });
            if (!response.ok) throw new Error(await response.text() || 'Sign-in failed');
            return await response.json();
        },
        async signOut() { }
    };
})();
