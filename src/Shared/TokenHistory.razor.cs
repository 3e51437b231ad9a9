/*
 * Code-behind for a Blazor component that shows a token's balance history and lets the user
 * transfer or mint that token. The parent calls TryUpdate with the selected token and the transfer
 * and mint callbacks; it rebuilds the input properties and starts a background fetch of balances.
 * ExecuteTransfer and Mint check their inputs, call the stored callbacks, and refetch balances
 * when a callback reports success. IsVisible stays false until address, token, history and network
 * are all set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Model;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Shared
{
    public partial class TokenHistory
    {
        [Inject]
        NetworkService NetworkService { get; set; }
        [Inject]
        SubscribeHandler SubscribeHandler { get; set; }

        [Inject] ServiceClient Client { get; set; }

        [Inject] IJSRuntime JsRuntime { get; set; }

        private string _address;
        private ContractMetadata _token;
        private IList<TokenBalance> _history;
        private MoneyProperty _amountProperty;
        private MoneyProperty _mintProperty;
        private AddressProperty _addressProperty = new AddressProperty { Name = "To" };
        private Network _network;

        /// <summary>
        /// Placeholder that reports failure, so a transfer does nothing until TryUpdate supplies
        /// the real callback.
        /// </summary>
        private Func<MoneyProperty, AddressProperty, Task<bool>> _executeTransfer =
            (_, _) => Task.FromResult(false);
        private Func<MoneyProperty, Task<bool>> _mint;


        public bool IsVisible => _history != null 
                                 && _token != null 
                                 && !string.IsNullOrWhiteSpace(_address) 
                                 && _network != null;

        public bool TryUpdate(ContractMetadata token, Func<MoneyProperty, AddressProperty, Task<bool>> executeTransfer, Func<MoneyProperty, Task<bool>> mint)
        {
            // A null token gives a null address, which later clears the history.
            var address = token?.GetAddress(token.SelectedBlockchainKind);
            // Only an address change counts as an update; reselecting the same token gives false,
            // so no re-render is forced.
            var needsUpdate = address != _address;
            _executeTransfer = executeTransfer;
            _mint = mint;
            _address = address;
            _token = token;
            if (_token != null)
            {
                _network = NetworkService.GetNetwork(_token?.GetIsland(token.SelectedBlockchainKind));
                _mintProperty = new MoneyProperty(new Currency(_token.Object, _token.Symbol, _address,
                    (_token as TokenMetadata)?.Decimals ?? 0), new WorkflowFeatures(_token))
                {
                    Name = "NewSupply"
                };
                _amountProperty = new MoneyProperty(new Currency(_token.Object, _token.Symbol, _address,
                    (_token as TokenMetadata)?.Decimals ?? 18), new WorkflowFeatures(_token))
                {
                    Name = "Value"
                };
            }

            if (string.IsNullOrEmpty(_address))
                _history = null;
            else
            {
                // An empty list, not null, makes the component visible while the fetch is still
                // running.
                _history = new List<TokenBalance>();
                UpdateBalance(token, needsUpdate);
                if (needsUpdate) StateHasChanged();
            }

            return needsUpdate;
        }

        private void UpdateBalance(ContractMetadata token, bool needsUpdate)
        {
            // Fire-and-forget: TryUpdate returns before the balances arrive.
            Task.Run(async () => {
                try
                {
                    var history = await Client.GetTokenBalances(token);
                    // Drops a stale result when another token was selected during the await,
                    // compared by reference.
                    if (token != _token) return;
                    _history = history;
                }
                catch (Exception ex)
                {
                    // On failure the error text goes to a page-side script function and the
                    // history keeps its previous value.
                    await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
                }
                
                // Forces a re-render only when the caller asked for one.
                if (needsUpdate) StateHasChanged();
            });
        }

        private async Task Copy(string address)
        {
            await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", address);
        }

        private async Task ExecuteTransfer()
        {
            // Needs a parsable positive amount and a non-blank recipient; for example "0" or an
            // empty recipient skips the transfer without a message.
            if (decimal.TryParse(_amountProperty.DecimalValue, out var value) &&
                value > 0 &&
                !string.IsNullOrWhiteSpace(_addressProperty.Value))
            {
                if (await _executeTransfer(_amountProperty, _addressProperty))
                {
                    // Inputs are reset only after the callback reports success, then balances are
                    // refetched with a forced re-render.
                    _addressProperty.Value = string.Empty;
                    _amountProperty.DecimalValue = "0";
                    UpdateBalance(_token, true);

                }
            }
        }

        private async Task Mint()
        {
            // Only a parsable amount above zero reaches the mint callback.
            if (decimal.TryParse(_mintProperty.DecimalValue, out var value) &&
                value > 0)
            {
                if (await _mint(_mintProperty))
                {
                    _mintProperty.DecimalValue = "0";
                    UpdateBalance(_token, true);

                }
            }
        }
    }
}
