/*
 * Extension and static helpers for dictionaries, collections, arrays, query strings and WinForms
 * controls, plus a small struct of text fields with an interval. The methods keep no shared state,
 * and none of them calls another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Integration;
using Microsoft.Win32;

namespace Broadcast.AddIn {
  public static class Utils {
    /// <summary>
    /// The result reports only whether the key was found. If the stored value is not a T, this
    /// still returns true, but subscriber stays default(T).
    /// </summary>
    public static bool TryGetSubscriber<T>(this ConcurrentDictionary<string, ISubscriber> dict, string key, out T subscriber) where T : ISubscriber {
      ISubscriber value = null;
      bool success = false;
      subscriber = default(T);
      success = dict.TryGetValue(key, out value);
      if (value is T)
        subscriber = (T) value;
      return success;
    }

    public static void AddOrUpdate<T>(this Dictionary<string, T> dict, string key, T value) {
      // A null key is silently ignored, and any error from the dictionary is logged rather than
      // thrown.
      if (key is null)
        return;

      try {
        if (dict.ContainsKey(key))
          dict[key] = value;
        else
          dict.Add(key, value);
      }
      catch (Exception error) {
        Log.Error(error as System.Exception, false);
      }
    }

    public static IEnumerable<object> NestedCast(this object[] source) {
      object item, item2;
      object item3;
      var list = new List<object>();

      for (var i = 0; i < source.Length; i++) {
        item = source[i];

        if (item is null) {
          list.Add(item);
          continue;
        }

        // Only one level is flattened: [1, [2, [3]]] yields 1, 2, [3]. Null elements are kept as
        // they are.
        if (item.GetType().IsArray) {
          item2 = ((Array) item).Cast<object>();

          foreach (object item3_loopVariable in (IEnumerable<object>) item2) {
            item3 = item3_loopVariable;
            list.Add(item3);
          }
        }
        else
          list.Add(item);
      }

      return list as IEnumerable<object>;
    }

    public static Dictionary<string, string> ParseQueryString(string queryString) {
      var results = new Dictionary<string, string>();

      if (!string.IsNullOrEmpty(queryString)) {
        // Each pair is a key, an equals sign and a value, then an end, "&amp;" or "&".
        var regex = new Regex("([^?@=]*)?=(.*?)($|&amp;|&)");
        Match match = regex.Match(queryString);

        while (match.Success) {
          // Add throws on a repeated key, so "a=1&a=2" fails on the second pair.
          results.Add(match.Groups[1].Value, match.Groups[2].Value);
          match = match.NextMatch();
        }
      }

      return results;
    }

    public static void SwapAsync(this Control control, Action action) {
      if (control == null || (action == null))
        return;

      // Invoke blocks until the action has run on the thread that owns the control.
      control.Invoke(action);
    }

    public static bool TryAdd<T>(this ICollection<T> collection, T value) {
      // Equality follows the collection's own Contains, so a duplicate leaves the collection
      // unchanged.
      if (collection.Contains(value))
        return false;

      collection.Add(value);
      return true;
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct Entry {
      internal string Name;
      internal string Source;
      internal string Target;
      internal string Format;
      internal TimeSpan Interval;
      internal string Description;
    }
  }
}
