// Stand-in for the host's shared library: the parts of it that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oblatix.ManicTime.Shared
{
  public class LruCache<TKey, TValue>
  {
    private readonly Dictionary<TKey, (TValue Value, DateTime Used)> _entries;
    private readonly int? _capacity;
    private readonly TimeSpan? _expiration;

    public LruCache(int? capacity, TimeSpan? expiration, IEqualityComparer<TKey> comparer)
    {
      _entries = new Dictionary<TKey, (TValue, DateTime)>(comparer);
      _capacity = capacity;
      _expiration = expiration;
    }

    public TValue this[TKey key]
    {
      set
      {
        lock (_entries)
        {
          _entries[key] = (value, DateTime.UtcNow);
          if (_entries.Count > _capacity)
            _entries.Remove(_entries.MinBy(e => e.Value.Used).Key);
        }
      }
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
      lock (_entries)
      {
        value = default;
        if (!_entries.TryGetValue(key, out var entry))
          return false;
        if (DateTime.UtcNow - entry.Used > _expiration)
        {
          _entries.Remove(key);
          return false;
        }
        _entries[key] = (entry.Value, DateTime.UtcNow);
        value = entry.Value;
        return true;
      }
    }
  }
}

namespace Oblatix.ManicTime.Shared.Extensions
{
  public static class LruCacheExtensions
  {
    public static TValue GetValueOrDefault<TKey, TValue>(this LruCache<TKey, TValue> cache, TKey key)
    {
      return cache.TryGetValue(key, out var value) ? value : default;
    }
  }
}

namespace Oblatix.ManicTime.Shared.Helpers
{
  public static class UrlHelper
  {
    public static Uri ExtractUrl(string text)
    {
      var match = Regex.Match(text ?? "", @"[a-zA-Z][\w+.-]*://\S+");
      return match.Success && Uri.TryCreate(match.Value, UriKind.Absolute, out var uri) ? uri : null;
    }
  }
}

namespace Oblatix.ManicTime.Shared.Logging
{
  public static class ApplicationLog
  {
    public static void WriteInfo(string message)
    {
      Console.Error.WriteLine(message);
    }

    public static void WriteError(Exception exception)
    {
      Console.Error.WriteLine(exception.Message);
    }
  }
}

namespace Oblatix.ManicTime.Shared.Plugins
{
  [AttributeUsage(AttributeTargets.Class)]
  public class PluginAttribute : Attribute
  {
  }

  public interface IServiceRegistry
  {
    void RegisterInstance<T>(T instance);
  }
}
