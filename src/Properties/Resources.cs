/*
 * Each icon is read from the manifest resource AdsbPlugin.Properties.<name>.png when the class
 * initialises.
 */
using System.Drawing;

namespace AdsbPlugin.Properties
{
    // the plug-in's icons, PNG files embedded in the assembly, decoded once and shared
    internal static class Resources
    {
        /// <summary>
        /// If the name matches no embedded file, the stream is null and the Bitmap constructor
        /// throws. Because this runs in a static initializer, every later use of Resources then
        /// fails with TypeInitializationException. The stream is left open, as GDI+ needs it for as
        /// long as the Bitmap lives.
        /// </summary>
        static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("AdsbPlugin.Properties." + name + ".png"));
        }

        /// <summary>
        /// Each Bitmap is a single instance shared by all callers, so none of them may dispose it.
        /// </summary>
        internal static readonly Bitmap adsbDisabled = Load("adsbDisabled");
        internal static readonly Bitmap adsbEnabled = Load("adsbEnabled");
        internal static readonly Bitmap adsbMavlink = Load("adsbMavlink");
        internal static readonly Bitmap flightradar = Load("flightradar");
        internal static readonly Bitmap helicopter = Load("helicopter");
        internal static readonly Bitmap drone = Load("drone");
        internal static readonly Bitmap Glider = Load("Glider");
        internal static readonly Bitmap Paraglider = Load("Paraglider");
        internal static readonly Bitmap HangGlider = Load("HangGlider");
        internal static readonly Bitmap balloon = Load("balloon");
        internal static readonly Bitmap Jet = Load("Jet");
        internal static readonly Bitmap Parachute = Load("Parachute");
        internal static readonly Bitmap PoweredPlane = Load("PoweredPlane");
        internal static readonly Bitmap airplane = Load("airplane");
        internal static readonly Bitmap ship = Load("ship");
    }
}
