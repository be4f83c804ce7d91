// Stand-in for MavLinkNet, the MAVLink library of gdGCS: the messages the plug-in
// reads and a frame parser for MAVLink v1 and v2 byte streams.
using System;
using System.Collections.Generic;
using System.Text;

namespace MavLinkNet
{
    public enum MavCmd
    {
        REQUEST_MESSAGE = 512
    }

    public enum AdsbEmitterType
    {
        ADSB_EMITTER_TYPE_NO_INFO, ADSB_EMITTER_TYPE_LIGHT, ADSB_EMITTER_TYPE_SMALL, ADSB_EMITTER_TYPE_LARGE,
        ADSB_EMITTER_TYPE_HIGH_VORTEX_LARGE, ADSB_EMITTER_TYPE_HEAVY, ADSB_EMITTER_TYPE_HIGHLY_MANUV, ADSB_EMITTER_TYPE_ROTOCRAFT,
        ADSB_EMITTER_TYPE_UNASSIGNED, ADSB_EMITTER_TYPE_GLIDER, ADSB_EMITTER_TYPE_LIGHTER_AIR, ADSB_EMITTER_TYPE_PARACHUTE,
        ADSB_EMITTER_TYPE_ULTRA_LIGHT, ADSB_EMITTER_TYPE_UNASSIGNED2, ADSB_EMITTER_TYPE_UAV, ADSB_EMITTER_TYPE_SPACE,
        ADSB_EMITTER_TYPE_UNASSGINED3, ADSB_EMITTER_TYPE_EMERGENCY_SURFACE, ADSB_EMITTER_TYPE_SERVICE_SURFACE, ADSB_EMITTER_TYPE_POINT_OBSTACLE
    }

    public class UasMessage
    {
        public uint MessageId { get; protected set; }

        public UasMessage(uint messageId)
        {
            MessageId = messageId;
        }
    }

    // ADSB_VEHICLE (246)
    public class UasAdsbVehicle : UasMessage
    {
        DateTime _made = DateTime.Now;
        public uint IcaoAddress;
        public int Lat; // degE7
        public int Lon; // degE7
        public int Altitude; // mm
        public ushort Heading; // cdeg
        public ushort HorVelocity; // cm/s
        public char[] Callsign = new char[9];
        public AdsbEmitterType EmitterType;
        public byte Tslc; // s

        public UasAdsbVehicle() : base(246)
        {
        }

        public double GetAgeSeconds
        {
            get { return (DateTime.Now - _made).TotalSeconds; }
        }
    }

    public class MavLinkPacketBase
    {
        public bool IsValid;
        public UasMessage Message;
    }

    // finds MAVLink frames in a byte stream split anywhere
    public class MavLinkAsyncWalker
    {
        /// <summary>
        /// This stub has a CRC extra for only these three ids, so any other message comes out with
        /// IsValid false. The MAVLink standard gives every message its own extra.
        /// </summary>
        static readonly Dictionary<uint, byte> CRC_EXTRA = new Dictionary<uint, byte>() { { 0, 50 }, { 246, 184 }, { 10003, 4 } };
        List<byte> _buffer = new List<byte>();

        public event EventHandler<MavLinkPacketBase> PacketReceived;

        public void ProcessReceivedBytes(byte[] buffer, int start, int length)
        {
            for (int i = start; i < start + length; i++)
            {
                _buffer.Add(buffer[i]);
            }
            while (_buffer.Count > 0)
            {
                if (_buffer[0] != 0xFE && _buffer[0] != 0xFD)
                {
                    _buffer.RemoveAt(0);
                    continue;
                }
                bool v2 = _buffer[0] == 0xFD;
                if (_buffer.Count < 3)
                {
                    return;
                }
                int header = v2 ? 10 : 6;
                int payloadEnd = header + _buffer[1];
                int total = payloadEnd + 2 + (v2 && (_buffer[2] & 0x01) != 0 ? 13 : 0);
                if (_buffer.Count < total)
                {
                    return;
                }
                byte[] frame = _buffer.GetRange(0, total).ToArray();
                ushort crc = 0xFFFF;
                for (int i = 1; i < payloadEnd; i++)
                {
                    crc = Crc(crc, frame[i]);
                }
                uint msgid = v2 ? (uint)(frame[7] | frame[8] << 8 | frame[9] << 16) : frame[5];
                byte extra;
                var packet = new MavLinkPacketBase();
                packet.IsValid = CRC_EXTRA.TryGetValue(msgid, out extra) && Crc(crc, extra) == (frame[payloadEnd] | frame[payloadEnd + 1] << 8);
                // a bad frame is skipped from its start byte only
                _buffer.RemoveRange(0, packet.IsValid ? total : 1);
                // v2 senders cut the payload's trailing zeros: fill them back
                byte[] payload = new byte[255];
                Array.Copy(frame, header, payload, 0, payloadEnd - header);
                packet.Message = msgid == 246 ? ReadAdsbVehicle(payload) : new UasMessage(msgid);
                PacketReceived?.Invoke(this, packet);
            }
        }

        // CRC-16/MCRF4XX
        static ushort Crc(ushort crc, byte b)
        {
            int tmp = (b ^ crc) & 0xFF;
            tmp ^= (tmp << 4) & 0xFF;
            return (ushort)((crc >> 8) ^ (tmp << 8) ^ (tmp << 3) ^ (tmp >> 4));
        }

        /// <summary>
        /// The offsets follow the standard ADSB_VEHICLE payload, but this stub skips vertical
        /// velocity, flags, squawk and altitude type at bytes 20 to 26, which the standard message
        /// carries.
        /// </summary>
        static UasAdsbVehicle ReadAdsbVehicle(byte[] p)
        {
            return new UasAdsbVehicle()
            {
                IcaoAddress = BitConverter.ToUInt32(p, 0),
                Lat = BitConverter.ToInt32(p, 4),
                Lon = BitConverter.ToInt32(p, 8),
                Altitude = BitConverter.ToInt32(p, 12),
                Heading = BitConverter.ToUInt16(p, 16),
                HorVelocity = BitConverter.ToUInt16(p, 18),
                Callsign = Encoding.ASCII.GetChars(p, 27, 9),
                EmitterType = (AdsbEmitterType)p[36],
                Tslc = p[37]
            };
        }
    }
}
