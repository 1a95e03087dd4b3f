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
        ShutdownNow = 12,
        ShutdownConstant,
        ShutdownTimed

    }
}
