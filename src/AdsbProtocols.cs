using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using global::ADSBReader;
using System;
using System.Windows.Forms;
using Utilities;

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
                rtlSdrEnabled = true;
            }
            catch (Exception)
            {
                rtlSdrEnabled = false;
            }
        }

        public void StopADSB_Reader()
        {
            rtlSdrEnabled = false;
            try
            {
                if (ADSBReceiver != null)
                    ADSBReceiver.Stop();
            }
            catch { }
        }
    }
}
