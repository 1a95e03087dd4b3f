/*
 * Defines the base for device settings exchanged over Bluetooth LE, each tied to one GATT
 * characteristic and service. A subclass keeps the setting in typed form and converts it with
 * GetBytesFromObject and SetObjectFromBytes, and the Value property is the byte view that runs
 * those conversions on every read and write. The JSON subtype attributes let a serialized
 * parameter be read back into the right subclass by its UUID key, with unmatched keys becoming
 * UnknownExpression. The other members carry access flags and the discovered characteristic, and
 * they are left out of JSON.
 */
using TorreVia.Common.Constants;
using JsonSubTypes;
using MobileControls.Common.Validation;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using Prism.Ioc;
using System.Threading;
using Xamarin.Forms;

namespace TorreVia.Model.BluetoothParameters
{
    // Each UUID string is mapped to its concrete subtype so JsonSubtypes can pick the class when
    // deserializing; a new subtype needs its own entry here, or its JSON falls to the fallback
    // type.
    [JsonSubtypes.KnownSubType(typeof(SsidParameter), "00005001-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(PasswordParameter), "00005002-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(StaticIpParameter), "00005003-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(StaticNetmaskParameter), "00005004-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(StaticGatewayParameter), "00005005-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(Dns1Parameter), "00005006-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(Dns2Parameter), "00005007-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyServerParameter), "00005008-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyPortParameter), "00005009-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyUsernameParameter), "00005010-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyPasswordParameter), "00005011-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ConnectionStatusParameter), "00005012-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ConnectionStatusStringParameter), "00005013-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ConnectionTypeParameter), "00005014-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(DhcpStaticIpParameter), "00005015-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(DhcpManualProxyParameter), "00005016-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.FallBackSubType(typeof(UnknownExpression))]
    public abstract class BluetoothParameter : ValidatableBase
    {
        // Sets the fixed identity and access flags, which are all get-only, so a subclass has to
        // pass them through this constructor.
        protected BluetoothParameter(string GattCharacteristicsUuid, string parameterId16Bit, string GattCharService, short parameterSize, bool isReadable = true, bool isWritable = true,
            bool includeInPeriodicRead = true, bool isWriteWithResponse = false)
        {
            BluetoothParamId = GattCharacteristicsUuid;
            ParameterId16Bit = parameterId16Bit;
            ServiceId = GattCharService;
            IsReadable = isReadable;
            IsWriteable = isWritable;
            ParameterSize = parameterSize;
            IncludeInPeriodicRead = includeInPeriodicRead;
        }

        public string BluetoothParamId { get; }

        private byte[] _value;
        public byte[] Value
        {
            // Every read rebuilds the bytes from the subclass state, so _value only holds whatever
            // was last read or written, and the subclass fields stay the source of truth.
            get
            {
                _value = GetBytesFromObject();
                return _value;
            }
            set
            {
                // The comparison calls the getter, so it tests a freshly built array against the
                // incoming one; object.Equals on arrays compares references, so a different array
                // with the same bytes still counts as a change.
                if (Equals(Value, value)) return;
                _value = value;
                // The bytes are decoded into the subclass state before the notification, so
                // listeners that read Value get bytes built from the new state.
                SetObjectFromBytes(_value);
                OnPropertyChanged(nameof(Value));
            }
        }

        // Members marked JsonIgnore are not written to JSON; BluetoothParamId and Value are the
        // base members that are.
        [JsonIgnore]
        public string ParameterId16Bit { get; }
        [JsonIgnore]
        public string ServiceId { get; }
        [JsonIgnore]
        public bool IsReadable { get; }
        [JsonIgnore]
        public bool IsWriteable { get; }
        [JsonIgnore]
        public short ParameterSize { get; }
        [JsonIgnore]
        public bool IncludeInPeriodicRead { get; }

        private ICharacteristic discoveredCharacteristic;

        // Holds the characteristic found on the connected device; it exists only at runtime, and
        // setting the same instance again raises no notification.
        [JsonIgnore]
        public ICharacteristic DiscoveredCharacteristic
        {
            get => discoveredCharacteristic;
            set
            {
                if (Equals(discoveredCharacteristic, value)) return;
                discoveredCharacteristic = value;
                OnPropertyChanged(nameof (DiscoveredCharacteristic));
            }
        }

        #region Abstract Methods

        // Value reads through GetBytesFromObject and writes through SetObjectFromBytes, so writing
        // bytes and reading them back only gives the same bytes if the two methods undo each
        // other.
        public abstract byte[] GetBytesFromObject();
        public abstract void SetObjectFromBytes(byte[] data);
        #endregion
        [JsonIgnore]
        protected CancellationTokenSource cancellationTokenSource;
    }
}
