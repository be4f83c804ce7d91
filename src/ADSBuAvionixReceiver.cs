/*
 * Scans serial ports on a low-priority background thread for a receiver speaking MAVLink, and
 * passes the ADS-B vehicle messages it receives to the callback given at construction. Run repeats
 * the scan with long pauses: it lists COM ports, tries CheckPort at 57600 baud on each USB one,
 * and hands the first port accepted to RunAdsbReception. OnPacketReceived stamps
 * _mavlink_last_message, and IsRunning compares that stamp against TIMEOUT_S to report whether the
 * link is alive.
 */
using MavLinkNet;
using System;
using System.IO.Ports;
using System.Security.Principal;
using System.Threading;

namespace AdsbPlugin
{
    partial class ADSBuAvionixReceiver
    {
        private const int TIMEOUT_S = 15;
        private Action<UasAdsbVehicle> _adsb_mav_callback;
        private Thread _thread = null;
        private bool _stop = false;
        private DateTime _mavlink_last_message = DateTime.MinValue;

        public ADSBuAvionixReceiver(Action<UasAdsbVehicle> callback)
        {
            _adsb_mav_callback = callback;
            _thread = new Thread(this.Run) { IsBackground = true, Priority = ThreadPriority.Lowest, Name = "ADSBuAvionixReceiver Thread" };
            _thread.Start();
        }

        public void Stop()
        {
            _stop = true;
            // Setting _stop ends the Run loop at its next check; Abort then ends the thread even
            // if it is still sleeping or receiving.
            Thread.Sleep(10);
            _thread.Abort();
        }

        public bool IsRunning() {
            if (_thread.IsAlive)
            {
                // True only while the thread is alive and the last stamp is under 15 s old; until
                // a first packet arrives the stamp is DateTime.MinValue, so this is false.
                return (DateTime.Now - _mavlink_last_message).TotalSeconds < TIMEOUT_S;
            }
            return false;
        }

        private void Run()
        {
            while (!_stop)
            {
                Thread.Sleep(3000);
                // get com port list
                var ports = Win32DeviceMgmt.GetAllCOMPorts();
                if(ports.Count == 0)
                {
                    Thread.Sleep(30000);
                    continue;
                }
                // check for maybe uAvionix serial out on all com ports with baud 57600
                foreach (var port in ports)
                {
                    try
                    {
                        // A port is probed only when its description contains "usb" in any letter
                        // case; once RunAdsbReception returns, the scan breaks and waits 30 s
                        // before listing ports again.
                        if(port.description.ToLower().Contains("usb"))
                        {
                            if (CheckPort(port.name, 57600))
                            {
                                RunAdsbReception(port.name, 57600);
                                break;
                            } else
                            {
                                Thread.Sleep(100);
                            }    
                        }
                    }
                    catch (Exception)
                    {
                        // A failing port costs a 1 s pause, and the scan moves on to the next
                        // port.
                        Thread.Sleep(1000);
                    }
                }
                Thread.Sleep(30000);
            }
        }

        private void OnPacketReceived(object s, MavLinkPacketBase packet)
        {
            if (packet.IsValid)
            {
                // A valid packet with message id 10003 only refreshes the liveness stamp and is
                // not forwarded.
                if (packet.Message.MessageId == 10003)
                {
                    _mavlink_last_message = DateTime.Now;
                } else if(packet.Message is UasAdsbVehicle)
                {
                    var adsb = packet.Message as UasAdsbVehicle;
                    // Tslc below 10 is forwarded, so 9 passes and 10 is dropped.
                    if (adsb.Tslc < 10) // only newer than 10s (data time since last communication in 1s/10 increments) 
                    {
                        _adsb_mav_callback(adsb);
                    }
                }
            }
        }
    }
}
