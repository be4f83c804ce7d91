// Stand-in for DarkUI, the docking UI library of gdGCS: the type of IPlugin.pluginUI.
namespace DarkUI.Docking
{
    public class DarkToolWindow : System.Windows.Forms.UserControl
    {
    }
}
