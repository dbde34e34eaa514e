/*
 * Sets up the Xamarin.Forms app: it fixes German culture on the starting thread, opens a
 * navigation stack on the login page and, on real iOS or Android devices, registers with OneSignal
 * for push notifications. Connection and login settings are stored in Application.Properties
 * through string-keyed properties that return an empty string when nothing is stored yet. Static
 * fields hold state shared across pages: the logged-in user ids, the last GPS position, the
 * OneSignal user id and a flag that both push handlers set when a notification arrives or is
 * opened.
 */
using System;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;
using OneSignalSDK.Xamarin;

namespace ZENLEVIA
{
    public partial class App : Application
    {
        #region PROIERTIES
        /// <summary>
        /// Keys into Application.Properties; renaming one makes values saved under the old key
        /// unreachable through these properties.
        /// </summary>
        public static string ServerKey = "Server";
        public static string PortKey = "Port";
        public static string BenutzerKey = "Benutzer";
        public static string PasswortKey = "Passwort";
        public static string OfflinemodeKey = "OfflinemodeString";
        public static string ProfilbildKey = "Profilbild";
        public static string DeviceGuidKey = "DeviceGuid";

        /// <summary>
        /// Stays empty unless the device is already subscribed when the constructor reads the
        /// subscription state.
        /// </summary>
        public static string PushUserId = String.Empty;
        /// <summary>
        /// Only ever set to true in this class, by the foreground and opened notification handlers.
        /// </summary>
        public static bool NeuePushNachrichten = false;

        #region GPS Felder
        /// <summary>
        /// Static, so every page reads and writes the same position and button state.
        /// </summary>
        public static double Standort_latitude = 0;
        public static double Standort_longitude = 0;

        public static bool GpsButtonAn = false;
        #endregion

        #region Felder für angemeldeten Benutzer
        /// <summary>
        /// Start at zero and empty; nothing in this class assigns them.
        /// </summary>
        public static Int64 Benutzer_id = 0;
        public static String Benutzer_name = String.Empty;
        public static Int64 Personal_id = 0;
        #endregion

        #endregion
        #region APP_NAME        
        public String AppName => "EVVENIA-AS";
        #endregion
        #region Server
        public String Server
        {
            get
            {
                // The ContainsKey check avoids a KeyNotFoundException on first run; a stored value
                // is returned through ToString, so non-string values come back as their string
                // form.
                if (this.Properties.ContainsKey(ServerKey))
                {
                    return Properties[ServerKey].ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                // Writes only to the in-memory Properties dictionary, under the same key the
                // getter reads.
                Properties[ServerKey] = value;
            }
        }
        #endregion
        #region Port
        public String Port
        {
            get
            {
                if (this.Properties.ContainsKey(PortKey))
                {
                    return Properties[PortKey].ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                Properties[PortKey] = value;
            }
        }
        #endregion
        #region Benutzer
        public String Benutzer
        {
            get
            {
                if (this.Properties.ContainsKey(BenutzerKey))
                {
                    return Properties[BenutzerKey].ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                Properties[BenutzerKey] = value;
            }
        }
        #endregion
        #region Benutzer Passwort
        public String Passwort
        {
            get
            {
                if (this.Properties.ContainsKey(PasswortKey))
                {
                    return Properties[PasswortKey].ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                Properties[PasswortKey] = value;
            }
        }
        #endregion
        #region Profilbild
        public String Profilbild
        {
            get
            {
                if (this.Properties.ContainsKey(ProfilbildKey))
                {
                    return Properties[ProfilbildKey].ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            set
            {
                Properties[ProfilbildKey] = value;
            }
        }
        #endregion
        #region Devive Guid
        public String DeviceGuid
        {
            get
            {
                // Asked from the platform implementation through DependencyService on every read
                // rather than taken from Properties, so DeviceGuidKey plays no part here.
                return DependencyService.Get<PlatformSpecificInterface>().GetDeviceId();
            }

        }
        #endregion

        public App()
        {
            InitializeComponent();

            //Kulturinfo einstellen
            var ci = new CultureInfo("de-DE", false);
            // Both cultures are set so formatting and resource lookup on this thread follow German
            // rules, e.g. 1234.5 formats as "1.234,5".
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            // Wrapping the login page in a NavigationPage lets it push further pages; the bar
            // colours apply to every page in that stack.
            MainPage = new NavigationPage(new PageLoginNeu())
            {
                BarBackgroundColor = Color.FromHex("#263286"),
                BarTextColor = Color.White
            };

            //Push-Benachrichtigungen konfiguration
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                //Überprüfen ob auf einem Gerät oder Simulator
                if (DependencyService.Get<PlatformSpecificInterface>().CheckIfSimulator() == false)
                {
                    // OneSignal Initialization
                    OneSignal.Default.Initialize("ONESIGNAL_APP_ID");

                    // Asks the user for permission; the subscription may only become active after
                    // they answer.
                    OneSignal.Default.PromptForPushNotificationsWithUserResponse();

                    // Setting handler for when notifications are received while app is in focus
                    OneSignal.Default.NotificationWillShow += onNotificationWillShow;

                    // Handler for notification opened
                    OneSignal.Default.NotificationOpened += onNotificationOpened;

                    

                    // The state is read right after the prompt, so if the user has not subscribed
                    // yet, PushUserId stays empty. The empty catch keeps any exception while
                    // reading it from stopping startup.
                    try
                    {
                        var state = OneSignal.Default.PushSubscriptionState;
                        if (state != null && state.isSubscribed)
                        {
                            // Your app is now fully subscribed for push notifications
                            IdsAvailable(state.userId, state.pushToken);
                        }
                    }
                    catch
                    {

                    }
                    
                }
            }
        }

        /// <summary>
        /// Only the OneSignal user id is kept, in the static PushUserId.
        /// </summary>
        void IdsAvailable(string userID, string pushToken)
        {
            PushUserId = userID;
        }

        void onNotificationOpened(OneSignalSDK.Xamarin.Core.NotificationOpenedResult result)
        {
            // Tapping a notification marks new push messages for other pages to pick up.
            NeuePushNachrichten = true;
            var notification = result.notification;
            var action = result.action;
        }

        OneSignalSDK.Xamarin.Core.Notification onNotificationWillShow(OneSignalSDK.Xamarin.Core.Notification notification)
        {
            // Returning the notification unchanged lets OneSignal show it while the app is in the
            // foreground.
            NeuePushNachrichten = true;
            return notification;
        }


        /// <summary>
        /// The lifecycle hooks are empty; all startup work happens in the constructor, which runs
        /// before OnStart.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
