/*
 * Holds an image source, a text and an onclick string, with no behaviour.
 */
namespace ZENLEVIA
{
	public class clEintrag
	{
		public Xamarin.Forms.ImageSource icon { get; set; }
		public string text { get; set; }
		public string onclick { get; set; }
	}
}
