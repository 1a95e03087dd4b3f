// Stand-in for the maker's MobileControls library, written from TorreVia's calls: page names for
// navigation; each equals the name of the app's own page.
namespace MobileControls.Pages
{
    public static class SelectPages
    {
        public const string SelectSite = "SelectSite";
        public const string SelectZoneMulti = "SelectZoneMulti";
        public const string SelectScheduleMulti = "SelectScheduleMulti";
    }

    public static class DialogPages
    {
        public const string DialogScheduleFaq = "DialogScheduleFaq";
    }

    public static class AddEditPages
    {
        public const string AddEditSite = "AddEditSite";
    }
}
