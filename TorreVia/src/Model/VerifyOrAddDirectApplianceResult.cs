/*
 * Bundles a numeric result code with the appliance and the extra verification details returned
 * alongside it.
 */
namespace TorreVia.Model
{
    public class VerifyOrAddDirectApplianceResult
    {
        public int ResultCode { get; set; }

        public DirectAppliance DirectAppliance { get; set; }

        public ExtraVerificationInfo ExtraVerificationInfo { get; set; }
    }
}
