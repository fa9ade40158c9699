/*
 * Keeps a thread-safe registry of subscribers keyed by upper-cased symbol plus fields, hands each
 * one to Excel-DNA as an observable when a worksheet call subscribes, and fans out update and send
 * calls across the registry. Subscribe creates or reuses an entry; Unsubscribe removes it by the
 * same key. Once Dispose sets its flag, every public method returns immediately.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Broadcast.AddIn.Configuration;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Contributor
{
	/**
	 * Tracks current Excel subscriptions to BcLink servers
	 *
	 */
	public class BcLinkMonitor
  {
    #region Properties

    public ConcurrentDictionary<String, BcLinkSubscriber> Subscribers { get; private set; }
    public Boolean IsDisposed { get; private set; }
    #endregion

    #region Constructors
    public BcLinkMonitor()
    {
      this.Subscribers = new ConcurrentDictionary<string, BcLinkSubscriber>();
    }
    #endregion

    #region Public Methods

    public virtual object Subscribe(String symbol, object[] fields, object[] values)
    {
			if (IsDisposed) return null;

      symbol = symbol.ToUpper ();

      String key = GetKey(symbol, fields);

      BcLinkSubscriber subscriber;
      // An existing subscriber for the key is reused and only its values are replaced.
      if (!Subscribers.TryGetValue(key, out subscriber))
      {
        subscriber = new BcLinkSubscriber (key, symbol, fields);
        Subscribers.TryAdd (key, subscriber);
      }

      subscriber.Values = values;

			ExcelObservableSource source = delegate {
       	return subscriber;
			};

      // Excel-DNA identifies the observable by this method name plus the key, so repeated calls
      // for one key share a single observable.
      object result = ExcelAsyncUtil.Observe (MethodBase.GetCurrentMethod ().Name, key, source);
      
			// OnFirstRequest or OnNext subscribers are not pushed here but reset to None, so the
			// next call for the same key does push.
			if (subscriber.Type != SubscriberType.OnFirstRequest && subscriber.Type != SubscriberType.OnNext)
      {
				subscriber.Update ();
      }
      else
      {
        subscriber.Type = SubscriberType.None;
      }

      return result;
    }

    public virtual void SendAsync (Boolean ignoreRules = false)
    {
      if (IsDisposed) return;

      foreach (BcLinkSubscriber subscribe in this.Subscribers.Values)
      {
        subscribe.SendAsync (ignoreRules);
      }
    }

    public virtual void SendAsync (String symbol, Int32 minutes, Boolean ignoreRules = false)
    {
      if (IsDisposed) return;

      BcLinkSubscriber entry = null;

      foreach (string key in this.Subscribers.Keys)
      {
        if (!string.IsNullOrEmpty(symbol))
        {
          // This is a case-insensitive substring match on the whole key, so "AB" also matches
          // "ABC+BID" and can match a field name. A null or empty symbol skips this filter.
          if (key.IndexOf (symbol, StringComparison.OrdinalIgnoreCase) <= -1)
          {
            continue;
          }
        }

        // TryGetValue, as an unsubscribe on another thread may remove the key meanwhile.
        if (!this.Subscribers.TryGetValue(key, out entry) || entry == null)
        {
          continue;
        }

        // Only entries whose symbol maps to exactly the requested interval are sent.
        if (SnapshotManager.GetMinutes (entry.Symbol) != minutes)
        {
          continue;
        }

        entry.SendAsync (ignoreRules);
      }
    }

    public virtual void Update()
    {
      if (IsDisposed) return;

      foreach (BcLinkSubscriber subscriber in this.Subscribers.Values)
      {
        subscriber.Update();
      }
    }

    public virtual void Unsubscribe(string key)
    {
      if (IsDisposed) return;

      if (string.IsNullOrEmpty(key))
      {
        return;
      }

      // A null, empty or unknown key returns without changing anything.
      if (!this.Subscribers.ContainsKey(key)) 
      {
        return;
      }

      BcLinkSubscriber subscriber;
      this.Subscribers.TryRemove(key, out subscriber);
    }

    public virtual void Dispose()
    {
      if (IsDisposed) return;

      // The flag is set before clearing, so calls arriving during teardown return early.
      this.IsDisposed = true;

      try
      {
        foreach (BcLinkSubscriber subscriber in this.Subscribers.Values)
        {
          subscriber.ClearReferences();
        }

        this.Subscribers.Clear();
      }
      catch (Exception exception)
      {
        Log.Error (exception, false);
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// The symbol and fields are joined with "+" and upper-cased. For example, "abc" with fields
    /// {"bid","ask"} gives "ABC+BID+ASK", and no fields gives "ABC+".
    /// </summary>
    private string GetKey(String symbol, object[] fields)
    {
			return string.Format("{0}+{1}", symbol, string.Join("+", fields)).ToUpper();
    }
    #endregion
  }
}
