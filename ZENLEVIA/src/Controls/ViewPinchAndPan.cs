using System;
using Xamarin.Forms;

namespace ZENLEVIA.Controls
{
    /// <summary>
    /// Rahmen um einen Inhalt (z.B. ein Bild), der Wischen nach links und rechts meldet
    /// </summary>
    public class ViewPinchAndPan : ContentView
    {
        public event EventHandler<SwipedEventArgs> SwipeLeft;
        public event EventHandler<SwipedEventArgs> SwipeRight;

        public ViewPinchAndPan()
        {
            SwipeGestureRecognizer links = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            links.Swiped += (sender, e) => SwipeLeft?.Invoke(this, e);
            GestureRecognizers.Add(links);

            SwipeGestureRecognizer rechts = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            rechts.Swiped += (sender, e) => SwipeRight?.Invoke(this, e);
            GestureRecognizers.Add(rechts);
        }
    }
}
