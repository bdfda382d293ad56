/*
 * Drives the registered plug-in end to end from xUnit. Each test sends JSON messages over a
 * WebSocket to a local endpoint and then polls the registered document retriever until a document
 * appears. The assertions check how message fields become the document's name, group, type and
 * title, and which status a process gets. The registered instances are static, so all tests share
 * them and use distinct process names.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.ManicTime.Shared.Plugins;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using WebSocketSharp;
using Xunit;

namespace Plugins.Socket.Tests
{
  public class PluginTests : IServiceRegistry
  {
    private static readonly Dictionary<Type, object> Services = new();

    static PluginTests()
    {
      // A static constructor runs once, before the class is first used, so the plug-in is
      // registered a single time for every test.
      new PluginRegistrator(new PluginTests());
    }

    private static IDocumentRetreiver Retriever => (IDocumentRetreiver)Services[typeof(IDocumentRetreiver)];

    void IServiceRegistry.RegisterInstance<T>(T instance)
    {
      // The key is the generic argument T, not the runtime type, so Retriever and Status find a
      // service only if it was registered under exactly that interface; otherwise the lookup
      // throws KeyNotFoundException.
      Services[typeof(T)] = instance;
    }

    private static DocumentInfo Document(string processName, int processId, params string[] messages)
    {
      var application = new ApplicationInfo { ProcessName = processName, ProcessId = processId };
      using (var socket = new WebSocket("ws://127.0.0.1:38219/Socket"))
      {
        socket.Connect();
        socket.Ping();
        foreach (var message in messages)
          socket.Send(message);
        var watch = Stopwatch.StartNew();
        // Polls every 20 ms for up to 5 seconds; with no messages, as in the later viewer and
        // editor lookups, this only waits for documents from earlier messages.
        while (Retriever.GetDocument(application) == null && watch.ElapsedMilliseconds < 5000)
          Thread.Sleep(20);
      }
      // Gives null if no document appeared within the 5 seconds.
      return Retriever.GetDocument(application);
    }

    private static ApplicationStatus? Status(string processName)
    {
      var provider = (IApplicationStatusProvider)Services[typeof(IApplicationStatusProvider)];
      // Only the process name is set, so the process id and window handle are both 0.
      return provider.GetApplicationStatus(new ActiveProcess { ProcessName = processName }, 0);
    }

    [Fact]
    public void UrlMessageByNameGivesDocumentAndIsRegistered()
    {
      // The message names "Reader" while the lookup uses "reader", and the expected group is the
      // URL's host.
      var document = Document("reader", 0, @"{""ProcessName"":""Reader"",""Title"":""Page"",""Url"":""https://example.com/a?b=1""}");
      Assert.Equal(("https://example.com/a?b=1", "example.com", "Url", "Page"), (document.DocumentName, document.DocumentGroupName, document.DocumentType, document.Title));
      Assert.Equal(ApplicationStatus.Registered, Status("reader"));
    }

    [Fact]
    public void PrivateMessageIsIgnored()
    {
      Document("hidden", 0, @"{""ProcessName"":""hidden"",""IsPrivate"":true,""Url"":""https://example.org/""}");
      Assert.Equal(ApplicationStatus.Ignored, Status("hidden"));
    }

    [Fact]
    public void FilePathByIdIsGroupedByFileNameAndFoundBeforeName()
    {
      Document("viewer", 0, @"{""ProcessName"":""viewer"",""Url"":""https://by.name/""}");
      // "viewer" first gets a URL by name, then id 4242 gets a file path grouped by its file name;
      // the viewer lookup with id 4242 returning the path shows an id match winning over a name
      // match.
      Assert.Equal("notes.txt", Document("other", 4242, @"{""ProcessId"":4242,""DocumentType"":""FilePath"",""Document"":""/home/user/notes.txt""}").DocumentGroupName);
      Assert.Equal("/home/user/notes.txt", Document("viewer", 4242).DocumentName);
    }

    [Fact]
    public void OwnNameAndGroupWinAndOtherTypeIsGroupedByName()
    {
      // The editor message's own DocumentName and DocumentGroup come back unchanged, while the
      // Media message has neither, so its name and group both become the Document value "song".
      var player = Document("player", 0, @"{""ProcessName"":""editor"",""DocumentType"":""Code"",""Document"":""a.cs"",""DocumentName"":""Main"",""DocumentGroup"":""Project""}", @"{""ProcessName"":""player"",""DocumentType"":""Media"",""Document"":""song""}");
      var editor = Document("editor", 0);
      Assert.Equal(("Main", "Project", "song", "song"), (editor.DocumentName, editor.DocumentGroupName, player.DocumentName, player.DocumentGroupName));
    }

    [Fact]
    public void ChromeAndEdgeReadFirefoxMessage()
    {
      // The message names "FireFox" in mixed case, yet the chrome and msedge lookups both return
      // its document.
      Assert.Equal("mozilla.example", Document("chrome", 0, @"{""ProcessName"":""FireFox"",""Url"":""https://mozilla.example/""}").DocumentGroupName);
      Assert.Equal("mozilla.example", Document("msedge", 0).DocumentGroupName);
    }

    [Fact]
    public void MessageWithoutUrlGivesNoDocument()
    {
      // Waiting for the marker document gives the blank message, sent first on the same socket,
      // time to arrive before the null check.
      Document("marker", 0, @"{""ProcessName"":""blank"",""Title"":""Empty""}", @"{""ProcessName"":""marker"",""Url"":""https://marker.example/""}");
      Assert.Null(Retriever.GetDocument(new ApplicationInfo { ProcessName = "blank" }));
    }
  }
}
