using Xamarin.Forms;

namespace TorreVia.Common.Effects
{
    /// <summary>
    /// Resolves to the platform effect registered as "TorreVia.Common.Effects.BorderEffect".
    /// </summary>
    public class BorderEffect : RoutingEffect
    {
        public const string EffectNamespace = "TorreVia.Common.Effects";
        public BorderEffect() : base($"{EffectNamespace}.BorderEffect")
        {
        }
    }
}
