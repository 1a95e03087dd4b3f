using System.Collections.Generic;
using System.Linq;
using TorreVia.Resx;

namespace TorreVia.Common.Constants
{
    public static class Constants
    {
        /// <summary>
        /// English country names (RegionInfo.EnglishName) whose users sign in only through a
        /// social account. None is known, so every country signs in with the normal policy.
        /// </summary>
        public static readonly List<string> COUNTRIES_WITH_SOCIAL_ONLY_LOGIN = new List<string>();

        /// <summary>
        /// Day names by schedule day, 0 for Monday to 6 for Sunday.
        /// </summary>
        public static Dictionary<short, string> ShortToWeekDayText => new Dictionary<short, string>
        {
            { 0, LanguageResources.Monday }, { 1, LanguageResources.Tuesday }, { 2, LanguageResources.Wednesday },
            { 3, LanguageResources.Thursday }, { 4, LanguageResources.Friday }, { 5, LanguageResources.Saturday },
            { 6, LanguageResources.Sunday }
        };

        /// <summary>
        /// Mode names by schedule period mode (ScheduleMode).
        /// </summary>
        public static Dictionary<short, string> ShortToModeText => new Dictionary<short, string>
        {
            { 0, LanguageResources.away }, { 1, LanguageResources.eco }, { 2, LanguageResources.comfort }, { 3, LanguageResources.off }
        };

        /// <summary>
        /// Background colours of the zone screens, one per set-point from 7 to 30 degrees, from
        /// blue to red.
        /// </summary>
        public static readonly List<string> TemperatureColourList = Enumerable.Range(0, 24)
            .Select(i => $"#FF{40 + i * 8:X2}{90 - i * 2:X2}{200 - i * 7:X2}").ToList();

        public static readonly List<string> ZoneIconList = new List<string>
        {
            "zones_room_24px", "zones_livingroom_24px", "zones_bed_24px", "zones_kitchen_24px", "zones_bath_24px"
        };

        public static readonly List<string> ZoneIconColorList = new List<string> { "#72246C" };

        public const string PrivacyUrl = "https://www.torrevia.com/privacy";
        public const string CookieUrl = "https://www.torrevia.com/cookies";
        public const string TermsAndConditionsLink = "https://www.torrevia.com/terms";

        /// <summary>
        /// The zone modes under the names the screen reader uses; the numbers are ApplianceMode's.
        /// </summary>
        public enum ZoneMode
        {
            Program = (int)ApplianceMode.Timer,
            AwayBoost = (int)ApplianceMode.AwayNow,
            AwayPermanent = (int)ApplianceMode.AwayConstant,
            AwayTimer = (int)ApplianceMode.AwayTimed,
            ComfortBoost = (int)ApplianceMode.ComfortNow,
            ComfortPermanent = (int)ApplianceMode.ComfortConstant,
            ComfortTimer = (int)ApplianceMode.ComfortTimed,
            EcoBoost = (int)ApplianceMode.EcoNow,
            EcoPermanent = (int)ApplianceMode.EcoConstant,
            EcoTimer = (int)ApplianceMode.EcoTimed,
            ShutDownBoost = (int)ApplianceMode.ShutdownNow,
            ShutDownPermanent = (int)ApplianceMode.ShutdownConstant,
            ShutDownTimer = (int)ApplianceMode.ShutdownTimed
        }
    }
}
