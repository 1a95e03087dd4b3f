/*
 * Implements the shared Bluetooth extension interface on Android and registers it with
 * DependencyService; each method reaches the native BluetoothDevice behind a Plugin.BLE IDevice.
 * RemoveBond finds the device among the adapter's connected-or-paired devices and calls removeBond
 * through Java reflection. CreateBond starts pairing and polls the native bond state until it
 * settles, and GetBondState maps the native state onto EBondState. The bond methods catch and log
 * their own exceptions and return a fallback (nothing, false or None) instead of throwing.
 * OpenSettings and RequestPermissionAsync round out the interface.
 */
using Android.Bluetooth;
using Android.Content;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using AndroidBond = Android.Bluetooth.Bond;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.BluetoothExtension))]
namespace TorreVia.Droid.DependancyObjects
{
    public class BluetoothExtension : IBluetoothExtension
    {
        /// <summary>
        /// Acts only when a device with the same Id is among the system's connected-or-paired
        /// devices; otherwise it returns silently. The lookup matches by Id, but the reflective
        /// call runs on the passed device's NativeDevice, not on the matched entry.
        /// </summary>
        public void RemoveBond(IDevice device)
        {
            try
            {
                var bondedDevices = CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices();
                var bondedDevice = bondedDevices.FirstOrDefault(x => x.Id == device.Id);
                if (bondedDevice != null)
                {
                    MobileControls.Common.Utils.Logger.LogEvent("Found exisitng bond: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));
                    var dev = device.NativeDevice as Android.Bluetooth.BluetoothDevice;
                    // Java's getMethod throws when no such public method exists rather than
                    // returning null, so on such a runtime the outer catch logs the failure.
                    Java.Lang.Reflect.Method method = dev.Class.GetMethod("removeBond", null);
                    if (method != null)
                    {
                        try
                        {
                            MobileControls.Common.Utils.Logger.LogEvent("Invoking method to remove bond: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));
                            method.Invoke(dev, null);
                            MobileControls.Common.Utils.Logger.LogEvent("Method invoked ok: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));
                        }
                        catch (Exception ex)
                        {
                            // A failed invoke is only logged, and the method still returns
                            // normally; being void, it gives the caller no way to tell whether the
                            // bond was removed.
                            MobileControls.Common.Utils.Logger.LogEvent("[Warning]: Can't remove bond " + ex.Message, nameof(RemoveBond), typeof(DeviceSecurity).ToString());
                        }
                        return;

                    }
                    MobileControls.Common.Utils.Logger.LogEvent("Method is null: " + device?.Name + ".", nameof(RemoveBond), nameof(BluetoothExtension));
                }
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogEvent("Error removing bond: " + ex.Message, nameof(RemoveBond), typeof(BluetoothExtension).ToString());
            }
        }



        /// <summary>
        /// Resolves to true only when the native state ends as Bonded. It gives up at once only if
        /// CreateBond returns false while the state is None; otherwise it polls every 500 ms. A
        /// failure inside is logged and gives false.
        /// </summary>
        public async Task<bool> CreateBond(IDevice device)
        {
            try
            {
                MobileControls.Common.Utils.Logger.LogEvent("Trying to create bond: " + device.Name + ".", nameof(CreateBond), nameof(BluetoothExtension));
                var dev = device.NativeDevice as Android.Bluetooth.BluetoothDevice;
                // Snapshot taken before pairing starts, so the loop can tell when the state has
                // passed through Bonding.
                AndroidBond bondState = dev.BondState;
                // CreateBond also refuses a device that is bonded or bonding already; the loop below
                // settles those.
                if (!dev.CreateBond() && dev.BondState == AndroidBond.None)
                {
                    MobileControls.Common.Utils.Logger.LogEvent($"Bond could not be started: {device?.Name}.", nameof(CreateBond), nameof(BluetoothExtension));
                    return false;
                }
                // Ends on Bonded, or on None seen right after a Bonding poll, which is a pairing
                // that failed or was cancelled. Example: polls of None, Bonding, None stop at the
                // third and return false; Bonding then Bonded stops and returns true. No time
                // limit applies, so a state that stays Bonding, or stays None without ever showing
                // Bonding, keeps the loop polling.
                while (true)
                {
                    var currentState = dev.BondState;
                    if ((currentState == AndroidBond.None && bondState == AndroidBond.Bonding) || currentState == AndroidBond.Bonded)
                    {
                        break;
                    }
                    bondState = currentState;
                    // ConfigureAwait(false) lets later polls and the final return continue off the
                    // calling thread.
                    await Task.Delay(500).ConfigureAwait(false);
                }

                MobileControls.Common.Utils.Logger.LogEvent($"Bond state: {dev.BondState}: {device?.Name}.", nameof(CreateBond), nameof(BluetoothExtension));
                // Reads the state again instead of reusing the loop's last value.
                return dev.BondState == AndroidBond.Bonded;
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogEvent("Error removing bond: " + ex.Message, nameof(CreateBond), typeof(BluetoothExtension).ToString());
            }

            return false;
        }



        /// <summary>
        /// Reads BondState up to three times and keeps the last match. A native value other than
        /// Bonded, Bonding or None, or any exception, leaves the result at None.
        /// </summary>
        public EBondState GetBondState(IDevice device)
        {
            var result = EBondState.None;
            try
            {
                MobileControls.Common.Utils.Logger.LogEvent("Trying to get bond state: " + device.Name + ".", nameof(CreateBond), nameof(BluetoothExtension));
                var dev = device.NativeDevice as Android.Bluetooth.BluetoothDevice;

                if (dev.BondState == AndroidBond.Bonded)
                {
                    result = EBondState.Bonded;
                }

                if (dev.BondState == AndroidBond.Bonding)
                {
                    result = EBondState.Bonding;
                }

                if (dev.BondState == AndroidBond.None)
                {
                    result = EBondState.None;
                }
                MobileControls.Common.Utils.Logger.LogEvent($"Create bond returned {result}: {device?.Name}.", nameof(CreateBond), nameof(BluetoothExtension));
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogEvent("Error getting bond state: " + ex.Message, nameof(CreateBond), typeof(BluetoothExtension).ToString());
            }
            return result;
        }

        /// <summary>
        /// Starts the system Bluetooth settings screen from MainActivity.Instance. True means
        /// StartActivity returned without throwing; any exception gives false.
        /// </summary>
        public bool OpenSettings()
        {
            try
            {
                Intent intentOpenBluetoothSettings = new Intent();
                intentOpenBluetoothSettings.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
                MainActivity.Instance.StartActivity(intentOpenBluetoothSettings);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an already completed Granted status without prompting, so callers on this
        /// platform never see a denial from here.
        /// </summary>
        public Task<PermissionStatus> RequestPermissionAsync()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
