// Stand-in for gdGCS's Utilities: geographic arithmetic, terrain altitude (no
// terrain tiles here: sea level) and the serial port list.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using GMap.NET;

namespace Utilities
{
    public class PointLatLngAlt
    {
        const double EARTH_RADIUS_M = 6371000;

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Alt { get; set; }

        public PointLatLngAlt()
        {
        }

        public PointLatLngAlt(double lat, double lng, double alt = 0)
        {
            Lat = lat;
            Lng = lng;
            Alt = alt;
        }

        public static implicit operator PointLatLng(PointLatLngAlt p)
        {
            return new PointLatLng(p.Lat, p.Lng);
        }

        public static implicit operator PointLatLngAlt(PointLatLng p)
        {
            return new PointLatLngAlt(p.Lat, p.Lng);
        }

        public bool isValid()
        {
            return !(Lat == 0 && Lng == 0) && Math.Abs(Lat) <= 90 && Math.Abs(Lng) <= 180;
        }

        static double Rad(double deg)
        {
            return deg * Math.PI / 180;
        }

        // great-circle distance in metres
        public double GetDistance(PointLatLngAlt p)
        {
            double a = Math.Pow(Math.Sin(Rad(p.Lat - Lat) / 2), 2) +
                Math.Cos(Rad(Lat)) * Math.Cos(Rad(p.Lat)) * Math.Pow(Math.Sin(Rad(p.Lng - Lng) / 2), 2);
            return 2 * EARTH_RADIUS_M * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public double GetDistance3D(PointLatLngAlt p)
        {
            return Math.Sqrt(Math.Pow(GetDistance(p), 2) + Math.Pow(p.Alt - Alt, 2));
        }

        // initial bearing to p, degrees 0-360
        public double GetBearing(PointLatLngAlt p)
        {
            double dLng = Rad(p.Lng - Lng);
            double y = Math.Sin(dLng) * Math.Cos(Rad(p.Lat));
            double x = Math.Cos(Rad(Lat)) * Math.Sin(Rad(p.Lat)) - Math.Sin(Rad(Lat)) * Math.Cos(Rad(p.Lat)) * Math.Cos(dLng);
            return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
        }

        // the point reached going distance metres along bearing, climbing altitudeChange metres
        public PointLatLngAlt newpos(double bearing, double distance, double altitudeChange)
        {
            double d = distance / EARTH_RADIUS_M;
            double lat = Math.Asin(Math.Sin(Rad(Lat)) * Math.Cos(d) + Math.Cos(Rad(Lat)) * Math.Sin(d) * Math.Cos(Rad(bearing)));
            double lng = Rad(Lng) + Math.Atan2(Math.Sin(Rad(bearing)) * Math.Sin(d) * Math.Cos(Rad(Lat)), Math.Cos(d) - Math.Sin(Rad(Lat)) * Math.Sin(lat));
            return new PointLatLngAlt(lat * 180 / Math.PI, lng * 180 / Math.PI, Alt + altitudeChange);
        }
    }

    public static class srtm
    {
        public class Altitude
        {
            public double alt;
        }

        public static Altitude getAltitude(double lat, double lng, double zoom)
        {
            return new Altitude();
        }
    }
}

// the serial ports, in the global namespace as the plug-in finds it
public static class Win32DeviceMgmt
{
    public class COMPortInfo
    {
        public string name;
        public string description;
    }

    public static List<COMPortInfo> GetAllCOMPorts()
    {
        var ports = new List<COMPortInfo>();
        foreach (var name in SerialPort.GetPortNames())
        {
            bool usb = name.StartsWith("/dev/ttyUSB") || name.StartsWith("/dev/ttyACM");
            ports.Add(new COMPortInfo() { name = name, description = usb ? "USB Serial Device" : "Serial Port" });
        }
        return ports;
    }
}
