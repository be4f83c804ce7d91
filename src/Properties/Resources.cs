using System.Drawing;

namespace AdsbPlugin.Properties
{
    // the plug-in's icons, PNG files embedded in the assembly
    internal static class Resources
    {
        static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("AdsbPlugin.Properties." + name + ".png"));
        }

        internal static Bitmap adsbDisabled { get { return Load("adsbDisabled"); } }
        internal static Bitmap adsbEnabled { get { return Load("adsbEnabled"); } }
        internal static Bitmap adsbMavlink { get { return Load("adsbMavlink"); } }
        internal static Bitmap flightradar { get { return Load("flightradar"); } }
        internal static Bitmap helicopter { get { return Load("helicopter"); } }
        internal static Bitmap drone { get { return Load("drone"); } }
        internal static Bitmap Glider { get { return Load("Glider"); } }
        internal static Bitmap Paraglider { get { return Load("Paraglider"); } }
        internal static Bitmap HangGlider { get { return Load("HangGlider"); } }
        internal static Bitmap balloon { get { return Load("balloon"); } }
        internal static Bitmap Jet { get { return Load("Jet"); } }
        internal static Bitmap Parachute { get { return Load("Parachute"); } }
        internal static Bitmap PoweredPlane { get { return Load("PoweredPlane"); } }
        internal static Bitmap airplane { get { return Load("airplane"); } }
        internal static Bitmap ship { get { return Load("ship"); } }
    }
}
