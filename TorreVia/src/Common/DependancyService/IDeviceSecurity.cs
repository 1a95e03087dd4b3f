/*
 * Platform check that reports whether the device has been compromised.
 */
namespace TorreVia.Common.DependancyService
{
  public interface IDeviceSecurity
  {
    bool HasDeviceBeenCompromised();
  }
}
