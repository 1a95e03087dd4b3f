/*
 * Request with two consent flags: own marketing and third-party marketing.
 */
namespace TorreVia.Model
{
    public class UpdateMarketingPreferencesRequest
    {
        public bool AgreedToMarketing { get; set; }

        public bool AgreedToThirdPartyMarketing { get; set; }
    }
}
