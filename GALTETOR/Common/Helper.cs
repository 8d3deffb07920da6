/*
 * Turns the raw numeric codes of event log records into members of the Enums types. Each
 * conversion looks up the member name for the number with Enum.GetName, then parses that name back
 * with Enum.Parse. If the number has no named member, the conversion returns a fallback member
 * instead. The event type and parameter conversions first check the log type, and for the
 * parameters the event type too, before any lookup is made. Helper and the nested Converters each
 * keep their own disposed flag, and Free throws once that flag is set.
 */
using System;

namespace GALTETOR.Common
{
  internal class Helper : IDisposable
  {
    /// <summary>
    /// Only Dispose(bool) sets this flag, and it never goes back to false; Free reads it to reject
    /// use after disposal.
    /// </summary>
    bool _isDisposed = false;

    /// <summary>
    /// Releases nothing itself; it only throws ObjectDisposedException when called after Dispose.
    /// </summary>
    internal void Free()
    {
      if (_isDisposed)
      {
        throw new ObjectDisposedException("Helper");
      }
    }

    public void Dispose()
    {
      Dispose(true);
      // Without this call the finalizer would later run Dispose(false) on an object that is
      // already disposed.
      GC.SuppressFinalize(this);
    }

    ~Helper()
    {
      Dispose(false);
    }

    /// <summary>
    /// Explicit disposal and the finalizer both end up here, and the only effect is to set the
    /// flag; later calls leave it set.
    /// </summary>
    protected virtual void Dispose(bool disposedStatus)
    {
      if (!_isDisposed)
      {
        _isDisposed = true;
      }
    }

    /// <summary>
    /// Holds its own disposed flag, so disposing the outer Helper does not mark a Converters
    /// instance as disposed, and the reverse holds too.
    /// </summary>
    public class Converters : IDisposable
    {
      bool _isDisposed = false;

