/*
 * How the verify page takes its input: QRScan (0) or Manually (1).
 */
namespace TorreVia.Common.Constants
{
    public enum VerifyPageType
    {
        QRScan,
        Manually
    }
}
