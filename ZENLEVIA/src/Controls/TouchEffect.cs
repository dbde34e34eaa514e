using System;
using Xamarin.Forms;

namespace TouchTracking
{
    public enum TouchActionType
    {
        Pressed,
        Moved,
        Released,
        Cancelled
    }

    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { private set; get; }
        public TouchActionType Type { private set; get; }
        /// <summary>
        /// Position in geräteunabhängigen Einheiten, bezogen auf das Element mit dem Effekt
        /// </summary>
        public Point Location { private set; get; }
        public bool IsInContact { private set; get; }
    }

    /// <summary>
    /// Meldet Berührungen eines Elements; die Plattform-Effekte (unter "XamarinDocs.TouchEffect")
    /// rufen OnTouchAction auf.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("XamarinDocs.TouchEffect")
        {
        }

        /// <summary>
        /// Berührungen auch außerhalb des Elements weiter melden, solange der Finger aufliegt
        /// </summary>
        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
