/*
 * Manages one Bluetooth LE connection at a time through the Plugin.BLE adapter: scanning,
 * connecting with retries, bonding, discovering characteristics, and reading or writing parameter
 * values by characteristic GUID. A caller typically runs StartScanning, passes a found device to
 * PairWithDevice, and only then calls ReadBluetoothParameters or WriteBluetoothParameters. Both of
 * those throw until PairWithDevice has filled BleDevice with characteristics. BleDevice and the
 * cancellation source are shared state: most operations replace the source first, and disconnect
 * events, IsADeviceConnected and CloseActiveBleConnectionsIfAny all clear BleDevice. Adapter calls
 * that must run on the UI thread go through OnMainThreadAsync, so callers can still await them and
 * see their exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorreVia.BLE;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Model;
using BluetoothParameters = TorreVia.Model.BluetoothParameters;
using MobileControls.Common.Utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;

namespace TorreVia.Services
{
    /// <summary>
    /// The state here is mutable and has no locking, so overlapping calls on one instance replace
    /// each other's cancellation source and BleDevice.
    /// </summary>
    public class BleService
    {
        /// <summary>
        /// Holds the paired device, its discovered characteristics and its appliance ID; null means
        /// there is no usable connection. PairWithDevice builds it. It is set back to null by the
        /// adapter's disconnect and connection-lost events, by IsADeviceConnected when the device
        /// has left the adapter's connected list, and by CloseActiveBleConnectionsIfAny.
        /// </summary>
        public BleDevice BleDevice;

        /// <summary>
        /// Shared by the BLE calls in this class. Each operation swaps in a fresh source, mostly
        /// with a 5-second CancelAfter, so a timeout left over from an earlier step does not cancel
        /// a later one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public BleService()
        {
            // Created without a timeout so the field is not null before the first operation
            // replaces it.
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// StartScanning calls this before each new scan, so a new scan does not start on top of
        /// one that is still running.
        /// </summary>
        static public async Task StopScanning()
        {
            await BleService.OnMainThreadAsync(async () =>
            {
                await CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
            });
        }

        /// <summary>
        /// Device.BeginInvokeOnMainThread only queues work and returns at once; the
        /// TaskCompletionSource makes the caller wait until the async action has actually finished
        /// on the UI thread.
        /// </summary>
        static public async Task OnMainThreadAsync(Func<Task> action)
        {
            var tcs = new TaskCompletionSource<object>();
            // This lambda becomes an async void delegate, so an exception thrown inside it cannot
            // reach the caller on its own. Catching it and passing it to SetException rethrows it
            // at the await below.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action();
                    // The object is a placeholder result; only the completion of the task matters.
                    tcs.SetResult(new object());
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            // No timeout is applied here, so this await lasts exactly as long as the action does.
            await tcs.Task;
        }

        /// <summary>
        /// Writes each parameter to the characteristic whose GUID equals its BluetoothParamId and
        /// reports which writes succeeded and which failed, without stopping at the first failure.
        /// Both guards throw instead of returning a result: a missing or dropped device gives
        /// DeviceNotConnectedException, and an empty characteristic list gives
        /// CharacteristicsNotDiscovered.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> WriteBluetoothParameters(List<BluetoothParameters.BluetoothParameter> parametersToWrite)
        {
            // IsADeviceConnected also clears BleDevice when the device has dropped, so once this
            // guard fails the caller has to pair again.
            if (BleDevice == null || !IsADeviceConnected()) { throw new DeviceNotConnectedException("No device connected"); }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0) { throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name); }

            List<BluetoothParameters.BluetoothParameter> parametersWritten = new List<BluetoothParameters.BluetoothParameter>();
            // Keyed by BluetoothParamId. Each non-null parameter ends up either in
            // parametersWritten or here; null entries end up in neither.
            var failedParams = new Dictionary<string, EFailedBleReadWriteType>();

            foreach (var item in parametersToWrite)
            {
                if (item == null)
                {
                    continue;
                }

                try
                {
                    // new Guid throws FormatException for an ID that is not in GUID format; the
                    // catch below records that parameter as CharacteristicFailedWrite.
                    var characteristic = BleDevice?.Characteristics.FirstOrDefault(x => x.Id == new Guid(item.BluetoothParamId));
                    if (characteristic != null)
                    {
                        // Each parameter gets its own 5-second budget for the write.
                        ResetCancellationToken(5000);

                        // Dispatch uses the exact string. An ID that differs only in letter case
                        // from a listed one still parses to the same GUID and finds the
                        // characteristic, but it falls into the default branch and is read back.
                        switch (item.BluetoothParamId)
                        {
                            // These four IDs are written without a read-back. Success rests only
                            // on the write result, and the item's value is not refreshed from the
                            // device.
                            case "00005002-0000-1000-8000-00805F9B34FB":
                            case "00005011-0000-1000-8000-00805F9B34FB":
                            case "00005001-0000-1000-8000-00805F9B34FB":
                            case "00005010-0000-1000-8000-00805F9B34FB":
                                var writeResult = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);

                                if (writeResult)
                                {
                                    parametersWritten.Add(item);
                                }
                                else
                                {
                                    // Throwing sends the item to the catch below, so a false write
                                    // result is recorded in the same way as an exception.
                                    throw new ReadWriteCharacteristicException("Write result was false");
                                }
                                break;

                            default:
                                // All other IDs are verified: the value is written, read back, and
                                // accepted only if the device returns exactly the bytes that were
                                // sent.
                                var written = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);

                                if (written)
                                {
                                    // A new 5-second source for the read-back, so a slow write
                                    // does not shorten the time left for the read.
                                    ResetCancellationToken(5000);

                                    var bytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);

                                    // For example, writing {0x01, 0x02} and reading back {0x01,
                                    // 0x02} accepts the item. Reading back {0x01, 0x00} throws,
                                    // and the item lands in failedParams as
                                    // CharacteristicFailedWrite even though the write itself
                                    // reported success.
                                    if (ByteArrayHelper.AreArraysEqual(item.Value, bytes))
                                    {
                                        // At this point the bytes read back equal the bytes sent,
                                        // so the item's object reflects the confirmed device
                                        // value.
                                        item.SetObjectFromBytes(bytes);
                                        parametersWritten.Add(item);
                                    }
                                    else
                                    {
                                        throw new ReadWriteCharacteristicException("Sanity read does not have new value");
                                    }

                                    bytes = null;
                                }
                                else
                                {
                                    throw new ReadWriteCharacteristicException("Write result was false");
                                }
                                break;
                        }
                    }

                    else
                    {
                        // A characteristic missing from the discovered list is recorded as
                        // CharacteristicNotDiscovered rather than as a failed write.
                        Logger.LogEvent("CHARACTERISTIC NOT DISCOVERED: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name, nameof(WriteBluetoothParameters), typeof(BleService).ToString());
                        failedParams.Add(item.BluetoothParamId, EFailedBleReadWriteType.CharacteristicNotDiscovered);
                    }
                }
                catch (Exception ex)
                {
                    // Token timeouts, false writes and failed read-backs all end here as
                    // CharacteristicFailedWrite, and the loop goes on with the next parameter.
                    Logger.LogEvent("COULD NOT WRITE PARAM: ID: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + " : " + ex.Message, nameof(WriteBluetoothParameters), typeof(BleService).ToString());
                    failedParams.Add(item.BluetoothParamId, EFailedBleReadWriteType.CharacteristicFailedWrite);
                }
            }

            // With an empty input list, both collections come back empty.
            ReadWriteBluetoothParamsResult response = new ReadWriteBluetoothParamsResult()
            {
                BluetoothParameters = parametersWritten,
                FailedParams = failedParams
            };

            return response;
        }

        /// <summary>
        /// Connects to a scanned device, bonds with it, collects every characteristic and confirms
        /// the link by reading a status characteristic. It returns true only when all of that
        /// worked. A bonding failure or a failed status read returns false, but an empty service
        /// list throws CouldNotDiscoverServicesException. A PeerRemovedBondException from
        /// ConnectToDevice is not caught here either.
        /// </summary>
        public async Task<bool> PairWithDevice(IDevice device, string applianceId)
        {
            // because bond broken in another app
            if (Device.RuntimePlatform == "Android" && device.State == DeviceState.Disconnected)
            {
                // On Android, a disconnected device has its old bond removed first, followed by a
                // 1.5-second pause, so bonding later starts from a clean state; other platforms
                // skip this step.
                DependencyService.Get<IBluetoothExtension>().RemoveBond(device);
                await Task.Delay(1500);
            }

            Logger.LogEvent("Connecting to BLE device: " + device.Name + ".", nameof(PairWithDevice), nameof(BleService));
            // ConnectToDevice tries up to ten times and returns null if the device never appears
            // among the adapter's connected devices.
            var targetBleDevice = await ConnectToDevice(device);

            // After a 2-second settle, a second round of connection attempts runs, but only if the
            // first result is missing or not connected.
            await Task.Delay(2000);

            if (targetBleDevice?.State != DeviceState.Connected)
            {
                targetBleDevice = await ConnectToDevice(device);
            }

            // BleDevice is replaced even when the connection failed, so any earlier
            // characteristics are discarded. With a null TargetBleDevice, IsADeviceConnected
            // reports false.
            BleDevice = new BleDevice
            {
                Characteristics = new List<ICharacteristic>(),
                ApplianceId = applianceId,
                TargetBleDevice = targetBleDevice
            };

            if (BleDevice.TargetBleDevice == null)
            {
                return false;
            }

            await Task.Delay(1000);

            // Bonding goes through a platform-specific dependency service. If it reports false,
            // the method waits 3 seconds and returns false with an empty characteristic list.
            if (await DependencyService.Get<IBluetoothExtension>().CreateBond(device))
            {
                // The services lookup below uses whichever source was created last: this 5-second
                // one, or, if the reconnect branch runs, the 10-second one from ConnectToDevice's
                // final attempt.
                ResetCancellationToken(5000);

                Logger.LogEvent("Getting services: " + device.Name + ".", nameof(PairWithDevice), nameof(BleService));

                // The state checked here is the passed-in device's. A reconnect rebuilds BleDevice
                // with an empty characteristic list, and the method returns false if that
                // reconnect fails.
                if (device.State != DeviceState.Connected)
                {
                    targetBleDevice = await ConnectToDevice(device);

                    BleDevice = new BleDevice
                    {
                        Characteristics = new List<ICharacteristic>(),
                        ApplianceId = applianceId,
                        TargetBleDevice = targetBleDevice
                    };

                    if (BleDevice.TargetBleDevice == null)
                    {
                        return false;
                    }
                }

                var services = await BleDevice.TargetBleDevice.GetServicesAsync(_cancellationTokenSource.Token);

                if (services == null || services.Count == 0)
                {
                    // This exception propagates to the caller instead of becoming a false return.
                    throw new CouldNotDiscoverServicesException("Could not discover services");
                }

                Logger.LogEvent("Getting characteristics: " + device?.Name + ".", nameof(PairWithDevice), nameof(BleService));
                foreach (var service in services)
                {
                    // Characteristics from all services go into one flat list, which the read and
                    // write methods search by GUID.
                    BleDevice.Characteristics.AddRange(await service.GetCharacteristicsAsync());
                }

                // A device that connected and bonded but cannot answer the status read still
                // yields false, although its characteristics stay in BleDevice.
                var result = await ReadWiFiCharacteristicToTestConnection();

                return result;
            }

            // Reached only when bonding reports false.
            await Task.Delay(3000);

            return false;
        }

        /// <summary>
        /// Starts a scan lasting timeout milliseconds, 15 seconds by default. Before that it stops
        /// any previous scan and, by default, disconnects every connected device. If the adapter
        /// state is anything other than On, it throws BluetoothNotSwitchedOnException and does
        /// nothing else.
        /// </summary>
        public async Task StartScanning(int timeout = 15000, bool closeExistingConnections = true)
        {
            bool adapterPoweredOn = false;

            if (CrossBluetoothLE.Current.State == BluetoothState.On)
            {
                adapterPoweredOn = true;
            }

            if (adapterPoweredOn)
            {
                await StopScanning();

                CrossBluetoothLE.Current.Adapter.ScanMode = ScanMode.LowLatency;
                CrossBluetoothLE.Current.Adapter.ScanTimeout = timeout;

                // Unsubscribing before subscribing keeps exactly one subscription per event
                // however many scans are started, so the handler does not fire several times. One
                // handler serves both a normal disconnect and a lost connection.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += Adapter_DeviceDisconnected;

                // Scanning fails if already connected to another device, so do we close active connections?
                if (closeExistingConnections)
                {
                    // This also sets BleDevice to null, so any earlier pairing has to be redone
                    // after such a scan.
                    await CloseActiveBleConnectionsIfAny();
                }

                await Task.Delay(300);

                // This source has no CancelAfter. The adapter's ScanTimeout ends the scan, and
                // StopScanning can end it earlier.
                _cancellationTokenSource = new CancellationTokenSource();

                await BleService.OnMainThreadAsync(async ()=>
                {
                    await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(cancellationToken: _cancellationTokenSource.Token);
                });
            }
            else
            {
                throw new BluetoothNotSwitchedOnException("Bluetooth is not switched on");
            }
        }

        /// <summary>
        /// Reads each parameter's characteristic and stores the bytes in the item through
        /// SetObjectFromBytes, collecting successes and failures per item as the write method does.
        /// The same two guards throw before any read when no device is connected or no
        /// characteristics were discovered.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> ReadBluetoothParameters(List<BluetoothParameters.BluetoothParameter> parametersToRead)
        {
            if (BleDevice == null || !IsADeviceConnected()) { throw new DeviceNotConnectedException("No device connected"); }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0) { throw new CharacteristicsNotDiscovered("Characterisitics not discovered: " + BleDevice?.TargetBleDevice?.Name); }

            List<BluetoothParameters.BluetoothParameter> paramsRead = new List<BluetoothParameters.BluetoothParameter>();
            var failedParams = new Dictionary<string, EFailedBleReadWriteType>();

            foreach (var item in parametersToRead)
            {
                if (item == null)
                {
                    continue;
                }

                try
                {
                    var characteristic = BleDevice?.Characteristics.FirstOrDefault(x => x.Id == new Guid(item.BluetoothParamId));
                    if (characteristic != null)
                    {
                        // A fresh 5-second budget per read, so one slow parameter does not use up
                        // the next one's time.
                        ResetCancellationToken(5000);

                        var bytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);

                        // The item passed in is updated in place, so the objects in the caller's
                        // list hold the new values as well as the returned list.
                        item.SetObjectFromBytes(bytes);

                        paramsRead.Add(item);

                        bytes = null;
                    }
                    else
                    {
                        Logger.LogEvent("CHARACTERISTIC NOT DISCOVERED: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name, nameof(ReadBluetoothParameters), typeof(BleService).ToString());
                        failedParams.Add(item.BluetoothParamId, EFailedBleReadWriteType.CharacteristicNotDiscovered);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogEvent("COULD NOT READ PARAM: ID: " + item?.BluetoothParamId + ". Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + " : " + ex.Message, nameof(ReadBluetoothParameters), typeof(BleService).ToString());
                    // Any exception, including a timeout or an ID that is not a GUID, is recorded
                    // as CharacteristicFailedRead, and the remaining parameters are still read.
                    failedParams.Add(item.BluetoothParamId, EFailedBleReadWriteType.CharacteristicFailedRead);
                }
            }

            ReadWriteBluetoothParamsResult response = new ReadWriteBluetoothParamsResult()
            {
                BluetoothParameters = paramsRead,
                FailedParams = failedParams
            };

            return response;
        }

        /// <summary>
        /// Disconnects every named device the adapter lists as connected. It logs and swallows each
        /// device's failure so that one bad device does not stop the rest.
        /// </summary>
        public async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
        {
            try
            {
                    // Copying into a list means the loop walks a snapshot rather than the
                    // adapter's live collection while devices are disconnected.
                    var connectedDevices = CrossBluetoothLE.Current.Adapter?.ConnectedDevices?.Select(x => x)?.ToList();

                    if (connectedDevices != null)
                    {
                        foreach (var device in connectedDevices)
                        {
                            try
                            {
                                // Devices with a null or empty name are skipped and stay
                                // connected.
                                if (!string.IsNullOrEmpty(device.Name))
                                {
                                await OnMainThreadAsync(async ()=>
                                {
                                    // Devices that are already disconnected are only logged, with
                                    // the same message a real disconnect gets.
                                    if (device.State != DeviceState.Disconnected)
                                    {
                                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(device);
                                        Logger.LogEvent("Device disconnected: " + device?.Name + ".", nameof(CloseActiveBleConnectionsIfAny), nameof(BleService));
                                    }
                                    else
                                    {
                                        Logger.LogEvent("Device disconnected: " + device?.Name + ".", nameof(CloseActiveBleConnectionsIfAny), nameof(BleService));
                                    }
                                });
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException(ex, nameof(CloseActiveBleConnectionsIfAny), nameof(BleService));
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CloseActiveBleConnectionsIfAny), nameof(BleService));
            }
            finally
            {
                // Runs even when listing the devices throws, so after this call the read and write
                // methods refuse to work until PairWithDevice runs again.
                BleDevice = null;
            }
        }

        /// <summary>
        /// Returns true only when BleDevice has a target and a device with the same Name is in the
        /// adapter's connected list. Matching is by name, not Id, so another connected device with
        /// that name also counts. When the target is missing from the list, this method also clears
        /// BleDevice.
        /// </summary>
        public bool IsADeviceConnected()
        {
            if (BleDevice != null && BleDevice.TargetBleDevice != null)
            {
                if (!CrossBluetoothLE.Current.Adapter.ConnectedDevices.Any(x => x.Name == BleDevice?.TargetBleDevice.Name))
                {
                    BleDevice = null;
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks a freshly paired link by reading the connection-status characteristic within 35
        /// seconds. If a version characteristic exists, it then reads the firmware version and
        /// requests an MTU of 35 when that version is 2.1 or later. It returns true only when the
        /// status read returns bytes. A missing status characteristic, a timeout or any other
        /// exception returns false, while a failed version read only sets the MTU flag to false.
        /// </summary>
        private async Task<bool> ReadWiFiCharacteristicToTestConnection()
        {
            bool result = false;

            try
            {
                var connectionStatusCharacteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid("00005012-0000-1000-8000-00805F9B34FB"));
                var versionNumberCharacteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid("00002001-0000-1000-8000-00805F9B34FB"));

                if (connectionStatusCharacteristic == null)
                {
                    throw new CharacteristicsNotDiscovered("ConnectionStatus Characteristic not discovered.  Id: 00005012-0000-1000-8000-00805F9B34FB");
                }

                if (versionNumberCharacteristic == null)
                {
                    Logger.LogEvent("VersionNumber Characteristic not discovered.  Id: 00002001-0000-1000-8000-00805F9B34FB", nameof(ReadWiFiCharacteristicToTestConnection), typeof(BleService).ToString());
                }

                Logger.LogEvent("Trying to read connection characteristic to verify BLE connection: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".", nameof(ReadWiFiCharacteristicToTestConnection), typeof(BleService).ToString());

                await Task.Delay(2000);

                // The 35-second source is created after the 2-second pause, so the pause does not
                // count against the read.
                ResetCancellationToken(35000);

                // Read fails without sleep after reconnect.
                var bytes = await connectionStatusCharacteristic.ReadAsync(_cancellationTokenSource.Token);

                if (bytes == null)
                {
                    Logger.LogEvent("Characteristic NOT read.  BYTES WERE NULL. Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".", nameof(ReadWiFiCharacteristicToTestConnection), typeof(BleService).ToString());
                    result = false;
                }
                else
                {
                    ResetCancellationToken(5000);

                    if (versionNumberCharacteristic != null)
                    {
                        string versionNumberBytes = string.Empty;
                        try
                        {
                            var versionBytes = await versionNumberCharacteristic.ReadAsync();
                            if (versionBytes != null)
                            {
                                // The hex text is used only by the log message in the catch below.
                                versionNumberBytes = BitConverter.ToString(versionBytes);

                                // V2.1.82 version bytes (0x00, 0x02, 0x01)
                                Version versionToCompare = new Version(versionBytes[1], versionBytes[2]);

                                // Our MINIMUM firmware version that supports an MTU change is Version 2.1
                                Version mminVersion = new Version("2.1");
                                // For example, the bytes {0x00, 0x01, 0x09} give version 1.9,
                                // which is below 2.1, so no MTU request is made; {0x00, 0x03,
                                // 0x00} give 3.0, which does request it. Fewer than three bytes
                                // throw IndexOutOfRangeException, and the catch below turns that
                                // into a false flag.
                                if (versionToCompare >= mminVersion)
                                {
                                    Logger.LogEvent("Trying to set mtu.", nameof(ReadWiFiCharacteristicToTestConnection), nameof(BleService));
                                    // The result of RequestMtuAsync is not inspected; the flag
                                    // becomes true once the call completes without throwing.
                                    await BleDevice.TargetBleDevice.RequestMtuAsync(35);
                                    Logger.LogEvent($"Mtu finished. Size returned: {35}", nameof(ReadWiFiCharacteristicToTestConnection), nameof(BleService));
                                    BleCache.FirmwareVersionAllowsMTURequest = true;
                                }
                                else
                                {
                                    BleCache.FirmwareVersionAllowsMTURequest = false;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failure here affects only the MTU decision. The status read has
                            // already succeeded, so the method still returns true.
                            BleCache.FirmwareVersionAllowsMTURequest = false;
                            Logger.LogEvent("Could not read firmware version number: bytes: " + versionNumberBytes + ".  Ex:" + ex.Message, nameof(ReadWiFiCharacteristicToTestConnection), typeof(BleService).ToString());
                        }
                    }

                    Logger.LogEvent("Characteristic read.", nameof(ReadWiFiCharacteristicToTestConnection), typeof(BleService).ToString());

                    // The device is shared through BleCache only after a successful status read.
                    BleCache.TargetBLEDevice = BleDevice.TargetBleDevice;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Note.  There are cases where it DOES fail, so keep this logic.
                Logger.LogEvent("Characteristic did not return: Appliance ID: " + BleDevice?.ApplianceId + ".  BLE Identifier: " + BleDevice?.TargetBleDevice?.Name + ".", nameof(ReadWiFiCharacteristicToTestConnection), typeof(BleService).ToString());
                Logger.LogException(ex, nameof(ReadWiFiCharacteristicToTestConnection), typeof(BleService).ToString(), BleDevice?.ApplianceId + " " + BleDevice?.TargetBleDevice?.Name);
            }

            return result;
        }

        /// <summary>
        /// Returns the adapter's connected instance of the device, connecting first if it is not
        /// already connected. Each of up to retryCount attempts (10 by default) gets a new
        /// 10-second cancellation source. An attempt counts as successful only when the device then
        /// appears in ConnectedDevices, not merely because ConnectToDeviceAsync returned. It
        /// returns null when every attempt fails, which with the defaults can take roughly 100
        /// seconds if each attempt runs to its timeout.
        /// </summary>
        private async Task<IDevice> ConnectToDevice(IDevice device, int retryCount = 10)
        {
            // - We want to sleep when scanning because otherwise we get errors on iOS
            // - Connection fails if already connected, so try to close active connections
            // - Appium triggered errors would happen without a retry - Error OperationInterruptedByUser

            Console.WriteLine("IS SCANNING: " + CrossBluetoothLE.Current.Adapter.IsScanning);
            Logger.LogEvent("Trying to connect to device.  BLE Identifier: " + device?.Name + ".", nameof(ConnectToDevice), nameof(BleService));

            // An already connected device is returned at once, and the cancellation source is left
            // untouched.
            var targetBLEDevice = CrossBluetoothLE.Current.Adapter.ConnectedDevices.FirstOrDefault(x => x.Id == device.Id);

            if (targetBLEDevice == null)
            {
                // This fixes errors returning concerning subscribing to reads in the next steps.
                // Sometimes it throws an error saying it could  "Peer removed pairing information"  Silly.
                // Sleeping didn't help fix that error.
                for (var retry = 0; retry < retryCount; retry++)
                {
                    // Replacing the shared source here means that, unless they reset it, later
                    // steps in PairWithDevice see the final attempt's source.
                    _cancellationTokenSource = new CancellationTokenSource();
                    _cancellationTokenSource.CancelAfter(10000);

                    try
                    {
                        Logger.LogEvent("Trying to connect to device. Retry attempt: " + retry + ". BLE Identifier: " + device?.Name + ".", nameof(ConnectToDevice), nameof(BleService));
                        await OnMainThreadAsync(async () =>
                        {
                            await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(device, new ConnectParameters(false, true), _cancellationTokenSource.Token);
                        });
                    }
                    catch(Exception ex)
                    {
                        // We've seen this error -  
                        // System.Exception: Error reading characteristic: Unknown ATT error. 0x0e.
                            // ^^^ Above error occurred on iOS on first test run.  Second test run - Exception: Error reading characteristic: The connection has timed out unexpectedly.
                            // Appium misconfiguration?
                            // IOS problem may also have been linked to the device command schedule, because the device was isolated
                            // to it's own app.  Versus the 2 apps before when we were using the legacy app to configure the schedule.
                        
                        if (ex.Message.Contains("Peer removed pairing information"))
                        {
                            // A lost-bond error is not retried: it leaves the loop and the method
                            // at once as PeerRemovedBondException.
                            throw new PeerRemovedBondException(ex.Message);
                        }
                        else
                        {
                            Logger.LogEvent("Device didn't connect.  Retry attempt: " + retry + ".  BLE Identifier: " + device?.Name + ".  Ex: " + ex.Message, nameof(ConnectToDevice), nameof(BleService));
                        }
                    }

                    // Success is judged by this lookup, so an attempt that threw but still left
                    // the device connected ends the loop.
                    targetBLEDevice = CrossBluetoothLE.Current.Adapter.ConnectedDevices.FirstOrDefault(x => x.Id == device.Id);

                    if (targetBLEDevice != null)
                    {
                        break;
                    }
                    else
                    {
                        Logger.LogEvent("Target Device null - device didn't connect.  Retry attempt: " + (retry + 1) + ".  BLE Identifier: " + device?.Name, nameof(ConnectToDevice), nameof(BleService));
                    }
                }
            }

            return targetBLEDevice;
        }
        
        /// <summary>
        /// Replaces the shared source rather than resetting it, so tokens already handed to running
        /// calls keep their own deadlines.
        /// </summary>
        private void ResetCancellationToken(int cancelAfter = 5000)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource.CancelAfter(cancelAfter);
        }

        /// <summary>
        /// Subscribed to both the disconnect and connection-lost events in StartScanning. After it
        /// runs, PairWithDevice has to rebuild BleDevice before any read or write can pass the
        /// connection guard.
        /// </summary>
        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // When we go to PostDemandCommand, the characteristics are still in BleDevice, so an exception
            // is thrown (not caught) with a reconnect that fails.
            BleDevice = null;
        }
    }
}
