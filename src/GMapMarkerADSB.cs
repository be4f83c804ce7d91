/*
 * Draws one marker: the icon centred on the point and turned by the heading in degrees, a heading
 * line in the same rotation, and the text unrotated to the lower right. With no icon, the line and
 * text are red. The text is also the tooltip.
 */
using System;
using System.Drawing;
using GMap.NET;
using GMap.NET.WindowsForms;

namespace AdsbPlugin
{
    // an aircraft, or with no icon the collision warning, on the map
    public class GMapMarkerADSB : GMapMarker
    {
        Bitmap _icon;
        float _heading;
        float _speed;
        string _text;

        public GMapMarkerADSB(PointLatLng position, Bitmap icon, float heading, float speed, string text) : base(position)
        {
            _icon = icon;
            _heading = heading;
            _speed = speed;
            _text = text;
            ToolTipText = text;
        }

        public override void OnRender(Graphics g)
        {
            Color color = _icon == null ? Color.Red : Color.Black;
            var state = g.Save();
            g.TranslateTransform(LocalPosition.X, LocalPosition.Y);
            g.RotateTransform(_heading);
            if (_icon != null)
            {
                g.DrawImage(_icon, -_icon.Width / 2, -_icon.Height / 2, _icon.Width, _icon.Height);
            }
            // the heading line grows with the speed (or the distance of the warning)
            using (var pen = new Pen(color, 2))
            {
                // Before rotation the line points up the screen. Its length is 20 + 4·√|speed|
                // pixels, so a speed of 100 gives 20 + 40 = 60.
                g.DrawLine(pen, 0, 0, 0, -(20 + 4 * (float)Math.Sqrt(Math.Abs(_speed))));
            }
            // The state is restored before the text is drawn, so the label is not rotated.
            g.Restore(state);
            using (var brush = new SolidBrush(color))
            {
                g.DrawString(_text, SystemFonts.DefaultFont, brush, LocalPosition.X + 16, LocalPosition.Y + 16);
            }
        }
    }
}
