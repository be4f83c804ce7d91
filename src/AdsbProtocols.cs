/*
 * Provides two traffic sources for the ADS-B overlay. AdsbReader starts and stops an ADSBReceiver
 * and records in rtlSdrEnabled whether the start succeeded. OgnReader keeps a background TCP
 * connection to an OGN APRS server, parses each aircraft beacon into an Aircraft and keeps the
 * latest one per HexAddress in _aircrafts, which the UI thread reads under the same lock.
 * UpdateMap prunes stale entries and resends the area filter when the map centre moves.
 */
using GMap.NET;
using GMap.NET.WindowsForms;
using ADSBReader;
using System;
using System.Windows.Forms;
using Utilities;
using gdGCS;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AdsbPlugin
{
    public class AdsbReader
    {
        public ADSBReader.ADSBReceiver ADSBReceiver;

        const double ADSB_RANGE = 50000; // only show vehicles within 50000m

        public bool rtlSdrEnabled = false;

        public AdsbReader()
        {
            ADSBReceiver = new ADSBReceiver();
        }

        public void StartADSB_Reader()
        {
            try
            {
                ADSBReceiver.Start();
                // Set to true only if Start returns without throwing; any exception leaves it
                // false.
                rtlSdrEnabled = true;
            }
            catch (Exception)
            {
                rtlSdrEnabled = false;
            }
        }

        public void StopADSB_Reader()
        {
            // Cleared before stopping, so a Stop that throws still leaves the flag false.
            rtlSdrEnabled = false;
            try
            {
                if (ADSBReceiver != null)
                    ADSBReceiver.Stop();
            }
            catch { }
        }
    }

    // the Open Glider Network's APRS feed of the aircraft around the map centre
    public class OgnReader
    {
        public static string Host = "aprs.glidernet.org";
        public static int Port = 14580;

        const int RECONNECT_MS = 10000;
        const double FT_M = 0.3048;
        const double KNOT_MS = 0.514444;
        static readonly string[] AIRCRAFT_TYPES = { "unknown", "glider", "towplane", "helicopter", "skydiver", "dropplane", "hangglider", "paraglider",
            "poweredplane", "jetairplane", "ufo", "balloon", "airship", "drone", "unknown", "staticobject" };
        // e.g. FLRDD83BC>APRS,qAS,EDLF:/163148h5124.56N/00634.42E'276/075/A=001551 !W52! id06DD83BC +019fpm
        static readonly Regex BEACON = new Regex(@"^\w+>[^:]+:[/@]\d{6}h(\d{2})(\d{2}\.\d{2})([NS]).(\d{3})(\d{2}\.\d{2})([EW]).(\d{3})/(\d{3})/A=(-?\d+)");
        /// <summary>
        /// Optional extension that supplies one more digit for the latitude and longitude minutes.
        /// </summary>
        static readonly Regex PRECISION = new Regex(@" !W(\d)(\d)!");
        static readonly Regex ID = new Regex(@" id([0-9A-F]{2})([0-9A-F]{6})");
        static readonly Regex CLIMB = new Regex(@" ([+-]\d+)fpm");

        /// <summary>
        /// The reader thread, UpdateMap and Adsb all access this under a lock on the list itself.
        /// </summary>
        public List<Aircraft> _aircrafts = new List<Aircraft>();
        string _filter;
        /// <summary>
        /// Set by the reader thread and null between connections, so Send writes nothing then.
        /// </summary>
        NetworkStream _stream;

        public OgnReader()
        {
            // Computed before the thread starts, so the login line carries the current map centre.
            _filter = Filter(MainView._dockMap.MainMap.Position);
            new Thread(Run) { IsBackground = true, Name = "OgnReader Thread" }.Start();
        }

        // called at each map update: drops aircraft not heard for 30s and follows the map centre
        public void UpdateMap()
        {
            lock (_aircrafts)
            {
                _aircrafts.RemoveAll(a => a.GetAgeSeconds > 30);
            }
            string filter = Filter(MainView._dockMap.MainMap.Position);
            if (filter != _filter)
            {
                _filter = filter;
                try
                {
                    // The filter goes out as a '#' line on the open connection; a failed write is
                    // ignored, and the next login uses _filter anyway.
                    Send("#" + filter);
                }
                catch (Exception)
                {
                }
            }
        }

        static string Filter(PointLatLng center)
        {
            // Example: a centre of 51.40942, 6.57370 gives "filter r/51.4094/6.5737/20"; map moves
            // that round to the same four decimals send nothing.
            return string.Format(CultureInfo.InvariantCulture, "filter r/{0:0.####}/{1:0.####}/{2}", center.Lat, center.Lng, Adsb.ADSB_RANGE_M / 1000);
        }

        void Send(string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\r\n");
            _stream?.Write(bytes, 0, bytes.Length);
        }

        private void Run()
        {
            while (true)
            {
                try
                {
                    using (var client = new TcpClient(Host, Port))
                    using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    {
                        _stream = client.GetStream();
                        // read-only login
                        Send("user gdGCS pass -1 vers AdsbPlugin 1.0 " + _filter);
                        string line;
                        // Server lines starting with '#' are skipped; a null from ReadLine means
                        // the connection closed, which leads to the 10 s pause and a reconnect.
                        while ((line = reader.ReadLine()) != null)
                        {
                            var aircraft = line.StartsWith("#") ? null : ParseBeacon(line);
                            if (aircraft != null)
                            {
                                lock (_aircrafts)
                                {
                                    // A new beacon replaces any entry with the same HexAddress, so
                                    // each aircraft appears once.
                                    _aircrafts.RemoveAll(a => a.HexAddress == aircraft.HexAddress);
                                    _aircrafts.Add(aircraft);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // can't connect or the connection dropped: try again after a pause
                }
                _stream = null;
                Thread.Sleep(RECONNECT_MS);
            }
        }

        // an aircraft beacon, null for other lines
        internal static Aircraft ParseBeacon(string line)
        {
            // With the sample line, 5124.56N plus the !W52! digit 5 gives minutes 24.565, so 51 +
            // 24.565 / 60 = 51.40942; 00634.42E plus 2 gives 6.57370. A=001551 ft × 0.3048 rounds
            // to 473 m, 075 knots becomes 38.58 m/s, and +019fpm becomes 0.0965 m/s. Lines without
            // both the position and the id field return null.
            var m = BEACON.Match(line);
            var id = ID.Match(line);
            if (!m.Success || !id.Success)
            {
                return null;
            }
            var precision = PRECISION.Match(line);
            var climb = CLIMB.Match(line);
            // Example: id byte 0x06 shifted right by 2 and masked gives 1, "glider", and address
            // DD83BC fills the three ICAO bytes.
            uint address = Convert.ToUInt32(id.Groups[2].Value, 16);
            // id byte: bit 7 stealth, bit 6 no-tracking, bits 5-2 aircraft type, bits 1-0 address type
            int type = (Convert.ToInt32(id.Groups[1].Value, 16) >> 2) & 0x0F;
            return new Aircraft()
            {
                ICAOAddress = new byte[] { (byte)(address >> 16), (byte)(address >> 8), (byte)address },
                HexAddress = id.Groups[2].Value,
                Position = new Position(Coordinate(m.Groups[1].Value, m.Groups[2].Value + precision.Groups[1].Value, m.Groups[3].Value == "S"),
                    Coordinate(m.Groups[4].Value, m.Groups[5].Value + precision.Groups[2].Value, m.Groups[6].Value == "W")),
                AltitudeMeters = (int)Math.Round(int.Parse(m.Groups[9].Value) * FT_M),
                Heading = int.Parse(m.Groups[7].Value),
                HorizontalVelocityMs = (float)(int.Parse(m.Groups[8].Value) * KNOT_MS),
                VerticalVelocityMs = climb.Success ? (float)(int.Parse(climb.Groups[1].Value) * FT_M / 60) : 0,
                AircraftType = AIRCRAFT_TYPES[type]
            };
        }

        // ddmm.mm(m) to degrees
        static double Coordinate(string degrees, string minutes, bool negative)
        {
            // Example: "51" and "24.565" give 51.40942; negative flips the sign for S and W.
            double value = int.Parse(degrees) + double.Parse(minutes, CultureInfo.InvariantCulture) / 60;
            return negative ? -value : value;
        }
    }
}
