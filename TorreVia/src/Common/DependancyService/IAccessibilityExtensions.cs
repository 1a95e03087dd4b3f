/*
 * Platform contract that reports whether accessibility is enabled and sends text to it
 * asynchronously.
 */
using System.Threading.Tasks;

namespace TorreVia.Common.DependancyService
{
    public interface IAccessibilityExtensions
    {
        bool IsAccessibilityEnabled();
        Task SendAccessibilityText(string text);
    }
}
