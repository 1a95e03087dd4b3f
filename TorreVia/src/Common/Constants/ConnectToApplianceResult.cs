/*
 * Outcomes of connecting to an appliance; ConnectionFailed is pinned to 0, so an unset value reads
 * as failure.
 */
namespace TorreVia.Common.Constants
{
    public enum ConnectToApplianceResult
    {
        ConnectionFailed = 0,
        ConnectionSucceeded,
        BLEIsNotTurnedOn,
        BLEError,
        BLEScanTimeout,
        BLEConnectionLost,
        BLETimeout,
        BLEStartScanError,
        BLEBondingError,
        BLEBondingErrorPeerRemovedBond,
    }
}
