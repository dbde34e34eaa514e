/*
 * Reads the device position through Xamarin.Essentials and packs it into either a five-value tuple
 * or a clKoordinaten object. GetLocationAsync asks for a current fix and falls back to the last
 * known position itself. GetKoordinatenAsync and KoordinatenBelegen call it and, if it still
 * fails, call GetLastKnownLocationAsync once more, recording the outcome as a numeric code. Only
 * KoordinatenBelegen asks the user for the location permission; GetLocationAsync just checks it.
 * Errors are never thrown to callers: they come back as a false flag with a message.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZENLEVIA
{
    /// <summary>
    /// Static helpers only. The tuple methods share one layout: Item1 success flag, Item2 latitude,
    /// Item3 longitude, Item4 altitude (0 when unknown), Item5 error text (empty on success).
    /// </summary>
    public class clGEO
    {
        #region "Klasse"

        #region "clKoordinaten"
        /// <summary>
        /// Result of KoordinatenBelegen. Koordinaten_kz is 0 when permission was refused or the
        /// permission request threw, 1 for a current fix, 2 for a last known position, and 3 when
        /// both failed, with the error text in Koordinaten_fehler.
        /// </summary>
        public class clKoordinaten
        {
            public int Koordinaten_kz { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double Altitude { get; set; }
            public string Koordinaten_fehler { get; set; }
        }
        #endregion

        #endregion
        #region "Funktionen"

        #region "CalculateDistance"
        /// <summary>
        /// Prüft wie groß die Distanz zwischen zwei Koordinatenpaaren ist
        /// </summary>
        /// <param name="Location1">Das erste Koordinatenpaar</param>
        /// <param name="Location2">Das zweite Koordinatenpaar</param>
        /// <returns>Distanz zwischen Beiden</returns>
        public static double CalculateDistance(Location Location1, Location Location2)
        {
            // The result is in kilometres, not metres or miles.
            return Location.CalculateDistance(Location1, Location2, DistanceUnits.Kilometers);
        }
        #endregion

        #region "GetLastKnownLocationAsync" 
        /// <summary>
        /// Ermittelt die letzten bekanten Koordinaten des Geräts
        /// </summary>
        /// <returns>Koordinaten</returns>
        public static async Task<Tuple<bool, double, double, double, string>> GetLastKnownLocationAsync()
        {
            Tuple<bool, double, double, double, string> p = null;
            try
            {
                // Returns a cached position without starting a new fix, so it can be null or
                // stale.
                Location Position = await Geolocation.GetLastKnownLocationAsync();
                if (Position != null)
                {
                    double Altitude = 0;

                    // Altitude is nullable; a missing value becomes 0, which callers cannot tell
                    // apart from a real altitude of 0.
                    if (Position.Altitude != null)
                        Altitude = (double)Position.Altitude;

                    p = new Tuple<bool, double, double, double, string>(true, Position.Latitude, Position.Longitude, Altitude, string.Empty);
                }
                else
                    p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, "Die Koordinaten konnten nicht ermittelt werden.");
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // The catch blocks run from most specific to most general, so every failure
                // becomes a false tuple carrying the exception message instead of an exception.
                p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, fnsEx.Message);
            }
            catch (PermissionException pEx)
            {
                p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, pEx.Message);
            }
            catch (Exception ex)
            {
                p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, ex.Message);
            }
            return p;
        }
        #endregion

        #region "GetLocationAsync1"
        /// <summary>
        /// Ermittelt die akutellen Koordinaten des Geräts
        /// </summary>
        /// <returns>Koordmaten</returns>
        public static async Task<Tuple<bool, double, double, double, string>> GetLocationAsync()
        {
            // Medium accuracy is the default used by GetKoordinatenAsync and KoordinatenBelegen.
            return await GetLocationAsync(GeolocationAccuracy.Medium);
        }

        /// <summary>
        /// Ermittelt die akutellen Koordinaten des Geräts
        /// </summary>
        /// <param name="Genauigkeit">Genigkeit der Ermittlung</param>
        /// <returns>Koordmaten</returns>
        public static async Task<Tuple<bool, double, double, double, string>> GetLocationAsync(GeolocationAccuracy Genauigkeit)
        {
            Tuple<bool, double, double, double, string> p = null;
            try
            {
                // Only checks the status and never shows a prompt; if it is not Granted, Position
                // stays null and control drops straight to the last known fallback below.
                PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

                Location Position = null;

                if (status == PermissionStatus.Granted)
                {
                    // Ermittle die Position
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the request runs twice, each with a 3-second timeout, and only
                        // the second call's result is kept, so the wait can reach about 6 seconds.
                        for (int i = 0; i < 2; i++)
                            Position = await Geolocation.GetLocationAsync(new GeolocationRequest(Genauigkeit, TimeSpan.FromSeconds(3)));
                    }
                    else
                    {
                        Position = await Geolocation.GetLocationAsync(new GeolocationRequest(Genauigkeit, TimeSpan.FromSeconds(3)));
                    }
                }

                // Wenn die Koordinaten nicht ermittelt werden konnten, versuche die letzten bekanten Koordinaten zu ermitteln
                if (Position != null)
                {
                    double Altitude = 0;

                    if (Position.Altitude != null)
                        Altitude = (double)Position.Altitude;

                    p = new Tuple<bool, double, double, double, string>(true, Position.Latitude, Position.Longitude, Altitude, string.Empty);
                }
                else
                {
                    try
                    {
                        // Any failure here is swallowed so the generic "could not be determined"
                        // message below is returned rather than the exception text.
                        Position = await Geolocation.GetLastKnownLocationAsync();
                    }
                    catch
                    { }

                    if (Position != null)
                    {
                        double Altitude = 0;

                        if (Position.Altitude != null)
                            Altitude = (double)Position.Altitude;

                        p = new Tuple<bool, double, double, double, string>(true, Position.Latitude, Position.Longitude, Altitude, string.Empty);
                    }
                    else
                        p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, "Die Koordinaten konnten nicht ermittelt werden.");
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, fnsEx.Message);
            }
            catch (PermissionException pEx)
            {
                p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, pEx.Message);
            }
            catch (Exception ex)
            {
                p = new Tuple<bool, double, double, double, string>(false, 0, 0, 0, ex.Message);
            }
            return p;
        }
        #endregion

        #region "GetKoordinaten" 
        /// <summary>
        /// Ermittelt die akuellen Koordinaten des Geräts. Wenn nicht möglich, ermittelt die letzten bekanten Koordinaten.
        /// </summary>
        /// <returns>Koordinaten</returns>
        public static async Task<Tuple<int, double, double, double, string>> GetKoordinatenAsync()
        {
            // Koordinaten_kz never stays 0 here, because GetLocationAsync catches everything and
            // always returns a tuple, so the code ends as 1, 2 or 3.
            int Koordinaten_kz = 0;
            double Latitude = 0;
            double Longitude = 0;
            double Altitude = 0;
            string Koordinaten_fehler = string.Empty;

            Tuple<bool, double, double, double, string> p = await GetLocationAsync();
            if (p.Item1)
            {
                Koordinaten_kz = 1;
                Latitude = p.Item2;
                Longitude = p.Item3;
                Altitude = p.Item4;
            }
            else
            {
                // Code 3 is set first with the error from GetLocationAsync, so it survives only if
                // the second fallback fails too.
                Koordinaten_kz = 3;
                Koordinaten_fehler = p.Item5;
                // GetLocationAsync already tried the last known position internally, so this is a
                // second attempt that can still succeed if the cache was filled in the meantime.
                // Example: current fix fails, then this call returns 48.1/11.6, giving code 2 and
                // an empty error text.
                p = await GetLastKnownLocationAsync();
                if (p.Item1)
                {
                    Koordinaten_kz = 2;
                    Latitude = p.Item2;
                    Longitude = p.Item3;
                    Altitude = p.Item4;
                    // Clearing the text keeps the rule that a usable position carries no error
                    // message.
                    Koordinaten_fehler = string.Empty;
                }
            }

            return new Tuple<int, double, double, double, string>(Koordinaten_kz, Latitude, Longitude, Altitude, Koordinaten_fehler);
        }
        #endregion

        #region "KoordinatenBelegen" 
        /// <summary>
        /// Ermittelt die akuellen Koordinaten des Geräts. Wenn nicht möglich, ermittelt die letzten bekanten Koordinaten.
        /// </summary>
        /// <returns>Koordinaten</returns>
        public static async Task<clKoordinaten> KoordinatenBelegen()
        {
            // These defaults are returned unchanged, code 0, when permission is refused.
            clKoordinaten ret = new clKoordinaten();
            ret.Koordinaten_kz = 0;
            ret.Latitude = 0;
            ret.Longitude = 0;
            ret.Altitude = 0;
            ret.Koordinaten_fehler = string.Empty;

            try
            {
                // Prüfe Berechtigungen
                var status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();

                // Habe ich die Berechtigung?
                if (status != PermissionStatus.Granted)
                    return ret;

                // Ermittle die akuellen Koordinaten 
                Tuple<bool, double, double, double, string> p = await GetLocationAsync();
                // Same outcome mapping as GetKoordinatenAsync, but stored in the object.
                if (p.Item1)
                {
                    ret.Koordinaten_kz = 1;
                    ret.Latitude = p.Item2;
                    ret.Longitude = p.Item3;
                    ret.Altitude = p.Item4;
                }
                else
                {
                    // The error text of the first attempt is kept only if the fallback below also
                    // fails.
                    ret.Koordinaten_kz = 3;
                    ret.Koordinaten_fehler = p.Item5;

                    // Ermittle die letzten bekanten Koordinaten
                    p = await GetLastKnownLocationAsync();
                    if (p.Item1)
                    {
                        ret.Koordinaten_kz = 2;
                        ret.Latitude = p.Item2;
                        ret.Longitude = p.Item3;
                        ret.Altitude = p.Item4;
                        ret.Koordinaten_fehler = string.Empty;
                    }
                }
            }
            catch
            { 
                // Durchlaufen lassen
            }
            // Callers get an object in every case and must check Koordinaten_kz before using the
            // coordinates.
            return ret;
        }
        #endregion 

        #endregion
    }
}
