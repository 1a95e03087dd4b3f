// Stand-in for Plugin.BLE's CrossBluetoothLE and adapter (2.x shape), written from TorreVia's calls: the
// phone's Bluetooth LE, switched on, with the simulated heaters in range (SimulatedHeater.cs). A scan
// reports each heater once (unless something is connected to it), then ends at ScanTimeout (raising
// ScanTimeoutElapsed) or when stopped; events come on the thread that started the scan.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static readonly BluetoothLE current = new BluetoothLE();

        public static IBluetoothLE Current => current;

        /// <summary>
        /// Set by the host: makes the platform object behind a device (IDevice.NativeDevice, on Android a
        /// BluetoothDevice, which the Android project bonds through). Without it NativeDevice is null.
        /// </summary>
        public static Func<IDevice, object> NativeDeviceFactory { get; set; }

        /// <summary>Set by the host: whether the platform has a bond with a device (Android lists bonded devices).</summary>
        public static Func<IDevice, bool> IsBonded { get; set; }
    }

    /// <summary>The phone's Bluetooth: On unless the host switches it (State's setter raises StateChanged).</summary>
    public class BluetoothLE : IBluetoothLE
    {
        BluetoothState state = BluetoothState.On;

        internal BluetoothLE() { }

        public BluetoothState State
        {
            get => state;
            set
            {
                var old = state;
                state = value;
                if (old != value) StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, value));
            }
        }

        public IAdapter Adapter { get; } = new Adapter();

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    internal sealed class Adapter : IAdapter
    {
        readonly List<IDevice> connected = new List<IDevice>();
        CancellationTokenSource scan;

        public bool IsScanning => scan != null;
        public int ScanTimeout { get; set; } = 10000;
        public ScanMode ScanMode { get; set; }

        public IReadOnlyList<IDevice> ConnectedDevices { get { lock (connected) return connected.ToList(); } }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            if (CrossBluetoothLE.Current.State != BluetoothState.On) throw new InvalidOperationException("Bluetooth is off.");
            if (scan != null) return;
            var mine = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            scan = mine;
            try
            {
                var started = DateTime.UtcNow;
                // The heater advertises about twice a second.
                await Task.Delay(500, mine.Token);
                foreach (var heater in SimulatedHeater.Devices.Where(h => h.State == DeviceState.Disconnected))
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = heater });
                var left = TimeSpan.FromMilliseconds(ScanTimeout) - (DateTime.UtcNow - started);
                if (left > TimeSpan.Zero) await Task.Delay(left, mine.Token);
                if (scan == mine) scan = null;
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                if (scan == mine) scan = null;
                mine.Dispose();
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            var running = scan;
            scan = null;
            try { running?.Cancel(); } catch (ObjectDisposedException) { }
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (!(device is SimulatedHeater heater)) throw new ArgumentException("Unknown device.", nameof(device));
            if (CrossBluetoothLE.Current.State != BluetoothState.On) throw new InvalidOperationException("Bluetooth is off.");
            if (heater.State == DeviceState.Connected) return;
            heater.State = DeviceState.Connecting;
            try
            {
                await Task.Delay(200, cancellationToken);
            }
            catch
            {
                heater.State = DeviceState.Disconnected;
                throw;
            }
            heater.State = DeviceState.Connected;
            lock (connected) connected.Add(heater);
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            bool removed;
            lock (connected) removed = connected.Remove(device);
            if (device is SimulatedHeater heater) heater.State = DeviceState.Disconnected;
            if (removed) DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        /// <summary>The devices connected now, then the bonded ones (bonds are the platform's: see IsBonded).</summary>
        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            return ConnectedDevices.Union(SimulatedHeater.Devices.Where(h => CrossBluetoothLE.IsBonded?.Invoke(h) == true))
                .Where(d => services == null || services.Length == 0 || (d is SimulatedHeater && services.Contains(SimulatedHeater.ServiceId)))
                .ToList();
        }
    }
}
