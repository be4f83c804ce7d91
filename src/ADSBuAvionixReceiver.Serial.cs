/*
 * Probes a serial port for MAVLink and then receives from it. CheckPort reads until one valid
 * packet arrives, _stop is set or CHECK_PORT_S seconds pass. RunAdsbReception passes every packet
 * to OnPacketReceived until _stop is set or TIMEOUT_S seconds go by without a valid one. Both open
 * their own port through ReadPort, which tests the condition before each read and ends quietly if
 * the port can't be opened or fails.
 */
using MavLinkNet;
using System;
using System.IO.Ports;

namespace AdsbPlugin
{
    partial class ADSBuAvionixReceiver
    {
        private const int CHECK_PORT_S = 3;

        // true when a valid MAVLink packet comes on the port within CHECK_PORT_S
        private bool CheckPort(string port, int baud)
        {
            bool found = false;
            DateTime start = DateTime.Now;
            var walker = new MavLinkAsyncWalker();
            walker.PacketReceived += (s, packet) => found |= packet.IsValid;
            ReadPort(port, baud, walker, () => !found && !_stop && (DateTime.Now - start).TotalSeconds < CHECK_PORT_S);
            return found;
        }

        // receive until stopped, the port fails or no valid packet came for TIMEOUT_S
        private void RunAdsbReception(string port, int baud)
        {
            DateTime last_valid = DateTime.Now;
            var walker = new MavLinkAsyncWalker();
            walker.PacketReceived += OnPacketReceived;
            // Only valid packets restart the clock, so a port that sends nothing but noise still
            // times out.
            walker.PacketReceived += (s, packet) =>
            {
                if (packet.IsValid)
                {
                    last_valid = DateTime.Now;
                }
            };
            ReadPort(port, baud, walker, () => !_stop && (DateTime.Now - last_valid).TotalSeconds < TIMEOUT_S);
        }

        private void ReadPort(string port, int baud, MavLinkAsyncWalker walker, Func<bool> keep_reading)
        {
            var buffer = new byte[1024];
            try
            {
                // The 500 ms ReadTimeout wakes a silent read, so keep_reading is checked about
                // twice a second even when no bytes arrive.
                using (var serial = new SerialPort(port, baud) { ReadTimeout = 500 })
                {
                    serial.Open();
                    while (keep_reading())
                    {
                        try
                        {
                            walker.ProcessReceivedBytes(buffer, 0, serial.Read(buffer, 0, buffer.Length));
                        }
                        catch (TimeoutException)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the port can't be opened or failed (unplugged)
            }
        }
    }
}
