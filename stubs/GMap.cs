// Stand-in for GMap.NET, the map control of gdGCS: a plain background with the
// overlays' routes and markers drawn on it, no map tiles.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public double Lat { get; set; }
        public double Lng { get; set; }

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }
    }
}

namespace GMap.NET.WindowsForms
{
    public class GMapOverlay
    {
        public string Id;
        /// <summary>
        /// Plain lists here, so adding or removing items tells the control nothing and they show at
        /// the next timer repaint; in GMap.NET these are observable collections whose changes make
        /// the control redraw.
        /// </summary>
        public List<GMapMarker> Markers = new List<GMapMarker>();
        public List<GMapRoute> Routes = new List<GMapRoute>();

        public GMapOverlay(string id)
        {
            Id = id;
        }

        public void Clear()
        {
            Markers.Clear();
            Routes.Clear();
        }
    }

    public abstract class GMapMarker
    {
        public PointLatLng Position { get; set; }
        public Point LocalPosition { get; set; }
        public string ToolTipText { get; set; }

        protected GMapMarker(PointLatLng position)
        {
            Position = position;
        }

        public virtual void OnRender(Graphics g)
        {
        }
    }

    public class GMapRoute
    {
        public string Name;
        public List<PointLatLng> Points = new List<PointLatLng>();
        public Pen Stroke = Pens.Blue;
        public int DistanceDisplayUnits;

        public GMapRoute(string name)
        {
            Name = name;
        }
    }

    public class GMapControl : UserControl
    {
        public List<GMapOverlay> Overlays = new List<GMapOverlay>();
        public PointLatLng Position { get; set; }
        public double Zoom { get; set; } = 13;
        Timer _repaint = new Timer() { Interval = 1000, Enabled = true };

        public GMapControl()
        {
            BackColor = Color.Beige;
            DoubleBuffered = true;
            _repaint.Tick += (s, e) => Invalidate();
        }

        // equirectangular projection around Position, 256 pixels for the world at zoom 0
        Point FromLatLng(PointLatLng p)
        {
            double scale = 256 * Math.Pow(2, Zoom) / 360;
            return new Point((int)(Width / 2 + (p.Lng - Position.Lng) * scale * Math.Cos(Position.Lat * Math.PI / 180)),
                (int)(Height / 2 - (p.Lat - Position.Lat) * scale));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var overlay in Overlays)
            {
                foreach (var route in overlay.Routes)
                {
                    var points = route.Points.ConvertAll(FromLatLng).ToArray();
                    if (points.Length > 1)
                    {
                        e.Graphics.DrawLines(route.Stroke, points);
                    }
                }
                foreach (var marker in overlay.Markers)
                {
                    marker.LocalPosition = FromLatLng(marker.Position);
                    marker.OnRender(e.Graphics);
                }
            }
        }
    }
}
