/*
 * Tests reading a uAvionix ADS-B receiver from hand-built MAVLink frames: Crc and Frame assemble
 * checksummed v1 or v2 frames, and AdsbVehicle fills an ADSB_VEHICLE payload for them. The first
 * test links a socat pseudo-terminal pair under an unused /dev/ttyUSB name and writes frames into
 * the other end until the plug-in finds the receiver; the second feeds the frame walker directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MavLinkNet;
using Xunit;

namespace AdsbPlugin.Tests
{
    public class UAvionixTests : PluginFixture
    {
        // CRC-16/MCRF4XX
        static ushort Crc(ushort crc, byte b)
        {
            for (int i = 0; i < 8; i++, b >>= 1)
            {
                // Reflected polynomial 0x8408, one bit at a time, lowest bit first; Frame starts
                // it at 0xFFFF.
                crc = (ushort)(((crc ^ b) & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            return crc;
        }

        static byte[] Frame(uint msgid, byte crc_extra, byte[] payload, bool v2 = true)
        {
            int len = payload.Length;
            // Stops at one byte, so an all-zero payload keeps a length of 1.
            while (v2 && len > 1 && payload[len - 1] == 0)
            {
                len--; // v2 senders cut the trailing zeros
            }
            // v2 header: 0xFD, length, two zero flag bytes, sequence 7, system 1, component 1 and
            // a three-byte little-endian message id; v1 has no flags and a one-byte id.
            var frame = new List<byte>(v2 ? new byte[] { 0xFD, (byte)len, 0, 0, 7, 1, 1, (byte)msgid, (byte)(msgid >> 8), (byte)(msgid >> 16) } : new byte[] { 0xFE, (byte)len, 7, 1, 1, (byte)msgid });
            frame.AddRange(payload.Take(len));
            // The checksum covers every byte after the start marker plus the CRC extra byte, and
            // is appended low byte first.
            ushort crc = frame.Skip(1).Concat(new[] { crc_extra }).Aggregate((ushort)0xFFFF, Crc);
            frame.AddRange(new[] { (byte)crc, (byte)(crc >> 8) });
            return frame.ToArray();
        }

        static byte[] AdsbVehicle(uint icao, double lat, double lon, byte tslc)
        {
            // Lat and lon go in as 1e-7 degrees and altitude as 150000 mm (150 m) at offsets 4, 8
            // and 12; byte 37 is tslc.
            var payload = new byte[38];
            BitConverter.GetBytes(icao).CopyTo(payload, 0);
            BitConverter.GetBytes((int)(lat * 1e7)).CopyTo(payload, 4);
            BitConverter.GetBytes((int)(lon * 1e7)).CopyTo(payload, 8);
            BitConverter.GetBytes(150000).CopyTo(payload, 12);
            payload[37] = tslc;
            return Frame(246, 184, payload);
        }

        [Fact]
        public void UsbReceiver_HandsYoungValidReportsToTheVehicle()
        {
            var state = Connect();
            string port = Enumerable.Range(0, 100).Select(n => "/dev/ttyUSB" + n).First(p => !File.Exists(p));
            string peer = Path.GetTempFileName();
            File.Delete(peer);
            var socat = Process.Start("socat", $"PTY,link={port},raw,echo=0 PTY,link={peer},raw,echo=0");
            try
            {
                Assert.True(Pump(() => File.Exists(peer)));
                var broken = AdsbVehicle(0x3003, 47.01, 8.0, 2);
                // Byte 20 is payload offset 10, past the 10-byte header, so the frame keeps its
                // shape but fails its checksum.
                broken[20] ^= 0xFF;
                // Only 0x1001, with tslc 2, should reach the vehicle: 0x2002 has tslc 12 and the
                // broken copy fails its CRC.
                var frames = Frame(10003, 4, new byte[] { 1 }).Concat(AdsbVehicle(0x1001, 47.03, 8.0, 2)).Concat(AdsbVehicle(0x2002, 47.01, 8.01, 12)).Concat(broken).ToArray();
                using (var pty = new FileStream(peer, FileMode.Open, FileAccess.Write))
                {
                    // The burst is rewritten every half second until the plug-in has opened the
                    // port, found the receiver and drawn, within 30 s.
                    var next = DateTime.MinValue;
                    Assert.True(Pump(() =>
                    {
                        if (DateTime.Now > next)
                        {
                            pty.Write(frames, 0, frames.Length);
                            pty.Flush();
                            next = DateTime.Now.AddSeconds(0.5);
                        }
                        return Button.ToolTipText.Contains("uAvionix receiver found") && _plugin.RadarOverlay.Markers.Count > 0;
                    }, 30), Button.ToolTipText);
                }
                Assert.Equal(0x1001u, Assert.Single(state.ADSB_Collection).IcaoAddress);
                Assert.Single(_plugin.RadarOverlay.Markers);
            }
            finally
            {
                socat.Kill();
            }
        }

        [Fact]
        public void Walker_FindsSplitV1AndCutV2Frames()
        {
            var packets = new List<MavLinkPacketBase>();
            var walker = new MavLinkAsyncWalker();
            walker.PacketReceived += (s, packet) => packets.Add(packet);
            var payload = new byte[38];
            BitConverter.GetBytes(-123456789).CopyTo(payload, 8);
            payload[27] = (byte)'G';
            var v1 = Frame(246, 184, payload, false);
            var v2 = Frame(246, 184, payload);
            // The last nonzero byte is the callsign's 'G' at offset 27, so v2 keeps 28 payload
            // bytes: 40 bytes in all against 46 for v1.
            Assert.True(v2.Length < v1.Length + 4); // trailing zeros cut
            var bytes = new byte[] { 0x00, 0x55 }.Concat(v1).Concat(v2).ToArray();
            // Two junk bytes lead and the split at 20 falls inside the v1 frame, so the walker
            // must skip noise and carry a partial frame across calls.
            walker.ProcessReceivedBytes(bytes, 0, 20);
            walker.ProcessReceivedBytes(bytes, 20, bytes.Length - 20);
            var valid = packets.Where(p => p.IsValid).Select(p => (UasAdsbVehicle)p.Message).ToList();
            Assert.Equal(2, valid.Count);
            // The v2 copy gives the same Lon and callsign only if its cut zeros are restored.
            Assert.All(valid, adsb => Assert.Equal(-123456789, adsb.Lon));
            Assert.All(valid, adsb => Assert.Equal("G", new string(adsb.Callsign).Trim('\0')));
        }
    }
}
