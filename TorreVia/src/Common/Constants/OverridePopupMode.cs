namespace TorreVia.Common.Constants
{
    /// <summary>
    /// What the override popup targets: the site, a zone, or a zone with its mode preselected.
    /// </summary>
    public enum OverridePopupMode
    {
        SiteOverride,
        ZoneOverrride,
        ZoneOverrrideModePreselected
    }

}
