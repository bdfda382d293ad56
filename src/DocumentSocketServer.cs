using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Extensions;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Timers;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
  public class DocumentSocketServer
  {
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }
    private int PORT = 38219;
    private WebSocketServer WSSv = null;

    public DocumentSocketServer()
    {
      DocumentCacheById = new(null, TimeSpan.FromMinutes(30), null);
      DocumentCacheByProcessName = new(null, TimeSpan.FromMinutes(30), null);
      SetAlive();
      var aliveTimer = new Timer() { AutoReset = true, Interval = 100 };
      aliveTimer.Elapsed += Timer_Elapsed;
      aliveTimer.Start();
    }

    private void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
      SetAlive();
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private void SetAlive()
    {
      if(WSSv != null)
      {
        return;
      }
      for(int i=0;i<2;i++)
      {
        try
        {
          WSSv = new WebSocketServer(IPAddress.Loopback, PORT + i);
          WSSv.Log.Level = LogLevel.Error;
          WSSv.Log.Output = (data, a) => ApplicationLog.WriteError(new Exception(data.ToString()));
          WSSv.AddWebSocketService<DocumentExtension>("/Socket");
          ApplicationLog.WriteInfo("WebSocketServer started at port: " + (PORT + i));
          WSSv.Start();
        }
        catch (Exception e)
        {
          ApplicationLog.WriteError(e);
          WSSv = null;
        }
        if (WSSv != null)
          break;
      }
    }
    public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>
    {
      ["chrome"] = "firefox",
      ["msedge"] = "firefox",
    };
    public static DocumentInfo GetDocument(string processName, int? processId)
    {
      var msg = GetDocumentMessage(processName, processId);
      return msg != null ? GetDocument(msg) : null;
    }

    private static DocumentInfo GetDocument(BrowserMessage msg)
    {
      if (msg.DocumentType == null)
        return GetDocumentFromUrl(msg);

      var docName = msg.DocumentName ?? GetDocumentName(msg.Document, msg.DocumentType);
      if (docName == null)
        return null;
      var docGroup = msg.DocumentGroup ?? GetDocumentGroup(docName, msg.DocumentType);

      return new DocumentInfo
      {
        DocumentGroupName = docGroup,
        DocumentName = docName,
        DocumentType = msg.DocumentType,
        Title = msg.Title,
      };
    }

    private static DocumentInfo GetDocumentFromUrl(BrowserMessage msg)
    {
      msg.DocumentType = DocumentTypes.Url;
      msg.Document = msg.Url;
      return GetDocument(msg);
    }

    private static string GetDocumentName(string document, string docType)
    {
      if (docType == DocumentTypes.Url)
      {
        var uri = UrlHelper.ExtractUrl(document);
        if (uri == null)
          return null;
        return uri.ToString();
      }
      return document;
    }

    private static string GetDocumentGroup(string documentName, string docType)
    {
      if (docType == DocumentTypes.Url)
      {
        var uri = UrlHelper.ExtractUrl(documentName);
        if (uri == null)
          return null;
        return uri.Host;
      }
      if (docType == DocumentTypes.FilePath)
        return System.IO.Path.GetFileName(documentName);
      return documentName;
    }

    public static bool IsPrivate(string processName, int? processId)
    {
      var message = GetDocumentMessage(processName, processId);
      return message?.IsPrivate ?? false;
    }

    private static BrowserMessage GetDocumentMessage(string processName, int? processId)
    {
      return
        DocumentCacheById.GetValueOrDefault(processId) ??
        DocumentCacheByProcessName.GetValueOrDefault(_mapProcessNames.GetValueOrDefault(processName.ToLower()) ?.ToLower() ?? processName.ToLower());
    }
  }

  public class DocumentExtension : WebSocketBehavior
  {
    public DocumentExtension()
    {
      IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
      var msg = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
      if (!msg.ProcessId.HasValue)
        DocumentSocketServer.DocumentCacheByProcessName[msg.ProcessName.ToLower()] = msg;
      else
        DocumentSocketServer.DocumentCacheById[msg.ProcessId.Value] = msg;
    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose(CloseEventArgs e)
    {
    }

    protected override void OnError(WebSocketSharp.ErrorEventArgs e)
    {
    }
  }
}
