/*
 * Holds one display row with a number, a label, an extra text, a free Tag and a picture. The
 * picture is built from the Base64 text when that is non-blank, and otherwise falls back to a
 * bundled placeholder image.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace ZENLEVIA
{
    public class InfoClass
    {
        public class clRow
        {
            public object Tag;

            public int Index { get; set; }

            public string Nummer { get; set; }

            public string Bezeichnung { get; set; }

            public string Zusatz { get; set; }

            /// <summary>
            /// A new ImageSource is created on every read, since the getter builds it from the
            /// current Bildalsbase64 each time.
            /// </summary>
            public ImageSource Bild
            {
                get
                {
                    if (!String.IsNullOrWhiteSpace(Bildalsbase64))
                    {
                        try
                        {
                            return ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Bildalsbase64)));
                        }
                        catch
                        {

                        }
                    }

                    Assembly assembly = null;
                    // Only UWP passes the executing assembly. Elsewhere the assembly stays null
                    // and the resource lookup is left to ImageSource.FromResource.
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        assembly = Assembly.GetExecutingAssembly();
                    }

                    return ImageSource.FromResource("ZENLEVIA.Images.kamera_no.png", assembly);
                }
            }

            public string Bildalsbase64 = string.Empty;
        }
    }
}
