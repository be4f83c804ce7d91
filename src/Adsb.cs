/*
 * Adds an ADS-B traffic overlay to the ground station map and raises proximity warnings.
 * RunOnStart adds a toolbar button and a GMap overlay, creates the AdsbReader and OgnReader
 * sources and a 2 s timer, then calls ToggleADSB, which switches timer and reader together. Each
 * AdsbTimer_Tick rebuilds the overlay: receiver aircraft, MAVLink ADSB_VEHICLE entries and OGN
 * beacons are drawn, positions extend per-address trails, and the aircraft nearest the vehicle
 * feeds a collision warning. The serial receiver exists only while connected; UpdateImage reports
 * its found or lost changes and sets the button icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GMap.NET;
using GMap.NET.WindowsForms;
using System.Net.Sockets;
using System.Threading;
using gdGCS;
using Utilities;
using System.Drawing;
using System.Windows.Forms;
using MavLinkNet;
using ADSBReader;

namespace AdsbPlugin
{
    public class Adsb : GDPlugin.IPlugin
    {
        ToolStripButton tsButton;
        public GMapOverlay RadarOverlay = new GMapOverlay("adsb");
        AdsbReader ADSB;
        OgnReader OgnReader;

        ADSBuAvionixReceiver _ADSBuavionicsReceiver;
        /// <summary>
        /// Last state seen by UpdateImage, so the found and lost messages fire only when the state
        /// changes.
        /// </summary>
        bool _uAvionix_running = false;
        /// <summary>
        /// Base tooltip saved at start; every tick rebuilds the tooltip from it, so added lines
        /// don't pile up.
        /// </summary>
        string _adsb_tooltip_text = "";
        /// <summary>
        /// Recent positions per 24-bit address, oldest first and at most 100 each; entries are kept
        /// even while an aircraft is out of range.
        /// </summary>
        Dictionary<uint, List<PointLatLng>> _adsb_trails = new Dictionary<uint, List<PointLatLng>>();
        /// <summary>
        /// Addresses drawn during the current tick; only their trails are shown.
        /// </summary>
        List<UInt32> adsb_aircraft_active = new List<UInt32>();
        System.Windows.Forms.Timer adsbTimer;
        /// <summary>
        /// Horizontal distance to the closest aircraft on the previous tick, or int.MaxValue when
        /// there was none; a warning repeats only when traffic comes closer than this.
        /// </summary>
        int _adsb_min_dist = int.MaxValue;

        public DarkUI.Docking.DarkToolWindow pluginUI { get; set; }
        public bool isWidget { get { return false; } }
        public string Name { get { return "ADSB Overlay"; } }
        public string MenuPath { get { return ""; } }
        public string InsertAfter { get { return ""; } }
        public string gcsVersion { get { return "1.9.7.*"; } }
        public bool isLicenseValidated { get; set; }

        /// <summary>
        /// Also sets the radius of the OGN area filter: 20000 / 1000 gives 20 km.
        /// </summary>
        public const double ADSB_RANGE_M = 20000; // only show vehicles within 20000m
        /// <summary>
        /// addAircraftToMap compares this with the aircraft's own altitude, while the MAVLink path
        /// compares it with the altitude difference to the vehicle.
        /// </summary>
        public const double ADSB_RANGE_ALT_M = 2000; // only show vehicles within 2000m vertically
        const double WARNING_DIST_MIN_M = 50; // don't warn closer than this
        const double WARNING_DIST_M = 2000; // warn vehicles closer than this

        public void RunOnStart()
        {
            MainView MainView = MainView.GetInstance();

            tsButton = new ToolStripButton()
            {
                Alignment = ToolStripItemAlignment.Right,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Name = "ADSB Overlay",
                ToolTipText = "Show/Hide ADSB Overlay",
                Text = "ADSB Overlay",
                Size = new System.Drawing.Size(29, 29),
                Margin = new System.Windows.Forms.Padding(7, 1, 0, 2),
                Image = AdsbPlugin.Properties.Resources.adsbDisabled,
                ImageScaling = ToolStripItemImageScaling.None,
                ImageTransparentColor = System.Drawing.Color.Magenta
            };

            // insert the button before the mission warning button if it's present
            int location = -1;
            for(int i = 0; i < MainView.TopMenuToolStrip.Items.Count; i++)
            {
                if(MainView.TopMenuToolStrip.Items[i].Name == "MissionWarning")
                {
                    location = i;
                    break;
                }
            }
            if(location >= 0)
            {
                MainView.TopMenuToolStrip.Items.Insert(location, tsButton);
            } else
            {
                MainView.TopMenuToolStrip.Items.Add(tsButton);
            }

            tsButton.Visible = true;
            tsButton.AutoSize = true;

            // add adsb map layer
            if(!MainView._dockMap.GDMap.MapControl.Overlays.Contains(RadarOverlay))
            {
                MainView._dockMap.GDMap.MapControl.Overlays.Add(RadarOverlay);
            }

            _adsb_tooltip_text = tsButton.ToolTipText;

            ADSB = new AdsbReader();

            // OgnReader's constructor reads the map position and starts its thread, so the map
            // must already exist at this point.
            OgnReader = new OgnReader();

            adsbTimer = new System.Windows.Forms.Timer();
            adsbTimer.Tick += AdsbTimer_Tick;
            // A Windows Forms timer ticks on the UI thread, so each tick can change the overlay
            // and the button directly.
            adsbTimer.Interval = 2000;

            tsButton.Click += TsButton_Click;

            // The timer starts disabled, so this first toggle starts the reader and the timer.
            ToggleADSB();
        }

        /// <summary>
        /// Returns the predicted position even when the aircraft is filtered out or an exception is
        /// swallowed, so the caller can still use it; drawing the marker into RadarOverlay is a
        /// side effect.
        /// </summary>
        private PointLatLngAlt addAircraftToMap(ADSBReader.Aircraft aircraft, PointLatLngAlt locPos)
        {
            PointLatLngAlt ac_location = new PointLatLngAlt(aircraft.Position.Latitude, aircraft.Position.Longitude, aircraft.AltitudeMeters);
            try
            {
                // Horizontal distance is measured from the reported position before prediction,
                // while the altitude filter below uses the predicted altitude.
                var horDist = locPos.GetDistance(ac_location);

                // predict aircraft drift based on heading, horizontal and vertical speed over time
                ac_location = ac_location.newpos(aircraft.Heading, aircraft.HorizontalVelocityMs * aircraft.GetAgeSeconds, aircraft.VerticalVelocityMs * 0.1 * aircraft.GetAgeSeconds);

                uint icao = 0;
                if (aircraft.ICAOAddress.Length >= 3)
                {
                    // Bytes 0xDD, 0x83 and 0xBC combine to 0xDD83BC; a shorter array leaves icao
                    // at 0, which gets no trail and is never marked active.
                    icao = ((uint)aircraft.ICAOAddress[0] << 16) + ((uint)aircraft.ICAOAddress[1] << 8) + aircraft.ICAOAddress[2];
                    if (icao > 0)
                    {
                        if (!_adsb_trails.ContainsKey(icao))
                        {
                            _adsb_trails[icao] = new List<PointLatLng>();
                        }
                        _adsb_trails[icao].Add(ac_location);
                        // Adding first and then dropping the oldest keeps each trail at 100 points
                        // at most.
                        if (_adsb_trails[icao].Count > 100)
                        {
                            _adsb_trails[icao].RemoveAt(0); // remove oldest
                        }
                    }
                }

                // The trail has already been extended, but an aircraft skipped here is not marked
                // active, so its trail is not drawn this tick.
                if (horDist > ADSB_RANGE_M || ac_location.Alt > ADSB_RANGE_ALT_M)
                {
                    return ac_location; // ignore ac that far away
                }

                if (icao > 0)
                {
                    adsb_aircraft_active.Add(icao);
                }

                //show aircraft
                Bitmap bitmap = Properties.Resources.flightradar;
                if (aircraft.AircraftType != null)
                {
                    switch (aircraft.AircraftType.ToLower())
                    {
                        case "helicopter":
                            bitmap = Properties.Resources.helicopter;
                            break;
                        case "drone":
                            bitmap = Properties.Resources.drone;
                            break;
                        case "glider":
                            bitmap = Properties.Resources.Glider;
                            break;
                        case "paraglider":
                            bitmap = Properties.Resources.Paraglider;
                            break;
                        case "hangglider":
                            bitmap = Properties.Resources.HangGlider;
                            break;
                        case "balloon":
                            bitmap = Properties.Resources.balloon;
                            break;
                        case "jetairplane":
                            bitmap = Properties.Resources.Jet;
                            break;
                        case "skydiver":
                            bitmap = Properties.Resources.Parachute;
                            break;
                        default:
                            // Types outside the list keep the flightradar icon unless MessageCount
                            // is 0, which selects the powered-plane icon; a null type also keeps
                            // flightradar.
                            if (aircraft.MessageCount == 0)
                            {
                                bitmap = Properties.Resources.PoweredPlane;
                            }
                            break;
                    }
                }
                string tagAGL = "";
                try
                {
                    // The AGL value is the altitude minus srtm.getAltitude at that position; if
                    // the lookup throws, the label shows AMSL only.
                    var alt_ground = (int)(ac_location.Alt - srtm.getAltitude(ac_location.Lat, ac_location.Lng, 16).alt);
                    tagAGL = $" ({alt_ground}m AGL)";
                }
                catch { }
                this.RadarOverlay.Markers.Add(new GMapMarkerADSB(ac_location, bitmap, aircraft.Heading, aircraft.HorizontalVelocityMs, $"AMSL: {aircraft.AltitudeMeters}m" + tagAGL));

            }
            catch (Exception)
            {
            }
            return ac_location;
        }

        private void AdsbTimer_Tick(object sender, EventArgs e)
        {
            // Emptying the overlay means each tick redraws every source from current data.
            RadarOverlay.Clear();

            int numAircraft = 0;

            // Range filters measure from the map centre, collision checks from the vehicle.
            PointLatLngAlt mapLoc = new PointLatLngAlt(MainView._dockMap.MainMap.Position.Lat, MainView._dockMap.MainMap.Position.Lng);
            PointLatLngAlt vehicleLoc = new PointLatLngAlt();
            PointLatLngAlt closestLoc = new PointLatLngAlt();
            // vehicleLoc stays as constructed unless the vehicle is connected with a valid global
            // position, and in that case the closest-aircraft search below is skipped.
            if (MainView.MavConnection != null && MainView.MavConnection.IsConnected)
            {
                if (MainView.MavConnection.CurrentState.GlobalPositionInt.IsValid)
                {
                    vehicleLoc = MainView.MavConnection.CurrentState.VehiclePositionAlt;
                }
            }

            adsb_aircraft_active.Clear(); // clear the list of active ids, old ones will be removed

            if (ADSB.rtlSdrEnabled)
            {
                // Receiver aircraft last seen within 30 s, taken in HexAddress order.
                foreach (ADSBReader.Aircraft aircraft in ADSB.ADSBReceiver.Aircraft.Where(a => {

                    // ignore aircraft not seen for 30s
                    return ((DateTime.Now - a.Value.LastSeen).TotalSeconds <= 30);

                }).OrderBy(a => a.Value.HexAddress).Select(a => {

                    return a.Value;

                }))
                {
                    if (aircraft.Position != null)
                    {
                        var ac_location = addAircraftToMap(aircraft, mapLoc);
                        numAircraft++;

                        // update the closest vehicle position and update the distance
                        if (vehicleLoc.isValid() && aircraft.GetAgeSeconds < 30.0)
                        {
                            if (!closestLoc.isValid() && vehicleLoc.GetDistance3D(ac_location) > WARNING_DIST_MIN_M)
                            {
                                closestLoc = ac_location;
                            }
                            else
                            {
                                var closestDist = vehicleLoc.GetDistance3D(ac_location);
                                if (closestDist < vehicleLoc.GetDistance3D(closestLoc) && closestDist > WARNING_DIST_MIN_M)
                                {
                                    closestLoc = ac_location;
                                }
                            }
                        }
                    }
                }
            }

            // The serial receiver lives only while the ground station is connected; the else
            // branch stops it and drops it on disconnect.
            if (MainView.GetInstance().IsConnected)
            {
                // Any exception in the MAVLink section ends that section for this tick; the OGN
                // and warning steps below still run.
                try
                {
                    // Created once per connection, with CurrentState.HandleAdsbVehicle as its
                    // callback, so serial ADS-B messages are handed to the vehicle state.
                    if (_ADSBuavionicsReceiver == null)
                    {
                        // get the mavlink adsb packets
                        _ADSBuavionicsReceiver = new ADSBuAvionixReceiver(MainView.MavConnection.CurrentState.HandleAdsbVehicle);
                    }
                    if (MainView.MavConnection.CurrentState.ADSB_Collection.Count > 0)
                    {
                        // add the letest adsb data to the graphic layer
                        foreach (var adsb in MainView.MavConnection.CurrentState.ADSB_Collection)
                        {
                            // ADSB_VEHICLE carries degrees times 1e7 and millimetres: Lat
                            // 473977420 and Altitude 500000 become 47.3977420° and 500 m.
                            PointLatLngAlt ac_location = new PointLatLngAlt(adsb.Lat / 10000000.0, adsb.Lon / 10000000.0, adsb.Altitude / 1000.0);
                            double dist = mapLoc.GetDistance(ac_location);
                            string tagText = "";
                            uint icao = adsb.IcaoAddress;
                            // A trail is extended for every entry with a nonzero address, before
                            // any range check, with the same 100-point cap.
                            if (icao > 0)
                            {
                                if (!_adsb_trails.ContainsKey(icao))
                                {
                                    _adsb_trails[icao] = new List<PointLatLng>();
                                }
                                _adsb_trails[icao].Add(ac_location);
                                if (_adsb_trails[icao].Count > 100)
                                {
                                    _adsb_trails[icao].RemoveAt(0); // remove oldest
                                }
                            }
                            // Only entries within 20 km of the map centre are labelled, counted or
                            // drawn.
                            if (dist <= ADSB_RANGE_M)
                            {
                                if (adsb.Callsign.Length > 0)
                                {
                                    // The callsign char array becomes a string with NUL padding
                                    // trimmed.
                                    tagText = new string(adsb.Callsign).Trim('\0');
                                }

                                // check for nearest collision point
                                if (vehicleLoc.isValid() && adsb.GetAgeSeconds < 30.0 && adsb.EmitterType != AdsbEmitterType.ADSB_EMITTER_TYPE_SERVICE_SURFACE)
                                {
                                    // Surface-service emitters and reports 30 s or older are kept
                                    // out of the closest-aircraft search.
                                    if (!closestLoc.isValid() && vehicleLoc.GetDistance3D(ac_location) > WARNING_DIST_MIN_M)
                                    {
                                        closestLoc = ac_location;
                                    }
                                    else
                                    {
                                        var closestDist = vehicleLoc.GetDistance3D(ac_location);
                                        if (closestDist < vehicleLoc.GetDistance3D(closestLoc) && closestDist > WARNING_DIST_MIN_M)
                                        {
                                            closestLoc = ac_location;
                                        }
                                    }
                                    // The closest search runs first, so an aircraft more than 20
                                    // km from the vehicle or 2000 m above or below it can still be
                                    // the closest, yet it is neither counted nor drawn.
                                    if (vehicleLoc.GetDistance(ac_location) > ADSB_RANGE_M || Math.Abs(vehicleLoc.Alt - ac_location.Alt) > ADSB_RANGE_ALT_M)
                                    {
                                        continue;
                                    }
                                }

                                numAircraft++;
                                if (icao > 0)
                                {
                                    adsb_aircraft_active.Add(icao);
                                }

                                string agl_tag = "";
                                try
                                {
                                    var alt_ground = (int)(ac_location.Alt - srtm.getAltitude(ac_location.Lat, ac_location.Lng, 16).alt);
                                    agl_tag = $" ({alt_ground}m AGL)\n";
                                }
                                catch { }

                                Bitmap bitmap = Properties.Resources.airplane;
                                string adsb_text = "";
                                // HorVelocity and Heading are in hundredths (cm/s and
                                // centidegrees), so 1250 becomes 12.5 m/s.
                                float vel = adsb.HorVelocity * 0.01f;

                                // Surface-service emitters get the ship icon, an MMSI label only
                                // above zoom 15 and ten times the speed value; other emitters get
                                // a detail label above zoom 12 and the helicopter icon for
                                // rotorcraft.
                                if (adsb.EmitterType == AdsbEmitterType.ADSB_EMITTER_TYPE_SERVICE_SURFACE)
                                {
                                    bitmap = Properties.Resources.ship;

                                    if (MainView._dockMap.MainMap.Zoom > 15f)
                                    {
                                        adsb_text = $"{tagText}\nMMSI:{adsb.IcaoAddress}";
                                    }
                                    vel = vel * 10;
                                }
                                else
                                {

                                    if (MainView._dockMap.MainMap.Zoom > 12f)
                                    {
                                        adsb_text = $"AMSL: {(int)ac_location.Alt}m{agl_tag}" +
                                            $"hor: {adsb.HorVelocity * 0.01f}m/s Type: {adsb.EmitterType}\n" +
                                            $"{tagText}:0x{adsb.IcaoAddress:x} {(int)adsb.GetAgeSeconds}s";
                                    }

                                    if (adsb.EmitterType == AdsbEmitterType.ADSB_EMITTER_TYPE_ROTOCRAFT) // helo
                                    {
                                        bitmap = Properties.Resources.helicopter;
                                    }
                                }
                                this.RadarOverlay.Markers.Add(new GMapMarkerADSB(ac_location, bitmap, adsb.Heading * 0.01f, vel, adsb_text));
                            }
                        }
                    }
                    // request adsb data from the vehicle
                    var packet = new UasAdsbVehicle();
                    // Each connected tick asks the vehicle for the ADSB_VEHICLE message with
                    // REQUEST_MESSAGE; the second call sends the command again through the
                    // overload, with 1, 154 and 271 as written.
                    MainView.MavConnection.DoCommandFast(MavCmd.REQUEST_MESSAGE, packet.MessageId, 0, 0, 0, 0, 0, 0);
                    MainView.MavConnection.DoCommandFast(1, 154, MavCmd.REQUEST_MESSAGE, 271, 0, 0, 0, 0, 0, 0);

                }
                catch (Exception)
                {

                }
            }
            else
            {
                if (_ADSBuavionicsReceiver != null)
                {
                    _ADSBuavionicsReceiver.Stop();
                    _ADSBuavionicsReceiver = null;
                }
            }

            // UpdateMap prunes OGN aircraft older than 30 s and may resend the area filter before
            // they are drawn.
            OgnReader.UpdateMap();

            // The lock is needed because the OGN thread replaces entries in this list while it
            // reads beacons.
            lock (OgnReader._aircrafts)
            {
                foreach (ADSBReader.Aircraft aircraft in OgnReader._aircrafts)
                {
                    if (aircraft.Position != null)
                    {
                        addAircraftToMap(aircraft, mapLoc);
                        // Counted even when addAircraftToMap filters the aircraft out by range;
                        // OGN aircraft take no part in the closest-aircraft search.
                        numAircraft++;
                    }
                }
            }

            string uavionics_tooltip = "";
            if (_ADSBuavionicsReceiver != null && _ADSBuavionicsReceiver.IsRunning())
            {
                uavionics_tooltip = "\r\nuAvionix receiver found";
            }
            // Example: the base text, then "Number ADSB aircraft in range: 3", then the receiver
            // line only while IsRunning is true.
            tsButton.ToolTipText = _adsb_tooltip_text + $"\r\nNumber ADSB aircraft in range: {numAircraft}" + uavionics_tooltip;

            // add collision aircraft
            if (closestLoc.isValid())
            {
                // The warning uses horizontal distance and altitude difference (vehicle minus
                // aircraft), even though the closest aircraft was chosen in 3D.
                var dist = (int)vehicleLoc.GetDistance(closestLoc);
                var alt_diff = (int)(vehicleLoc.Alt - closestLoc.Alt);
                if (dist < WARNING_DIST_M && dist > WARNING_DIST_MIN_M && Math.Abs(alt_diff) < 500)
                {
                    // A warning repeats only while the distance shrinks against the previous tick,
                    // or on every tick once within 200 m and 100 m vertically. Example: 1500 m
                    // warns (previous was int.MaxValue), 1600 m does not, 1400 m warns again.
                    if (dist < _adsb_min_dist || (dist < 200 && Math.Abs(alt_diff) < 100))
                    {
                        // notify only when new minimal, not receding and at least every 200 m
                        if (MainView.MavConnection != null)
                        {
                            MessageColorManager.AddMessage($"Distance: {dist}m, Alt difference: {alt_diff}m", "GCS");
                        }
                        this.RadarOverlay.Markers.Add(new GMapMarkerADSB(vehicleLoc, null, (float)vehicleLoc.GetBearing(closestLoc), dist, $"Collision Warning!\nDistance: {dist}m\n Alt difference: {alt_diff}m"));
                    }
                }
                // Stored on every tick that has a closest aircraft, even without a warning, so the
                // next tick compares against this value.
                _adsb_min_dist = dist;
                tsButton.ToolTipText += $"\r\nClosest Distance: {dist}m, Alt difference:{alt_diff}m";
            }
            else
            {
                // With no closest aircraft, the next approach warns at once.
                _adsb_min_dist = int.MaxValue;
            }

            // Routes are rebuilt every tick; only addresses marked active this tick get a magenta
            // trail, and the stored trails of the others stay for later ticks.
            RadarOverlay.Routes.Clear();
            // add trail overlays
            foreach (var trail in _adsb_trails)
            {
                if (adsb_aircraft_active.Contains(trail.Key))
                {
                    GMapRoute ac_trail = new GMapRoute($"ADSB 0x{trail.Key:x}");
                    ac_trail.DistanceDisplayUnits = (int)MainView.UnitsConverter.GetUnitsType;
                    ac_trail.Stroke = new System.Drawing.Pen(Color.Magenta, 2);
                    foreach(var point in trail.Value)
                    {
                        // Each stored PointLatLng converts to PointLatLngAlt so that isValid can
                        // drop invalid points.
                        PointLatLngAlt point_alt = point;
                        if(point_alt.isValid())
                        {
                            ac_trail.Points.Add(new PointLatLng(point_alt.Lat, point_alt.Lng));
                        }
                    }
                    RadarOverlay.Routes.Add(ac_trail);
                }
            }

            UpdateImage();
        }

        private void TsButton_Click(object sender, EventArgs e)
        {
            ToggleADSB();
        }

        public void Run()
        {
        }

        public void RunOnClose()
        {
            // Both reception paths stop here; the serial receiver's Stop sets its flag and aborts
            // its thread.
            ADSB.StopADSB_Reader();
            if(_ADSBuavionicsReceiver != null)
            {
                _ADSBuavionicsReceiver.Stop();
            }
        }

        /*** private functions ***/

        bool UpdateImage()
        {
            // Returns false only when the timer is off; ToggleADSB uses that to clear the overlay.
            bool running = false;
            if (_ADSBuavionicsReceiver != null)
            {
                running = _ADSBuavionicsReceiver.IsRunning();
            }
            // Messages go out only when the state changes between calls, so found and lost are
            // each reported once per change.
            if(_uAvionix_running != running)
            {
                if (running)
                {
                    if (MainView.MavConnection != null)
                    {
                        MessageColorManager.AddMessage("uAvionix ADSB receiver detected", "GCS");
                    }
                } else
                {
                    string text = "uAvionix ADSB receiver connection lost";
                    if (MainView.MavConnection != null)
                    {
                        MainView._dockMap.MessageCritical(text);
                        MessageColorManager.AddMessage(text, "GCS");
                    }
                }
                _uAvionix_running = running;
            }
            // The icon shows enabled when the timer runs and either receiver is up, MAVLink-only
            // when the timer runs with neither, and disabled when the timer is off.
            if (adsbTimer.Enabled && (ADSB.rtlSdrEnabled || running))
            {
                tsButton.Image = Properties.Resources.adsbEnabled;
            }
            else
            {
                if(adsbTimer.Enabled && (!ADSB.rtlSdrEnabled))
                {
                    tsButton.Image = Properties.Resources.adsbMavlink;
                } else
                {
                    tsButton.Image = Properties.Resources.adsbDisabled;
                    return false;
                }
            }
            return true;
        }

        void ToggleADSB()
        {
            if (adsbTimer.Enabled)
            {
                ADSB.StopADSB_Reader();
                adsbTimer.Enabled = false;
            }
            else
            {
                // If the receiver fails to start, rtlSdrEnabled stays false while the timer still
                // runs, which gives the MAVLink-only icon.
                ADSB.StartADSB_Reader();
                adsbTimer.Enabled = true;
            }
            if(!UpdateImage())
            {
                // After switching off, the markers and tooltip are reset, while the trails
                // dictionary is kept.
                RadarOverlay.Clear();
                tsButton.ToolTipText = _adsb_tooltip_text;
            }
        }
    }
}
