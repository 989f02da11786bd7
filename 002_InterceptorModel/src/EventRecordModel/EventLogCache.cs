/*
 * Buffers logged events so that only the latest event of each name is held, and writes a held
 * event once a later event lands outside the repeat window. LoadEvent replaces the held entry
 * under the write lock, then FlushPriorEvents writes and removes every held entry old enough.
 * File.Exit instead flushes everything and writes itself at once. The dictionary and the last
 * flush time are only touched while holding the one ReaderWriterLockSlim.
 */
using System.Threading;
using System;
using System.Collections.Generic;
using LogFileControl;

namespace EventRecordModel
{
  // EventLogCache acts as a 'clipboard' to buffer and hold one event per name until another
  // hits the cache.
 public class EventLogCache
  {
    /// <summary>
    /// With the floored comparison, a gap of 0.9 s floors to 0 and is held, while 1.2 s floors to 1
    /// and is written.
    /// </summary>
    private const int RepeatBufferSeconds = 0;
    /// <summary>
    /// MinValue makes the first flush check pass.
    /// </summary>
    private DateTime lastFlushTime;
    private Dictionary<string, EventLogConfiguration> EventCache;
    private ReaderWriterLockSlim lockObject;

    public EventLogCache()
    {
      EventCache = new Dictionary<string, EventLogConfiguration>();
      lockObject = new ReaderWriterLockSlim();
      lastFlushTime = DateTime.MinValue;
    }

        
   public void LoadEvent(EventLogConfiguration blazeLogEvent)
    {
      string matchtext = blazeLogEvent.Name;
      // File.Exit is never held, so nothing is left buffered when the IDE exits.
      if (matchtext == "File.Exit")
      {
        FlushCache();
        blazeLogEvent.WriteLog();
        return;
      }

      try
      {
        if (lockObject.TryEnterWriteLock(Timeout.Infinite))
        {
          try
          {
            // A held entry of the same name inside the window is overwritten without being
            // written, so quick repeats collapse to the latest one.
            if (EventCache.ContainsKey(matchtext) && EventTimeIsOutsideCacheWindow(blazeLogEvent.EventDate, EventCache[matchtext].EventDate))
            {
              EventCache[matchtext].WriteLog();
            }
            // Stores a copy, which keeps Name, EventDate, TypeName, ArtifactReference and Class1
            // but not EventID, Guid or Counter.
            EventCache[matchtext] = new EventLogConfiguration(blazeLogEvent);
          }
          finally
          {
            lockObject.ExitWriteLock();
          }
        }
      }
      catch (LockRecursionException LockEx)
      {
        EventLogCacheErrorLog.Error("Lock recursion exception", LockEx);
      }

      // Runs after the lock is released because FlushPriorEvents takes the write lock itself, and
      // a default ReaderWriterLockSlim throws LockRecursionException on re-entry.
      FlushPriorEvents(blazeLogEvent.EventDate);
      
    }

    public void FlushCache()
    {
      // One second past now puts every entry dated up to now at least a whole second behind, which
      // assumes EventDate is UTC as ToLog sets it.
      FlushPriorEvents(DateTime.UtcNow.AddSeconds(1));
    }

    private void FlushPriorEvents(DateTime currentEventTime)
    {
      try
      {
        if (lockObject.TryEnterWriteLock(Timeout.Infinite))
        {
          try
          {
            // The scan is skipped unless a whole second has passed since the time given to the
            // last flush.
            if (EventTimeIsOutsideCacheWindow(currentEventTime, lastFlushTime))
            {
              // Keys are removed after the loop because a Dictionary cannot change while it is
              // enumerated.
              List<string> removeKeys = new List<string>();

              foreach (string key in EventCache.Keys)
              {
                if (EventTimeIsOutsideCacheWindow(currentEventTime, EventCache[key].EventDate))
                {
                  EventCache[key].WriteLog();
                  removeKeys.Add(key);
                }
              }
              
              foreach (string key in removeKeys)
              {
                EventCache.Remove(key);
              }
              lastFlushTime = currentEventTime;
            }
          }
          finally
          {
            lockObject.ExitWriteLock();
          }
        }
      }
      catch (LockRecursionException LockEx)
      {
        EventLogCacheErrorLog.Error("Lock recursion exception", LockEx);
      }
    }

    /// <summary>
    /// Compares the whole seconds of the gap, so a gap of 60 seconds is outside the window, and a
    /// negative gap is never outside it.
    /// </summary>
    private bool EventTimeIsOutsideCacheWindow(DateTime current, DateTime prior)
    {
      return (Math.Floor((current - prior).TotalSeconds) > RepeatBufferSeconds);
    }

    /// <summary>
    /// Builds and configures a new logger on every read, and the setter ignores its value.
    /// </summary>
    static Log4NetWrapper EventLogCacheErrorLog
    {
      get
      {
        Log4NetWrapper logger = new Log4NetWrapper();
        logger.SetupLog("Blaze");
        return logger;
      }
      set { }
    }

  }
}
