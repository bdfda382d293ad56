// Does the host's part: loads the plug-in, then asks it about the application that each input line names.
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.ManicTime.Shared.Plugins;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Plugins.Socket.Example
{
  public class Program : IServiceRegistry
  {
    private readonly List<object> _services = new();

    public void RegisterInstance<T>(T instance)
    {
      _services.Add(instance);
    }

    public static void Main()
    {
      var host = new Program();
      // Every type in the assembly of PluginRegistrator that carries PluginAttribute is
      // constructed with host as its only constructor argument, so each plug-in registers its
      // services into _services during construction.
      foreach (var type in typeof(PluginRegistrator).Assembly.GetTypes().Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
        Activator.CreateInstance(type, host);
      string line;
      // Reads until end of input, when ReadLine returns null; blank lines are skipped below.
      while ((line = Console.ReadLine()) != null)
      {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
          continue;
        // For the line "chrome 1234" the process name is "chrome" and the id is 1234; a single
        // word gives id 0, extra words are ignored, and a non-numeric second word makes int.Parse
        // throw and ends the program.
        var processId = words.Length > 1 ? int.Parse(words[1]) : 0;
        // OfType picks every registered instance that implements the interface and skips nulls, so
        // a service registered twice is queried twice.
        foreach (var retriever in host._services.OfType<IDocumentRetreiver>())
        {
          var document = retriever.GetDocument(new ApplicationInfo { ProcessName = words[0], ProcessId = processId });
          Console.WriteLine(document == null ? "no document" : $"{document.DocumentType} {document.DocumentName} in {document.DocumentGroupName}: {document.Title}");
        }
        foreach (var provider in host._services.OfType<IApplicationStatusProvider>())
          Console.WriteLine(provider.GetApplicationStatus(new ActiveProcess { ProcessName = words[0], ProcessId = processId }, 0));
      }
    }
  }
}
