/*
 * Every list property returns a new list of new InfoCard objects built by the private Card helper,
 * so a caller that changes a list or one of its cards changes only its own copy.
 */
using System.Collections.Generic;
using TorreVia.Model;
using TorreVia.Resx;

namespace TorreVia.Common.Constants
{
    /// <summary>
    /// The help cards shown before the user first adds a site, a zone or a product, or looks
    /// for the appliance's code. Built on each read, so they follow the current language.
    /// </summary>
    public static class InfoCardLists
    {
        /// <summary>
        /// Three cards in step order 1 to 3, with one image name and one title and detail text per
        /// step.
        /// </summary>
        public static List<InfoCard> AddSiteInfoCards => new List<InfoCard>
        {
            Card("info_nohub", LanguageResources.AddSiteStep1Title, LanguageResources.AddSiteStep1Detail),
            Card("info_location", LanguageResources.AddSiteStep2Title, LanguageResources.AddSiteStep2Detail),
            Card("info_users", LanguageResources.AddSiteStep3Title, LanguageResources.AddSiteStep3Detail)
        };

        /// <summary>
        /// Repeats the first card of AddZoneApplianceInfoCards exactly, with the same image and
        /// texts, as a single-card list.
        /// </summary>
        public static List<InfoCard> AddZoneInfoCards => new List<InfoCard>
        {
            Card("info_add_zone", LanguageResources.AddZoneApplianceStep1Title, LanguageResources.AddZoneApplianceStep1Detail)
        };

        public static List<InfoCard> AddZoneApplianceInfoCards => new List<InfoCard>
        {
            Card("info_add_zone", LanguageResources.AddZoneApplianceStep1Title, LanguageResources.AddZoneApplianceStep1Detail),
            Card("info_add_device", LanguageResources.AddZoneApplianceStep2Title, LanguageResources.AddZoneApplianceStep2Detail),
            Card("info_BT", LanguageResources.AddZoneApplianceStep3Title, LanguageResources.AddZoneApplianceStep3Detail)
        };

        /// <summary>
        /// One card whose title is the LocateYourQRCode text rather than a numbered step title.
        /// </summary>
        public static List<InfoCard> FindQRCodeInfoCards => new List<InfoCard>
        {
            Card("info_manual", LanguageResources.LocateYourQRCode, LanguageResources.FindQRApplianceDetail)
        };

        /// <summary>
        /// The title and text are read from the language resources when the list is built, so a
        /// card keeps them even if the language changes later.
        /// </summary>
        private static InfoCard Card(string image, string title, string text) =>
            new InfoCard { ImageSource = image, CardTitle = title, CardText = text };
    }
}
