#pragma warning disable 1591

namespace TorreVia.Droid {
	
	
	/// <summary>
	///  Al ejecutar o crear la aplicación, se ha generado la clase Resource para hacer referencia a todos los recursos.
	/// </summary>
	public partial class Resource {
		public partial class Style {
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
