// Stand-in for ADSBReader, the RTL-SDR ADS-B receiver and decoder: there is no
// radio here, so Start() and Stop() do nothing and whoever plays the radio fills Aircraft.
using System;
using System.Collections.Concurrent;

namespace ADSBReader
{
    public class Position
    {
        public double Latitude;
        public double Longitude;

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    public class Aircraft
    {
        public byte[] ICAOAddress = new byte[3];
        public string HexAddress;
        public Position Position;
        public int AltitudeMeters;
        public float Heading;
        public float HorizontalVelocityMs;
        public float VerticalVelocityMs;
        public DateTime LastSeen = DateTime.Now;
        public string AircraftType;
        public int MessageCount;

        public double GetAgeSeconds
        {
            get { return (DateTime.Now - LastSeen).TotalSeconds; }
        }
    }

    public class ADSBReceiver
    {
        // keyed by the aircraft's hex address
        public ConcurrentDictionary<string, Aircraft> Aircraft = new ConcurrentDictionary<string, Aircraft>();

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
