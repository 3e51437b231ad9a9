using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Services.Flow
{
    public abstract partial class EthereumRpcBasedFlow
    {
        /// <summary>The Solidity source of the contract, printed by the service.</summary>
        public async Task<string> Print(ContractMetadata contract, bool flatten = true)
        {
            return await _serviceClient.PrintSolidity(contract, flatten);
        }
    }
}
