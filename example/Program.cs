// The start: does the host's (gdGCS's) part in loading the plug-in and no more.
// Arguments: [lat lon] the map centre, [host:port] the OGN APRS server.
using System;
using System.Globalization;
using System.Windows.Forms;
using AdsbPlugin;
using gdGCS;
using GMap.NET;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var mainView = MainView.GetInstance();
        if (args.Length >= 2)
        {
            MainView._dockMap.MainMap.Position = new PointLatLng(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture));
        }
        if (args.Length >= 3)
        {
            var server = args[2].Split(':');
            OgnReader.Host = server[0];
            OgnReader.Port = int.Parse(server[1]);
        }
        var plugin = new Adsb();
        plugin.RunOnStart();
        Application.Run(mainView);
        plugin.RunOnClose();
    }
}
