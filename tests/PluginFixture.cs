/*
 * Base class that builds the plug-in as the host would: the constructor sets OgnReader's host and
 * port and the map centre, and adds a MissionWarning item before RunOnStart, so each setting is in
 * place before start. Dispose turns ADS-B off, closes the plug-in and removes its button and
 * overlay from the MainView singleton, which outlives each test; parallel runs are off because
 * that window and OgnReader's settings are static.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using gdGCS;
using GMap.NET;
using Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdsbPlugin.Tests
{
    // the plug-in as the host joins it: MainView, new Adsb(), RunOnStart, the timer's ticks
    public abstract class PluginFixture : IDisposable
    {
        protected ToolStrip _toolbar = MainView.GetInstance().TopMenuToolStrip;
        protected Adsb _plugin = new Adsb();

        /// <summary>
        /// Tests without a server of their own get port 9 on the loopback, where no test listens.
        /// </summary>
        protected PluginFixture(int ogn_port = 9)
        {
            OgnReader.Host = "127.0.0.1";
            OgnReader.Port = ogn_port;
            MainView._dockMap.MainMap.Position = new PointLatLng(47.0, 8.0);
            // Added only once, because the toolbar persists across tests; the plug-in places its
            // button next to this item.
            if (!_toolbar.Items.ContainsKey("MissionWarning"))
            {
                _toolbar.Items.Add(new ToolStripButton("MissionWarning") { Name = "MissionWarning" });
            }
            _plugin.RunOnStart();
        }

        protected ToolStripButton Button
        {
            get { return Field<ToolStripButton>(_plugin, "tsButton"); }
        }

        protected static T Field<T>(object o, string name)
        {
            // Reads a private instance field of the object's runtime type; a wrong name gives null
            // from GetField and then a NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        // runs the UI until done, false when it takes longer than seconds
        protected static bool Pump(Func<bool> done, double seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                // DoEvents lets the WinForms timers of the plug-in and the map tick on this thread
                // between checks.
                Application.DoEvents();
                if (done())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        // a connected vehicle link with the vehicle at the map centre, 100 m up
        protected static CurrentState Connect()
        {
            MainView.MavConnection = new MavConnection() { IsConnected = true };
            var state = MainView.MavConnection.CurrentState;
            state.GlobalPositionInt.IsValid = true;
            state.VehiclePositionAlt = new PointLatLngAlt(47.0, 8.0, 100);
            return state;
        }

        public void Dispose()
        {
            if (Field<System.Windows.Forms.Timer>(_plugin, "adsbTimer").Enabled)
            {
                Button.PerformClick();
            }
            _plugin.RunOnClose();
            _toolbar.Items.Remove(Button);
            MainView._dockMap.MainMap.Overlays.Remove(_plugin.RadarOverlay);
            MainView.MavConnection = null;
        }
    }
}
