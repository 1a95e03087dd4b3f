#pragma warning disable 1591

namespace TorreVia.Droid {
	
	
	/// <summary>
	///  Al ejecutar o crear la aplicación, se ha generado la clase Resource para hacer referencia a todos los recursos.
	/// </summary>
	public partial class Resource {
		public partial class Style {
			
			// aapt resource value: 0x7f0f02e0
			public const int ThemeOverlay_TorreVia_Picker = 2131690208;
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
