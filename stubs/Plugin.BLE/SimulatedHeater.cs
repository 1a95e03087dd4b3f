// Stand-in for the heaters at the other end of Plugin.BLE: simulated appliances in set-up mode. Each
// advertises under its Bluetooth name with service 0x5000, accepts connections, keeps the bytes written to
// each characteristic and answers reads with them. Its Wi-Fi join: once 2000 is written to the connection
// status (5012) it reads back 2000, then each later read moves on: 1000, 400, 0 (connected). When
// TORREVIA_HEATER_WIFI_PASSWORD is set and the written Wi-Fi password differs, the later reads give 1
// (failed) instead. Identity: TORREVIA_HEATER_ID (12 hex digits each, comma-separated, one heater each; default
// 0A1B2C3D4E5F,1F2E3D4C5B6A), TORREVIA_HEATER_BLE_NAME (the names in the same order; default "TV-" + the last 4
// digits of each id). Their security codes (TORREVIA_HEATER_CODE) are the cloud's business.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE
{
    public sealed class SimulatedHeater : IDevice
    {
        internal static readonly Guid ServiceId = Uuid(0x5000);
        static readonly Guid StatusId = Uuid(0x5012), PasswordId = Uuid(0x5002);
        static IReadOnlyList<SimulatedHeater> devices;

        /// <summary>The heaters in range: one per id of TORREVIA_HEATER_ID, advertising the name at the same place
        /// in TORREVIA_HEATER_BLE_NAME (the appliance's BLEIdentifier).</summary>
        internal static IReadOnlyList<SimulatedHeater> Devices => devices ?? (devices = Settings("TORREVIA_HEATER_ID", "0A1B2C3D4E5F,1F2E3D4C5B6A")
            .Select((id, i) => new SimulatedHeater(id.ToUpperInvariant(), Settings("TORREVIA_HEATER_BLE_NAME", "").ElementAtOrDefault(i))).ToList());

        readonly object gate = new object();
        readonly Service service;
        object nativeDevice;
        int joinStep = -1;   // -1: no Wi-Fi join under way; else the number of status reads since 2000 was written
        bool joinFails;

        SimulatedHeater(string applianceId, string bleName)
        {
            // Bluetooth ids of Android devices are built from the address; the appliance id has its shape.
            Id = Guid.TryParse("00000000-0000-0000-0000-" + applianceId, out var id) ? id : Guid.NewGuid();
            Name = string.IsNullOrEmpty(bleName) ? "TV-" + applianceId.Substring(Math.Max(0, applianceId.Length - 4)) : bleName;
            // Characteristic (16-bit UUID), largest value, readable, writable, first value.
            service = new Service(this, new[]
            {
                new Characteristic(this, 0x2001, 3, true, false, new byte[] { 0x00, 0x02, 0x01 }),   // firmware 2.1
                new Characteristic(this, 0x5001, 32, true, true),
                new Characteristic(this, 0x5002, 32, false, true),
                new Characteristic(this, 0x5003, 4, true, true),
                new Characteristic(this, 0x5004, 4, true, true),
                new Characteristic(this, 0x5005, 4, true, true),
                new Characteristic(this, 0x5006, 4, true, true),
                new Characteristic(this, 0x5007, 4, true, true),
                new Characteristic(this, 0x5008, 4, true, true),
                new Characteristic(this, 0x5009, 2, true, true),
                new Characteristic(this, 0x5010, 32, true, true),
                new Characteristic(this, 0x5011, 32, false, true),
                new Characteristic(this, 0x5012, 2, true, true, new byte[2]),
                new Characteristic(this, 0x5013, 32, true, true),
                new Characteristic(this, 0x5014, 1, true, true),
                new Characteristic(this, 0x5015, 1, true, true),
                new Characteristic(this, 0x5016, 1, true, true),
            });
        }

        public Guid Id { get; }
        public string Name { get; }
        public DeviceState State { get; internal set; }

        public object NativeDevice => nativeDevice ?? (nativeDevice = CrossBluetoothLE.NativeDeviceFactory?.Invoke(this));

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            EnsureConnected(cancellationToken);
            return Task.FromResult<IReadOnlyList<IService>>(new IService[] { service });
        }

        public Task<int> RequestMtuAsync(int requestValue)
        {
            EnsureConnected(default);
            return Task.FromResult(Math.Min(requestValue, 247));
        }

        internal void EnsureConnected(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (State != DeviceState.Connected) throw new InvalidOperationException($"{Name} is not connected.");
        }

        /// <summary>The value a read of the characteristic gives now (the Wi-Fi join moves on per status read).</summary>
        internal byte[] OnRead(Characteristic characteristic)
        {
            lock (gate)
            {
                if (characteristic.Id == StatusId && joinStep >= 0)
                {
                    ushort[] steps = { 2000, 1000, 400, 0 };
                    ushort status = joinStep == 0 ? (ushort)2000 : joinFails ? (ushort)1 : steps[Math.Min(joinStep, steps.Length - 1)];
                    joinStep++;
                    characteristic.Value = new[] { (byte)(status & 0xFF), (byte)(status >> 8) };
                    if (status == 0 || status == 1) joinStep = -1;
                }
                return (byte[])characteristic.Value.Clone();
            }
        }

        internal void OnWritten(Characteristic characteristic)
        {
            lock (gate)
            {
                var value = characteristic.Value;
                if (characteristic.Id != StatusId || value.Length != 2 || (value[0] | value[1] << 8) != 2000) return;
                var wanted = Environment.GetEnvironmentVariable("TORREVIA_HEATER_WIFI_PASSWORD");
                var written = Encoding.UTF8.GetString(service.Characteristics.First(c => c.Id == PasswordId).Value).TrimEnd('\0');
                joinFails = !string.IsNullOrEmpty(wanted) && written != wanted;
                joinStep = 0;
            }
        }

        static Guid Uuid(int shortId) => new Guid($"0000{shortId:X4}-0000-1000-8000-00805F9B34FB");

        static string[] Settings(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return (string.IsNullOrWhiteSpace(value) ? fallback : value).Split(',').Select(v => v.Trim()).ToArray();
        }

        sealed class Service : IService
        {
            public Service(SimulatedHeater heater, Characteristic[] characteristics)
            {
                Heater = heater;
                Characteristics = characteristics;
            }

            SimulatedHeater Heater { get; }
            public IReadOnlyList<Characteristic> Characteristics { get; }

            public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
            {
                Heater.EnsureConnected(default);
                return Task.FromResult<IReadOnlyList<ICharacteristic>>(Characteristics.ToList<ICharacteristic>());
            }
        }

        internal sealed class Characteristic : ICharacteristic
        {
            readonly SimulatedHeater heater;
            readonly int maxLength;
            readonly bool readable, writable;

            public Characteristic(SimulatedHeater heater, int shortId, int maxLength, bool readable, bool writable, byte[] value = null)
            {
                this.heater = heater;
                this.maxLength = maxLength;
                this.readable = readable;
                this.writable = writable;
                Id = Uuid(shortId);
                Value = value ?? new byte[0];
            }

            public Guid Id { get; }
            internal byte[] Value { get; set; }

            public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
            {
                heater.EnsureConnected(cancellationToken);
                if (!readable) throw new InvalidOperationException($"Characteristic {Id} is not readable.");
                return Task.FromResult(heater.OnRead(this));
            }

            /// <summary>False (a rejected write) when not writable or longer than the characteristic holds.</summary>
            public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
            {
                heater.EnsureConnected(cancellationToken);
                if (!writable || data == null || data.Length > maxLength) return Task.FromResult(false);
                lock (heater.gate) Value = (byte[])data.Clone();
                heater.OnWritten(this);
                return Task.FromResult(true);
            }
        }
    }
}
