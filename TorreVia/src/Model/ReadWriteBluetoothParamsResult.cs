using System.Collections.Generic;
using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    /// <summary>
    /// Result of a Bluetooth parameter read or write; which collection is filled depends on whether
    /// the call failed or succeeded.
    /// </summary>
    public class ReadWriteBluetoothParamsResult
    {
        /// Failed Parameters - If the result is "failed", show all failed param ids along with the failure type
        public Dictionary<string, EFailedBleReadWriteType> FailedParams { get; set; }

        // Updated Parameters - If the result is "successful", then list of updated parameters will be added
        public List<BluetoothParameters.BluetoothParameter> BluetoothParameters { get; set; }
    }
}
