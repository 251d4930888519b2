// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.Launcher
{
    /// <summary>
    /// A handle on a plugin's slot in the launcher's local configuration repository. The library
    /// only creates and passes such handles around.
    /// </summary>
    public interface IL2LocalConfigRepositoryPluginHandle
    {
    }

    /// <summary>A plugin's configuration options handle.</summary>
    public class PluginConfigOptions : IL2LocalConfigRepositoryPluginHandle
    {
    }
}
