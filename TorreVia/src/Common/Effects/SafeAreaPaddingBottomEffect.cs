/*
 * Routing effect that resolves to the platform effect registered as
 * TorreVia.Common.Effects.SafeAreaPaddingBottomEffect when attached to an element.
 */
using Xamarin.Forms;

namespace TorreVia.Common.Effects
{
    public class SafeAreaPaddingBottomEffect : RoutingEffect
    {
        public const string EffectNamespace = "TorreVia.Common.Effects";
        public SafeAreaPaddingBottomEffect() : base($"{EffectNamespace}.SafeAreaPaddingBottomEffect")
        {
        }
    }
}
