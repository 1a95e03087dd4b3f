/*
 * Numbered appliance modes: Timer is 0, then Away, Comfort and Eco each come as Now, Constant and
 * Timed (1–9), Unknown is 10, and Shutdown starts at 12. The lower block only adds second names
 * for these numbers.
 */
namespace TorreVia.Common.Constants
{
    public enum ApplianceMode
    {
        Timer,
        AwayNow,
        AwayConstant,
        AwayTimed,
        ComfortNow,
        ComfortConstant,
        ComfortTimed,
        EcoNow,
        EcoConstant,
        EcoTimed,
        Unknown,
        /// <summary>
        /// Pinned to 12, so no member holds 11, and ShutdownConstant and ShutdownTimed become 13
        /// and 14.
        /// </summary>
        ShutdownNow = 12,
        ShutdownConstant,
        ShutdownTimed,

        // The names the zone screens use for the same numbers.
        Program = Timer,
        /// <summary>
        /// An alias equals its target, so a switch cannot list both as separate case labels.
        /// </summary>
        Away = AwayConstant,
        Comfort = ComfortConstant,
        Eco = EcoConstant,
        Shutdown = ShutdownConstant,
        AwayPermanentBoost = AwayNow,
        AwayPermanentOverride = AwayConstant,
        AwayTimerOverride = AwayTimed,
        ComfortPermanentBoost = ComfortNow,
        ComfortPermanentOverride = ComfortConstant,
        ComfortTimerOverride = ComfortTimed,
        EcoPermanentBoost = EcoNow,
        EcoPermanentOverride = EcoConstant,
        EcoTimerOverride = EcoTimed,
        ShutdownPermanentBoost = ShutdownNow,
        ShutdownPermanentOverride = ShutdownConstant,
        ShutdownTimerOverride = ShutdownTimed
    }
}
