// Stand-in for the AsfalisLite product library's resources: the messages 006 JobScheduler formats.
namespace Elysium.AsfalisLite.Properties
{
    public static class Resources
    {
        public static string CadVersionForScenaioNotEnabled { get { return "{0} is not enabled in the preference."; } }
        public static string MessageFailToLaunchInspector { get { return "Failed to launch the inspector (exit code {0})."; } }
        public static string MessageFailToRunProcessCommand { get { return "Failed to run {0} (exit code {1})."; } }
        public static string Creo2VpsAfterExeFailed { get { return "Post-processing failed (exit code {0})."; } }
    }
}
