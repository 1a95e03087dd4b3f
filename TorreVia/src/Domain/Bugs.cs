/*
 * Declares an empty static class in the domain namespace, with no members.
 */
namespace TorreVia.Domain
{
    public static class Bugs
    {
    }
}
