/*
 * Drives the plug-in through the fixture with traffic put in by hand: RTL-SDR aircraft written
 * into the receiver dictionary the plug-in reads, and vehicle ADS-B reports given to the stub
 * vehicle state after Connect. Each test pumps the UI loop until the plug-in's timer has redrawn
 * the radar overlay, then checks markers, routes and the button's tooltip.
 */
using System;
using System.IO;
using System.Linq;
using ADSBReader;
using gdGCS;
using MavLinkNet;
using Xunit;

namespace AdsbPlugin.Tests
{
    public class PluginTests : PluginFixture
    {
        const string PLAIN_TOOLTIP = "Show/Hide ADSB Overlay";

        static Aircraft Aircraft(string hex, double lat, double lon, int alt, double age_s = 0)
        {
            // The address is split big-endian into the ICAO bytes: 4B0001 gives 0x4B, 0x00, 0x01;
            // age_s backdates LastSeen to make a report stale.
            uint address = Convert.ToUInt32(hex, 16);
            return new Aircraft()
            {
                HexAddress = hex,
                ICAOAddress = new byte[] { (byte)(address >> 16), (byte)(address >> 8), (byte)address },
                Position = new Position(lat, lon),
                AltitudeMeters = alt,
                LastSeen = DateTime.Now.AddSeconds(-age_s)
            };
        }

        void Feed(Aircraft aircraft)
        {
            // Replaces any earlier report under the same hex address.
            Field<AdsbReader>(_plugin, "ADSB").ADSBReceiver.Aircraft[aircraft.HexAddress] = aircraft;
        }

        [Fact]
        public void Start_PlacesButtonAndOverlay_AndClickTurnsAdsbOffAndOn()
        {
            // The button must sit directly before the MissionWarning item.
            Assert.Equal(_toolbar.Items.IndexOf(_toolbar.Items["MissionWarning"]) - 1, _toolbar.Items.IndexOf(Button));
            Assert.Contains(_plugin.RadarOverlay, MainView._dockMap.MainMap.Overlays);
            Assert.Equal("adsb", _plugin.RadarOverlay.Id);

            Feed(Aircraft("4B0001", 47.01, 8.0, 500));
            Assert.True(Pump(() => _plugin.RadarOverlay.Markers.Count == 1));
            // Switching off must clear the markers at once, with no pumping, and restore the
            // tooltip without counts.
            Button.PerformClick();
            Assert.Empty(_plugin.RadarOverlay.Markers);
            Assert.Equal(PLAIN_TOOLTIP, Button.ToolTipText);
            Button.PerformClick();
            Assert.True(Pump(() => _plugin.RadarOverlay.Markers.Count == 1));
        }

        [Fact]
        public void RtlSdrAircraft_NearOnesDrawnWithTrail_AllCounted_StaleDropped()
        {
            Feed(Aircraft("4B0001", 47.01, 8.0, 500));
            Feed(Aircraft("4B0002", 47.0, 8.01, 3000)); // too high
            Feed(Aircraft("4B0003", 47.02, 8.0, 500, 31)); // not seen for 31 s
            // Around the centre 47, 8, 4B0001 is about 1.1 km north and 4B0002 about 0.76 km east;
            // the tooltip counts both, while 4B0003, 31 s old, is left out.
            Assert.True(Pump(() => Button.ToolTipText.Contains("in range: 2")), Button.ToolTipText);
            Assert.Single(_plugin.RadarOverlay.Markers);
            // Only the aircraft under the altitude cut gets a marker and a trail, named from its
            // address in lower-case hex.
            Assert.Equal("ADSB 0x4b0001", Assert.Single(_plugin.RadarOverlay.Routes).Name);
        }

        [Fact]
        public void VehicleAdsb_DrawsAircraftAndShip_AndWarnsOfTheClosest()
        {
            var state = Connect();
            // the vehicle's own transponder, echoed first by both sources, is no collision and hides none
            Feed(Aircraft("000001", 47.0, 8.0, 100));
            // Lat and Lon are in 1e-7 degrees and Altitude in millimetres, as in MAVLink
            // ADSB_VEHICLE: 0x1001 is 0.009° north, about 1000.8 m, at 150 m, 50 m above the
            // vehicle.
            state.HandleAdsbVehicle(new UasAdsbVehicle() { IcaoAddress = 0x0001, Lat = 470000000, Lon = 80000000, Altitude = 100000 });
            state.HandleAdsbVehicle(new UasAdsbVehicle() { IcaoAddress = 0x1001, Lat = 470090000, Lon = 80000000, Altitude = 150000 });
            state.HandleAdsbVehicle(new UasAdsbVehicle() { IcaoAddress = 0x1002, Lat = 470000000, Lon = 80200000, EmitterType = AdsbEmitterType.ADSB_EMITTER_TYPE_SERVICE_SURFACE });
            var output = new StringWriter();
            var stdout = Console.Out;
            // The stub host prints its messages to the console, so output is captured, and
            // restored even when the wait fails.
            Console.SetOut(output);
            try
            {
                Assert.True(Pump(() => _plugin.RadarOverlay.Markers.Count == 5));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains(_plugin.RadarOverlay.Markers, m => m.ToolTipText.StartsWith("Collision Warning!\nDistance: 1000m"));
            // The expected figures are the ground distance, 1000 m rather than the 1002 m of a 3D
            // distance, and vehicle minus aircraft altitude, 100 − 150.
            Assert.Contains("Distance: 1000m, Alt difference: -50m", output.ToString());
            Assert.Contains("Closest Distance: 1000m", Button.ToolTipText);
        }
    }
}