      public Enums.EventLogType EventLogType(short eventLogType)
      {
        // The fallback starts as Null, so a lookup that throws still returns Null after the
        // message is written to the console.
        Enums.EventLogType type = Enums.EventLogType.Null;

        try
        {
          string eventLogTypeName = Enum.GetName(typeof(Enums.EventLogType), eventLogType);

          if (eventLogTypeName != null)
          {
            // Parsing the name that GetName returned yields the member that has this numeric
            // value.
            type = (Enums.EventLogType)Enum.Parse(typeof(Enums.EventLogType), eventLogTypeName);
          }
          else
          {
            type = Enums.EventLogType.Null;
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine("ex: " + ex.Message);
        }

        return type;
      }

      /// <summary>
      /// Alarm start and alarm end codes go to the alarm lookup, event log codes go to the offset
      /// lookup, and any other log type gives Null without a lookup; for example, AlarmEnd with
      /// code 4 looks up EventType value 4.
      /// </summary>
      public Enums.EventType EventType(Enums.EventLogType eventLogType, short eventType)
      {
        if (eventLogType == Enums.EventLogType.AlarmStart ||
            eventLogType == Enums.EventLogType.AlarmEnd)
        {
          return EventTypeAlarm(eventType);
        }
        else if (eventLogType == Enums.EventLogType.EventLog)
        {
          return EventTypeEvent(eventType);
        }
        else
        {
          return Enums.EventType.Null;
        }
      }

      public Enums.EventType EventTypeAlarm(short eventType)
      {
        // Here the fallback is NULLALARM rather than Null, so a caller can tell an unknown alarm
        // code from an unsupported log type.
        Enums.EventType type = Enums.EventType.NULLALARM;

        try
        {
          string eventTypeName = Enum.GetName(typeof(Enums.EventType), eventType);

          if (eventTypeName != null)
          {
            type = (Enums.EventType)Enum.Parse(typeof(Enums.EventType), eventTypeName);
          }
          else
          {
            type = Enums.EventType.NULLALARM;
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine("ex: " + ex.Message);
        }

        return type;
      }

      public Enums.EventType EventTypeEvent(short eventType)
      {
        Enums.EventType type = Enums.EventType.NULLSYSTEMLOG;

        try
        {
          // Event codes sit 1000 above alarm codes in EventType, so event code 3 is looked up as
          // value 1003; the short is widened to int, so the addition cannot overflow.
          string eventTypeName = Enum.GetName(typeof(Enums.EventType), eventType + 1000);

          if (eventTypeName != null)
          {
            type = (Enums.EventType)Enum.Parse(typeof(Enums.EventType), eventTypeName);
          }
          else
          {
            type = Enums.EventType.NULLSYSTEMLOG;
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine("ex: " + ex.Message);
        }

        return type;
      }

      public Enums.EventSource EventAlarmSource(uint eventSource)
      {
        // An unknown source number, or one that makes the lookup throw, gives NULLSOURCE.
        Enums.EventSource type = Enums.EventSource.NULLSOURCE;

        try
        {
          string eventSourceName = Enum.GetName(typeof(Enums.EventSource), eventSource);

          if (eventSourceName != null)
          {
            type = (Enums.EventSource)Enum.Parse(typeof(Enums.EventSource), eventSourceName);
          }
          else
          {
            type = Enums.EventSource.NULLSOURCE;
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine("ex: " + ex.Message);
        }

        return type;
      }

      /// <summary>
      /// Parameter 1 is decoded only for an alarm start or end whose type is one of the eight user
      /// alarms; every other combination gives Null without a lookup.
      /// </summary>
      public Enums.EventParameter1 EventParameter1(Enums.EventLogType logType, Enums.EventType eventType, uint param1)
      {
        Enums.EventParameter1 type = Enums.EventParameter1.Null;

        try
        {
          if (logType == Enums.EventLogType.AlarmStart ||
              logType == Enums.EventLogType.AlarmEnd)
          {
            if (eventType == Enums.EventType.USERALARM1ALARM ||
                eventType == Enums.EventType.USERALARM2ALARM ||
                eventType == Enums.EventType.USERALARM3ALARM ||
                eventType == Enums.EventType.USERALARM4ALARM ||
                eventType == Enums.EventType.USERALARM5ALARM ||
                eventType == Enums.EventType.USERALARM6ALARM ||
                eventType == Enums.EventType.USERALARM7ALARM ||
                eventType == Enums.EventType.USERALARM8ALARM)
            {
              // Example: AlarmStart with USERALARM2ALARM and param1 7 gives the EventParameter1
              // member with value 7, or Null if 7 has no name.
              string param1Name = Enum.GetName(typeof(Enums.EventParameter1), param1);

              if (param1Name != null)
              {
                type = (Enums.EventParameter1)Enum.Parse(typeof(Enums.EventParameter1), param1Name);
              }
              else
              {
                type = Enums.EventParameter1.Null;
              }
            }
            else
            {
              type = Enums.EventParameter1.Null;
            }
          }
          else
          {
            type = Enums.EventParameter1.Null;
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine("ex: " + ex.Message);
        }

        return type;
      }

      /// <summary>
      /// Follows the same rule as parameter 1, but decodes into EventParameter2.
      /// </summary>
      public Enums.EventParameter2 EventParameter2(Enums.EventLogType logType, Enums.EventType eventType, uint param2)
      {
        Enums.EventParameter2 type = Enums.EventParameter2.Null;

        try
        {
          if (logType == Enums.EventLogType.AlarmStart ||
              logType == Enums.EventLogType.AlarmEnd)
          {
            if (eventType == Enums.EventType.USERALARM1ALARM ||
                eventType == Enums.EventType.USERALARM2ALARM ||
                eventType == Enums.EventType.USERALARM3ALARM ||
                eventType == Enums.EventType.USERALARM4ALARM ||
                eventType == Enums.EventType.USERALARM5ALARM ||
                eventType == Enums.EventType.USERALARM6ALARM ||
                eventType == Enums.EventType.USERALARM7ALARM ||
                eventType == Enums.EventType.USERALARM8ALARM)
            {
              string param2Name = Enum.GetName(typeof(Enums.EventParameter2), param2);

              if (param2Name != null)
              {
                type = (Enums.EventParameter2)Enum.Parse(typeof(Enums.EventParameter2), param2Name);
              }
              else
              {
                type = Enums.EventParameter2.Null;
              }
            }
            else
            {
              type = Enums.EventParameter2.Null;
            }
          }
          else
          {
            type = Enums.EventParameter2.Null;
          }
        }
        catch (Exception ex)
        {
          Console.WriteLine("ex: " + ex.Message);
        }

        return type;
      }

      /// <summary>
      /// Works the same way as Helper.Free, but it checks this instance's own flag.
      /// </summary>
      internal void Free()
      {
        if (_isDisposed)
        {
          throw new ObjectDisposedException("Converters");
        }
      }

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      ~Converters()
      {
        Dispose(false);
      }

      protected virtual void Dispose(bool disposedStatus)
      {
        if (!_isDisposed)
        {
          _isDisposed = true;
        }
      }
    }
  }
}
