/*
 * Runs one configured response when an alert fires: opening a screen for the alert's symbol
 * through a UniversalLauncher, playing a sound, or setting a toolbar command's tag. Only the
 * action kind is serialized, and both constructors create a launcher for the screen-opening kinds.
 */
using System;
using System.Media;
using System.Runtime.Serialization;
using CALRIRIX.GeneralFunctionLibrary.ToolbarManager;

namespace CALRIRIX.Business.Alerts
{
  [Serializable]
  public class UniversalLauncherAction : IAlertAction, IDisposable, ISerializable
  {
    public enum LauncherAction
    {
      L2Screen,
      News,                                                            
      NewsFund,
      TickChart,
      TimeAndSales,
      Flash,
      Sound
    }

    private readonly LauncherAction _action;
    public LauncherAction Action
    {
      get { return _action; }
    }

    private UniversalLauncher _launcher;

    /// <summary>
    /// Deserialization rebuilds the launcher from the stored action, since GetObjectData does not
    /// write the launcher itself.
    /// </summary>
    public UniversalLauncherAction(SerializationInfo info, StreamingContext context)
    {
      _action = (LauncherAction) info.GetValue("action", typeof (LauncherAction));

      // Flash and Sound never use the launcher in Run, so none is created for them and _launcher
      // stays null.
      if (_action != LauncherAction.Flash &&
          _action != LauncherAction.Sound)
      {
        _launcher = new UniversalLauncher();
      }
    }

    public UniversalLauncherAction(LauncherAction action)
    {
      _action = action;

      if (_action != LauncherAction.Flash &&
          _action != LauncherAction.Sound)
      {
        _launcher = new UniversalLauncher();
      }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("action", _action);
    }

    /// <summary>
    /// Setting _launcher to null makes repeat calls harmless. After disposal, Run must not be
    /// called for a launcher action, since it dereferences _launcher.
    /// </summary>
    public void Dispose()
    {
      if (_launcher != null)
      {
        _launcher.Dispose();
        _launcher = null;
      }

      GC.SuppressFinalize(this);
    }

    ~UniversalLauncherAction()
    {
      Dispose();
    }

    public void Run(Alert alert)
    {
      switch (_action)
      {
        case LauncherAction.L2Screen:
          _launcher.LaunchL2Screen(alert.Symbol);
          break;
        case LauncherAction.TickChart:
          _launcher.LaunchTickChart(alert.Symbol);
          break;
        case LauncherAction.News:
          _launcher.LaunchNews(alert.Symbol);
          break;
        case LauncherAction.NewsFund:
          _launcher.LaunchNewsFund(alert.Symbol);
          break;
        case LauncherAction.TimeAndSales:
          _launcher.LaunchTimeAndSales(alert.Symbol);
          break;
        case LauncherAction.Sound:
          // PlaySync blocks the calling thread until the sound finishes, and the using block
          // releases the player afterwards.
          using (var player = new SoundPlayer(Properties.Resources.AlertSound))
          {
            player.PlaySync();
          }
          break;
        // Reached by Flash, which marks the Alerts command in the Standard group with the tag "Y".
        default:
          ToolbarManager.CommandGroups["Standard"]["Alerts"].Tag = "Y";
          break;
      }
    }
  }
}
