/*
 * Shows a list of serialized metafiles one page at a time on a SkiaSharp canvas, with zoom,
 * panning, page navigation and tap-driven form input. Assigning MetafilesAsString parses each
 * string into a clMetafile. The button, swipe and slider handlers change the page index or zoom
 * and then request a repaint, and OnCanvasViewPaintSurface draws only the current page, scaled by
 * the slider value and shifted by AddPoint. Touch-effect drags add up into AddPoint, while canvas
 * taps are hit-tested against the page's markings and either toggle a checkbox or open a text or
 * signature page whose Disappearing handler writes the result back into the entry.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using TouchTracking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZENLEVIA.clMetafile;

//Quelle: https://docs.microsoft.com/en-gb/samples/xamarin/xamarin-forms-samples/skiaforms-bitmaps/
//Quelle: https://docs.microsoft.com/de-de/xamarin/xamarin-forms/user-interface/graphics/skiasharp/transforms

namespace ZENLEVIA.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)] 
	public partial class ViewMetafile : ContentView
	{
		/// <summary>
		/// Zero-based index of the displayed page. The navigation buttons keep it within
		/// 0..Count-1, but assigning new metafiles does not reset it, so the paint and tap handlers
		/// check the bounds again.
		/// </summary>
		private int seite;
		/// <summary>
		/// Read by FromString during parsing, so it must be set before MetafilesAsString; changing
		/// it later does not reparse.
		/// </summary>
		public bool MitMarkierungen { get; set; } = true;

		private bool _ShowHeader = true;
		private List<string> _MetafilesAsString;
		private double _StartZoomValue = 1.0;
		private Color _FrameOutlineColor = Color.Gray;

        /// <summary>
        /// Enthält die Metafiles, die dieser UserControl anzeigen soll
        /// </summary>
        private List<clMetafile> Metafiles;

        /// <summary>
        /// Accumulated pan offset in canvas pixels, passed to clMetafile.Paint. It is reset
        /// whenever the page, the content, or the fit or refresh state changes.
        /// </summary>
        SKPoint AddPoint = SKPoint.Empty;
		/// <summary>
		/// Previous and current positions of a drag; Manipulate adds their difference to AddPoint.
		/// </summary>
		SKPoint TouchPreviousPoint = SKPoint.Empty;
		SKPoint TouchNewPoint = SKPoint.Empty;
		bool TouchStart;

		/// <summary>
		/// Entries the user has touched, at most one per IdDaten. Cleared whenever new metafiles
		/// are assigned.
		/// </summary>
		internal List<clEingabe> Eingaben = new List<clEingabe>();

		internal class clEingabe
		{
			internal string IdKey = string.Empty;
			internal string IdDaten = string.Empty;
			internal clMetafile.clEintrag Eintrag;
		}

		public ViewMetafile()
		{
			InitializeComponent ();
			slZoom.Value = 1.0;
			slZoom.ValueChanged += new EventHandler<ValueChangedEventArgs>(slZoom_ValueChanged);
		}

		public List<string> MetafilesAsString 
		{ 
			get { return _MetafilesAsString;} 
			set {
				_MetafilesAsString = value;
				// The existing list object is reused when present. Assigning null leaves it empty,
				// so the paint handler shows the empty-document text.
				if(Metafiles==null)
				{
					Metafiles = new List<clMetafile>();
				} else {
					Metafiles.Clear();
				}
				Eingaben.Clear();
				if(_MetafilesAsString!=null)
				{
					foreach (string item in _MetafilesAsString) {
						clMetafile meta = new clMetafile();
						meta.FromString(item,MitMarkierungen);
						Metafiles.Add(meta);
					}
				}
				AddPoint = SKPoint.Empty;
				canvasView.InvalidateSurface();
			} 
		}

		public bool ShowHeader
		{
			get { return _ShowHeader; } 
			set {
				_ShowHeader = value;
				slHeader.IsVisible = ShowHeader;
				if(_ShowHeader)
				{
					grid.RowDefinitions[0].Height = 42;
				} else {
					grid.RowDefinitions[0].Height = 0;
				}
			} 
		}

		public double StartZoomValue
		{
			get { return _StartZoomValue; } 
			set {
				_StartZoomValue=value; 
				slZoom.Value = _StartZoomValue;
			} 
		}

		public Color FrameOutlineColor
		{
			get { return _FrameOutlineColor; } 
			set { 
				_FrameOutlineColor = value;
				frRahmen.BorderColor = _FrameOutlineColor;
			} 
		}

		private void slZoom_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			canvasView.InvalidateSurface();
		}

		/// <summary>
		/// Going back stops at page 0. With no metafiles it only resets the index.
		/// </summary>
		void Button_Links_Clicked(System.Object sender, System.EventArgs e)
		{
			if(Metafiles==null)
			{
				seite = 0;
				return;
			}
			seite --;
			if(seite<0)
			{
				seite = 0;
			}
			AddPoint = SKPoint.Empty;
			canvasView.InvalidateSurface();
		}

		void Button_Rechts_Clicked(System.Object sender, System.EventArgs e)
		{
			if(Metafiles==null)
			{
				seite = 0;
				return;
			}
			seite ++;
			// With an empty list Count-1 is -1, so the index is first clamped to -1 and then
			// raised back to 0 by the next check.
			if(seite> Metafiles.Count-1)
			{
				seite = Metafiles.Count-1;
			}
			if(seite<0)
			{
				seite = 0;
			}
			AddPoint = SKPoint.Empty;
			canvasView.InvalidateSurface();
		}

		void Button_Seite_Clicked(System.Object sender, System.EventArgs e)
		{
			AddPoint = SKPoint.Empty;
			// Setting the slider repaints through ValueChanged. The explicit invalidate still
			// covers the case where the zoom was already 1.0 and no ValueChanged fires.
			slZoom.Value = 1.0;
			canvasView.InvalidateSurface();
		}

		void Button_Minus_Clicked(System.Object sender, System.EventArgs e)
		{
			double zoom = slZoom.Value;
			// Steps by 0.2 and never goes below 0.2; for example, 0.3 minus 0.2 gives 0.1, which
			// is clamped to 0.2.
			zoom -= 0.2;
			if(zoom<0.2)
			{
				zoom = 0.2;
			}
			slZoom.Value = zoom;
		}

		void Button_Plus_Clicked(System.Object sender, System.EventArgs e)
		{
			double zoom = slZoom.Value;
			zoom += 0.2;
			if(zoom> slZoom.Maximum)
			{
				zoom = slZoom.Maximum;
			}
			slZoom.Value = zoom;
		}

		void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
		{
			SKImageInfo info = args.Info;
			SKCanvas canvas = args.Surface.Canvas;

			canvas.Clear(SKColors.White);

			canvas.Scale((float)slZoom.Value,(float)slZoom.Value);

			bool keinInhalt = false;
			if(Metafiles==null)
			{
				keinInhalt = true;
			} else if (Metafiles.Count==0){
				keinInhalt = true;
			}
			if(keinInhalt)
			{
				lblSeite.Text = "0 / 0";
				using (SKPaint paint = new SKPaint())
				{
					paint.TextSize = 15f;
					paint.IsAntialias = true;
					paint.Color = new SKColor(Convert.ToByte(66),Convert.ToByte(129),Convert.ToByte(164));
					paint.IsStroke = false;
					float width = paint.MeasureText("Kein Dokument vorhanden...");
					canvas.DrawText("Kein Dokument vorhanden...", info.Width/2-width/2, info.Height/2, paint);
				}
				return;
			} 
			try
			{
				// The label counts from one, so index 0 of three pages shows "1 / 3".
				lblSeite.Text = string.Concat((seite+1).ToString(),
					" / ",
					Metafiles.Count.ToString());
				if(seite>=0 && seite<= Metafiles.Count-1)
				{
					Metafiles[seite].Paint(canvas, AddPoint);
				}
			} catch (Exception){
				// Leeglassen, da eine Exception auftritt, wenn der Zoom verändert wird, obwohl keine Daten in der Metafile sind
			}
		}

		/// <summary>
		/// A drag only counts after a Pressed event. Each Moved event adds the delta since the last
		/// event and then makes the current point the previous one, so no movement is counted
		/// twice.
		/// </summary>
		void OnTouchEffectAction(object sender, TouchActionEventArgs args)
		{

			// Convert Xamarin.Forms point to pixels
			SKPoint point = ConvertToPixel(args.Location);
			switch (args.Type)
			{
			case TouchActionType.Pressed:
				// Save PressedPoint
				TouchPreviousPoint = point;
				TouchNewPoint = point;
				TouchStart = true;
				break;

			case TouchActionType.Moved:
				if (TouchStart)
				{
					TouchNewPoint = point;
					Manipulate();
					TouchPreviousPoint = TouchNewPoint;
				}
				break;

			case TouchActionType.Released:
				if (TouchStart)
				{
					TouchNewPoint = point;
					Manipulate();
					// Clearing both points makes Manipulate skip until the next Pressed event sets
					// them again.
					TouchPreviousPoint = SKPoint.Empty;
					TouchNewPoint = SKPoint.Empty;
				}
				TouchStart = false;
				break;

			case TouchActionType.Cancelled:
				TouchStart = false;
				TouchPreviousPoint = SKPoint.Empty;
				TouchNewPoint = SKPoint.Empty;
				break;
			}
		}

		// Convert Xamarin.Forms point to pixels
		SKPoint ConvertToPixel(Point pt)
		{
			// Scales view units by the ratio of canvas pixels to view size. For example, on a
			// canvas 1080 pixels wide shown in 360 units, x = 100 maps to 300.
			return new SKPoint((float)(canvasView.CanvasSize.Width * pt.X / canvasView.Width),
				(float)(canvasView.CanvasSize.Height * pt.Y / canvasView.Height));
		}

		void Manipulate()
		{
			// SKPoint.Empty is (0,0), so a touch exactly at the pixel origin counts as unset and
			// is skipped. For example, a previous point of (10,20) and a new point of (15,18) add
			// (5,-2) to AddPoint.
			if (TouchPreviousPoint != SKPoint.Empty & TouchNewPoint != SKPoint.Empty)
			{
				SKPoint point1 = TouchPreviousPoint;
				SKPoint point2 = TouchNewPoint;
				SKPoint point3 = point2 - point1;				
				AddPoint = SKPoint.Add(AddPoint, point3);
				canvasView.InvalidateSurface();
			}
		}

		private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
		{
			// A right swipe goes to the previous page and a left swipe to the next one; vertical
			// swipes do nothing.
			switch (e.Direction) {
			case SwipeDirection.Right:
				Button_Links_Clicked(sender, EventArgs.Empty);
				return;
			case SwipeDirection.Left:
				Button_Rechts_Clicked(sender, EventArgs.Empty);
				return;
			case SwipeDirection.Up:
				return;
			case SwipeDirection.Down:

				return;
			}
		}

		private void CanvasView_Touch(object sender, SKTouchEventArgs e)
		{
            if (e.ActionType == SKTouchAction.Pressed & Metafiles!=null)
            {
                // Umrechnen in tatsächliche Größe ,dargestellte Größe kann durch Zoom verändert worden sein.
                SKPoint point = new SKPoint(e.Location.X, e.Location.Y);
                // The page is drawn scaled, so the tap is divided by the zoom. For example, a tap
                // at (300,150) with zoom 1.5 is hit-tested at (200,100).
                if (slZoom.Value!=1.0)
                {
                    point.X = point.X / Convert.ToSingle(slZoom.Value);
                    point.Y = point.Y / Convert.ToSingle(slZoom.Value);  
                }
                if(seite>=0 & seite<= Metafiles.Count-1)
                {
                    clMetafile.clMarkierung markierung = Metafiles[seite].GetMarkierung(point);
                    if(markierung!=null)
                    {
                        clMetafile.clEintrag e1 =  Metafiles[seite].GetEintragZurEingabe(markierung.IdDaten);
                        if(e1!=null)
                        {
							// Only the first touch on an entry is recorded. The stored Eintrag is
							// the same object that later edits change.
							if(Eingaben.Exists(x=>x.IdDaten==markierung.IdDaten)==false)
							{
								Eingaben.Add(new clEingabe() {IdKey = markierung.IdKey,IdDaten=markierung.IdDaten,Eintrag = e1 });
							}
                            // Marked as handled before the switch, so an unknown IdKey is still
                            // consumed and recorded, just not edited.
                            e.Handled = true;
                            // A checkbox toggles its Text between "X" and empty. The text and
                            // signature pages open without waiting, so those edits land in the
                            // entry only when the page disappears.
                            switch (markierung.IdKey)
                            {
                                case "Checkbox":
                                    if(e1.Text == "X")
                                    {
                                        e1.Text = string.Empty;
                                    } else {
                                        e1.Text = "X";
                                    }
                                    break;
                                case "Texteingabe":
                                    AufrufTexteingabe(e1);
                                    break;
                                case "Unterschrift":
                                    AufrufUnterschrift(e1);
                                    break;
                            }

                        }
                    }
                }
                // Repaints after every press, even when no marking was hit.
                canvasView.InvalidateSurface();
            }
		}

		private async void AufrufTexteingabe(clMetafile.clEintrag eintrag)
		{
			PageTexteingabe txt = new PageTexteingabe();
			// The entry travels with the page as its tag and is read back in
			// Texteingabe_Disappearing.
			txt.SetTag(eintrag);
			txt.SetText(eintrag.Text);
			// Disappearing fires whenever the page goes away, so the page's current text is
			// written back even if the user simply navigates back.
			txt.Disappearing += Texteingabe_Disappearing;
			await Navigation.PushAsync(txt);
		}

		private void Texteingabe_Disappearing(object sender, EventArgs e)
		{
			PageTexteingabe txt = sender as PageTexteingabe;
			if(txt==null) { return; }
			clMetafile.clEintrag eintrag = txt.GetTag() as clMetafile.clEintrag;
			if(eintrag!=null)
            {
				eintrag.Text = txt.GetText();
				// Text that has carriage returns but no line feeds, for example "a\rb", becomes
				// "a" plus Environment.NewLine plus "b". Text that already contains "\n" is left
				// as it is.
				if(eintrag.Text.Contains("\r") && !eintrag.Text.Contains("\n"))
                {
					eintrag.Text = eintrag.Text.Replace("\r",Environment.NewLine);
                }
			}
			canvasView.InvalidateSurface();
		}

		private async void AufrufUnterschrift(clMetafile.clEintrag eintrag)
		{
			PageUnterschrift unt = new PageUnterschrift();
			unt.SetTag(eintrag);
			unt.Disappearing += Unterschrift_Disappearing;
			await Navigation.PushAsync(unt);
		}

		private void Unterschrift_Disappearing(object sender, EventArgs e)
		{
			PageUnterschrift unt = sender as PageUnterschrift;
			if(unt==null) { return; }
			// Only a saved signature changes the entry; otherwise the content stays untouched.
			if(unt.WurdeDieUnterschriftGespeichert())
			{
				clMetafile.clEintrag eintrag = unt.GetTag() as clMetafile.clEintrag;
				if(eintrag!=null)
				{
					string neuerString = unt.GetB64String();
					// Every "Image=" line gets the new base64 string and every "Rectangle=" line
					// gets fixed values, and PaintBitmap is cleared in both cases.
					for (int i = 0; i < eintrag.Inhalt.Count; i++)
					{
						if(eintrag.Inhalt[i].StartsWith("Image=",StringComparison.OrdinalIgnoreCase))
						{
							eintrag.Inhalt[i] = "Image="+ neuerString;
							eintrag.PaintBitmap = null;
						}
						if(eintrag.Inhalt[i].StartsWith("Rectangle=",StringComparison.OrdinalIgnoreCase))
						{
							eintrag.Inhalt[i] = "Rectangle=45;95;120;15";
							eintrag.PaintBitmap = null;
						}
					}
					// Grows PaintRectangle by 15 in each dimension every time a signature is
					// saved, so saving twice adds 30.
					eintrag.PaintRectangle.Height += 15;
					eintrag.PaintRectangle.Width += 15;
					canvasView.InvalidateSurface();
				}
			} 			

		}

		/// <summary>
		/// Resets the panning and zooms to 0.6, unlike the page button, which uses 1.0.
		/// </summary>
		private void aktualisieren_Clicked(object sender, EventArgs e)
		{
			AddPoint = SKPoint.Empty;
			slZoom.Value = 0.6;
			canvasView.InvalidateSurface();
		}
	}
}
