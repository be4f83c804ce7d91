// Stand-in for gdGCS, the ground control station that loads the plug-in: a plain
// window with a toolbar and the map, and a vehicle link that a test sets.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Forms;
using GMap.NET.WindowsForms;
using MavLinkNet;
using Utilities;

namespace gdGCS
{
    public class MainView : Form
    {
        static MainView _instance;
        public static DockMap _dockMap = new DockMap();
        public static MavConnection MavConnection;
        public ToolStrip TopMenuToolStrip = new ToolStrip() { Dock = DockStyle.Top };

        public static MainView GetInstance()
        {
            return _instance ?? (_instance = new MainView());
        }

        MainView()
        {
            Text = "gdGCS";
            Size = new System.Drawing.Size(1000, 700);
            Controls.Add(_dockMap.MainMap);
            Controls.Add(TopMenuToolStrip);
        }

        public bool IsConnected
        {
            get { return MavConnection != null && MavConnection.IsConnected; }
        }

        public static class UnitsConverter
        {
            public static int GetUnitsType = 0; // metric
        }
    }

    public class DockMap
    {
        public GDMap GDMap = new GDMap();

        public GMapControl MainMap
        {
            get { return GDMap.MapControl; }
        }

        public void MessageCritical(string text)
        {
            Console.WriteLine(text);
        }
    }

    public class GDMap
    {
        public GMapControl MapControl = new GMapControl() { Dock = DockStyle.Fill };
    }

    public static class MessageColorManager
    {
        public static void AddMessage(string text, string source)
        {
            Console.WriteLine($"{source}: {text}");
        }
    }

    public class MavConnection
    {
        public bool IsConnected;
        public CurrentState CurrentState = new CurrentState();

        // no vehicle link here: commands go nowhere
        public void DoCommandFast(MavCmd cmd, float p1, float p2, float p3, float p4, float p5, float p6, float p7)
        {
        }

        public void DoCommandFast(byte sysid, byte compid, MavCmd cmd, float p1, float p2, float p3, float p4, float p5, float p6, float p7)
        {
        }
    }

    public class CurrentState
    {
        public class GlobalPosition
        {
            public bool IsValid;
        }

        public GlobalPosition GlobalPositionInt = new GlobalPosition();
        public PointLatLngAlt VehiclePositionAlt = new PointLatLngAlt();
        ConcurrentDictionary<uint, UasAdsbVehicle> _adsb = new ConcurrentDictionary<uint, UasAdsbVehicle>();

        // the newest report of each ICAO address
        public ICollection<UasAdsbVehicle> ADSB_Collection
        {
            get { return _adsb.Values; }
        }

        public void HandleAdsbVehicle(UasAdsbVehicle adsb)
        {
            _adsb[adsb.IcaoAddress] = adsb;
        }
    }
}
