#pragma warning disable 1591

namespace ZENLEVIA.Droid
{
	// Aapt.exe generated class. Does not change during build.
	// Contains no values, just constants.
	// From com.companyname.zenlevia.droid app

	public partial class Resource
	{
		
		/// <summary>
		/// Style class, which contains all the style attributes declared in various styles.xml
		/// </summary>
		public partial class Style
		{
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
