using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
  public class SocketStatusProvider : IApplicationStatusProvider
  {
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
    {
      return DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId) ? ApplicationStatus.Ignored : ApplicationStatus.Registered;
    }
  }
}
