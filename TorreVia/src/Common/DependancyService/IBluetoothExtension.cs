/*
 * Platform Ble contract over Plugin.BLE devices: create, query or remove a bond, open settings,
 * and request permission. The permission request returns a Xamarin.Essentials PermissionStatus.
 */
using Plugin.BLE.Abstractions.Contracts;
using System.Threading.Tasks;
using Xamarin.Essentials;
using TorreVia.Common.Constants;

namespace TorreVia.Common.DependancyService
{
  public interface IBluetoothExtension
  {
    void RemoveBond(IDevice device);
    Task<bool> CreateBond(IDevice device);
    EBondState GetBondState(IDevice device);
    bool OpenSettings();
    Task<PermissionStatus> RequestPermissionAsync();
  }
}
