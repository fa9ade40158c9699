/*
 * Attribute that carries a resource key, which Text returns as stored.
 */
using System;

namespace Broadcast.AddIn
{
  public class CultureEnumAttribute : System.Attribute
  {
    private string _resourceKey;

    public string Text
    {
      get
      {
        return this._resourceKey;
      }
    }

    public CultureEnumAttribute(string resourceKey)
    {
      // Null, empty or whitespace-only keys become string.Empty, so Text never returns null.
      this._resourceKey = string.IsNullOrWhiteSpace(resourceKey) ? string.Empty : resourceKey;
    }
  }
}
