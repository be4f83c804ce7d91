/*
 * Checks the plug-in's OGN side against a fake APRS server: a loopback listener opened once for
 * the class, whose port each test hands to the fixture, so OgnReader connects there on RunOnStart.
 * The first test answers every connection with a canned feed and records each login line, then
 * waits until two aircraft are parsed and drawn. The theory calls the static beacon parser with no
 * connection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace AdsbPlugin.Tests
{
    public class OgnTests : PluginFixture
    {
        static TcpListener _server = Listen();

        static TcpListener Listen()
        {
            // Port 0 lets the system choose a free port, which the constructor reads back from
            // LocalEndpoint.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            return server;
        }

        public OgnTests() : base(((IPEndPoint)_server.LocalEndpoint).Port)
        {
        }

        [Fact]
        public void OgnBeacons_BecomeAircraftOnTheMap()
        {
            var logins = new List<string>();
            // Only the two FLR beacons may become aircraft; the # line, the EDLF receiver beacon
            // and the cut-off last line must leave the count at two.
            var feed = "# aprsc 2.1.4-g408ed49\r\n" +
                "FLRDD83BC>APRS,qAS,EDLF:/163148h4700.56N/00800.42E'276/075/A=001551 !W52! id06DD83BC +019fpm +0.0rot 6.2dB\r\n" +
                "FLRDDA5BA>APRS,qAS,LFMX:/165829h4701.38N/00759.45E'086/007/A=003296 !W07! id1EDDA5BA -019fpm +0.0rot 5.5dB\r\n" +
                "EDLF>APRS,TCPIP*,qAC,GLIDERN2:/163137h4700.00NI00800.00E&/A=000246 v0.2.8 CPU:0.4\r\n" +
                "FLRDD0000>APRS,qAS,EDLF:/1631garbled\r\n";
            var ogn = Field<OgnReader>(_plugin, "OgnReader");
            // serve every reader that connects: readers of earlier tests retry too
            Assert.True(Pump(() =>
            {
                while (_server.Pending())
                {
                    var client = _server.AcceptTcpClient();
                    logins.Add(new StreamReader(client.GetStream()).ReadLine());
                    new StreamWriter(client.GetStream()) { AutoFlush = true }.Write(feed);
                }
                return ogn._aircrafts.Count == 2 && _plugin.RadarOverlay.Markers.Count == 2;
            }));
            // The filter r/47/8/20 comes from the map centre 47, 8 that the fixture sets before
            // RunOnStart.
            Assert.Contains("user gdGCS pass -1 vers AdsbPlugin 1.0 filter r/47/8/20", logins);
            var glider = ogn._aircrafts.Single(a => a.HexAddress == "DD83BC");
            // A=001551 is in feet: 1551 × 0.3048 = 472.7, rounded to 473 m; the address bytes are
            // DD83BC split into 0xDD, 0x83 and 0xBC.
            Assert.Equal(new object[] { "glider", 473, 0xDD, 0x83, 0xBC }, new object[] { glider.AircraftType, glider.AltitudeMeters, (int)glider.ICAOAddress[0], (int)glider.ICAOAddress[1], (int)glider.ICAOAddress[2] });
            // The first digit of !W52! extends the minutes 00.56 to 00.565; 59.45 with !W07!
            // likewise becomes 59.457.
            Assert.Equal(47.0 + 0.565 / 60, glider.Position.Latitude, 6);
            var paraglider = ogn._aircrafts.Single(a => a.HexAddress == "DDA5BA");
            Assert.Equal("paraglider", paraglider.AircraftType);
            Assert.Equal(1005, paraglider.AltitudeMeters);
            Assert.Equal(7 + 59.457 / 60, paraglider.Position.Longitude, 6);
        }

        /// <summary>
        /// The first line needs S and W to give negative degrees; the second has no !W..!
        /// extension, so its minutes keep two decimals.
        /// </summary>
        [Theory]
        [InlineData("FLRDD83BC>APRS,qAS,EDLF:/163148h3352.56S/07012.34W'276/075/A=001551 !W52! id06DD83BC", -(33 + 52.565 / 60), -(70 + 12.342 / 60))]
        [InlineData("ICA4B0E3A>APRS,qAS,Letzi:/072319h4711.41N/00911.03E^127/161/A=004700 id254B0E3A +000fpm", 47 + 11.41 / 60, 9 + 11.03 / 60)]
        public void ParseBeacon_ReadsHemispheresAndPrecisionDigits(string line, double lat, double lon)
        {
            var aircraft = OgnReader.ParseBeacon(line);
            Assert.Equal(lat, aircraft.Position.Latitude, 6);
            Assert.Equal(lon, aircraft.Position.Longitude, 6);
        }
    }
}
