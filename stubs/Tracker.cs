// Stand-in for the host's tracker library: the types that src/ uses.
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
  public class DocumentInfo
  {
    public string DocumentName { get; set; }
    public string DocumentGroupName { get; set; }
    public string DocumentType { get; set; }
    public string Title { get; set; }
  }

  public static class DocumentTypes
  {
    public const string Url = "Url";
    public const string FilePath = "FilePath";
  }

  public class ApplicationInfo
  {
    public string ProcessName { get; set; }
    public int ProcessId { get; set; }
  }

  public class ActiveProcess
  {
    public string ProcessName { get; set; }
    public int ProcessId { get; set; }
  }

  public enum ApplicationStatus
  {
    Registered,
    Ignored,
  }

  public interface IDocumentRetreiver
  {
    DocumentInfo GetDocument(ApplicationInfo application);
  }

  public interface IApplicationStatusProvider
  {
    ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
  }
}
