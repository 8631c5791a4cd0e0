/*
 * Runs one system inventory scan with the operation's cancellation token and returns the scanned
 * inventory wrapped as InventoryData, declaring an empty stage list.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.Update.Operations
{
    internal sealed class GetInventoryDataOperation : UpdateOperation
    {
        #region Constructor(s)

        public GetInventoryDataOperation(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null) :
            base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
        }

        #endregion

        #region Methods

        protected override StageWeight[] StagesToPerform => 
            new StageWeight[0];

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            Inventory systemInventory = GetSystemInventory(cancellationToken, true);

            return new InventoryData(systemInventory);
        }

        #endregion
    }
}
