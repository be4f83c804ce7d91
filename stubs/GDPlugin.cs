// Stand-in for GDPlugin, gdGCS's plug-in interface: the members a plug-in implements.
namespace GDPlugin
{
    public interface IPlugin
    {
        DarkUI.Docking.DarkToolWindow pluginUI { get; set; }
        bool isWidget { get; }
        string Name { get; }
        string MenuPath { get; }
        string InsertAfter { get; }
        string gcsVersion { get; }
        bool isLicenseValidated { get; set; }
        void RunOnStart();
        void Run();
        void RunOnClose();
    }
}
