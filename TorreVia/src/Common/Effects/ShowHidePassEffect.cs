/*
 * Routing effect resolving to the platform effect named
 * TorreVia.Common.Effects.ShowHidePassEffect, carrying an EntryText string property.
 */
using Xamarin.Forms;

namespace TorreVia.Common.Effects
{
    public class ShowHidePassEffect : RoutingEffect
    {
        public ShowHidePassEffect() : base("TorreVia.Common.Effects.ShowHidePassEffect")
        {
        }
        public string EntryText { get; set; }
    }
}
