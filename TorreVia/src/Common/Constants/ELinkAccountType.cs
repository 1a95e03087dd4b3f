/*
 * Account type to link, Alexa pinned to 0 or Google 1; IOpenAppHelper.Launch takes it.
 */
namespace TorreVia.Common.Constants
{
    public enum ELinkAccountType
    {
        Alexa = 0,
        Google
    }
}
