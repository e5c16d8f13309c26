/*
 * Keeps an in-memory, bounded list of recent console messages for each application behind a
 * process-wide singleton. Each application gets its own store, created on first use and guarded by
 * its own reader/writer lock, while the outer dictionary has a separate lock. A store's settings,
 * a message cap and an optional substring filter, are loaded lazily from the application's
 * persisted settings and written back when changed. Adding a message applies the filter and then
 * trims the list to the cap, dropping the oldest non-error messages first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.Directory;
using Privitix.Serialization;
using Privitix.Threading;

namespace WelmeRel.Online.ApplicationConsole
{
  public class ConsoleLogStore
  {
    private const string SETTING_MAX_MESSAGES = "ApplicationConsoleMaxMessages";
    private const string SETTING_LOG_ONLY_CONTAINING = "ApplicationConsoleLogOnlyContaining";
    private const int DEFAULT_MAX_MESSAGES = 100;

    /// <summary>
    /// Single shared instance; the protected constructor keeps callers on GetInstance.
    /// </summary>
    private static ConsoleLogStore _instance = new ConsoleLogStore();

    private ReaderWriterLock _rwStoreLock = new ReaderWriterLock();
    /// <summary>
    /// Keyed by application ID; entries are never removed.
    /// </summary>
    private Dictionary<int, ApplicationConsoleLogStore> _dicAppConsoleLogStores = new Dictionary<int, ApplicationConsoleLogStore>();

    protected ConsoleLogStore()
    {
    }

    public static ConsoleLogStore GetInstance()
    {
      return _instance;
    }

    public Boolean AddMessage(ApplicationConsolePushMessage pm)
    {
      var consoleLogStore = _getApplicationConsoleLogStore(pm.ApplicationID);
      return consoleLogStore.Add(pm);
    }

    public List<ApplicationConsolePushMessage> GetMessages(int iApplicationID)
    {
      var consoleLogStore = _getApplicationConsoleLogStore(iApplicationID);
      return consoleLogStore.GetAll();
    }

    public Settings GetSettings(int iApplicationID)
    {
      var consoleLogStore = _getApplicationConsoleLogStore(iApplicationID);
      return consoleLogStore.Settings;
    }

    public Settings UpdateSettings(int iApplicationID, Settings settings)
    {
      var consoleLogStore = _getApplicationConsoleLogStore(iApplicationID);
      return (consoleLogStore.Settings = settings);
    }

    [SerializeAttribute]
    public class Settings
    {
      [SerializeAttribute]
      public int MaxMessages { get; set; }

      [SerializeAttribute]
      public string LogOnlyContaining { get; set; }
    }

    private ApplicationConsoleLogStore _getApplicationConsoleLogStore(int iApplicationID)
    {
      ApplicationConsoleLogStore consoleLogStore;
      // Most calls find the store under the shared reader lock; the exclusive writer lock is taken
      // only when the application has no store yet.
      using (TimedReaderWriterLock.ReaderLock(_rwStoreLock, "_getApplicationConsoleLogStore[read]"))
        _dicAppConsoleLogStores.TryGetValue(iApplicationID, out consoleLogStore);
      if (consoleLogStore == null)
      {
        using (TimedReaderWriterLock.WriterLock(_rwStoreLock, "_getApplicationConsoleLogStore[write]"))
        {
          consoleLogStore = new ApplicationConsoleLogStore(iApplicationID);
          _dicAppConsoleLogStores[iApplicationID] = consoleLogStore;
        }
      }
      return consoleLogStore;
    }

    private class ApplicationConsoleLogStore
    {
      private readonly int _iApplicationID;
      private readonly ReaderWriterLock _rwLock = new ReaderWriterLock();
      private List<ApplicationConsolePushMessage> _messages = new List<ApplicationConsolePushMessage>();
      /// <summary>
      /// Null until Settings is first read, which loads it from the persisted application settings.
      /// </summary>
      private Settings _settings = null;

      internal ApplicationConsoleLogStore(int iApplicationID)
      {
        _iApplicationID = iApplicationID;
      }

      internal Settings Settings
      {
        get
        {
          if (_settings == null)
          {
            _settings = new Settings();
            ApplicationSettings appSettings = new ApplicationSettings();
            appSettings.LoadByNamespaceAndAppID(Privitix.Directory.Settings.WelmeRelServerNamespace, _iApplicationID);
            // A missing persisted cap gives 100, and a missing filter gives the empty string,
            // which accepts every message.
            _settings.MaxMessages = (int?) appSettings.GetValue(SETTING_MAX_MESSAGES) ?? DEFAULT_MAX_MESSAGES;
            _settings.LogOnlyContaining = (string) appSettings.GetValue(SETTING_LOG_ONLY_CONTAINING) ?? "";
          }
          return _settings;
        }
        set
        {
          // A cap of zero or less throws before anything is persisted.
          if (value.MaxMessages <= 0)
          {
            throw new Exception("Message limit must be greater than 0.");
          }

          // Reading Settings here forces the lazy load, so even on the first call the comparison
          // is against the persisted values.
          bool bUpdateMaxMessages = (Settings.MaxMessages != value.MaxMessages);
          bool bUpdateLogOnlyContaining = (Settings.LogOnlyContaining != value.LogOnlyContaining);

          if (bUpdateMaxMessages || bUpdateLogOnlyContaining)
          {
            ApplicationSettings appSettings = new ApplicationSettings();
            appSettings.LoadByNamespaceAndAppID(Privitix.Directory.Settings.WelmeRelServerNamespace, _iApplicationID);

            if (bUpdateMaxMessages)
            {
              appSettings.SetValue(SETTING_MAX_MESSAGES, value.MaxMessages);
            }
            if (bUpdateLogOnlyContaining)
            {
              appSettings.SetValue(SETTING_LOG_ONLY_CONTAINING, value.LogOnlyContaining);
            }

            // After saving, the cached values are re-read from the settings object, and a lowered
            // cap immediately trims the stored messages.
            appSettings.Update();

            _settings.MaxMessages = (int?) appSettings.GetValue(SETTING_MAX_MESSAGES) ?? DEFAULT_MAX_MESSAGES;
            _truncMessagesToMaxLimit();

            _settings.LogOnlyContaining = (string) appSettings.GetValue(SETTING_LOG_ONLY_CONTAINING) ?? "";
          }
        }
      }

      internal bool Add(ApplicationConsolePushMessage pm)
      {
        using (TimedReaderWriterLock.WriterLock(_rwLock, "AddMessage"))
        {
          // The filter is a case-insensitive substring search over the message's ToString text,
          // and an empty filter logs everything. The result tells the caller whether the message
          // was kept, which decides whether it is pushed.
          var bLogMessage = String.IsNullOrEmpty(Settings.LogOnlyContaining) || pm.ToString().IndexOf(Settings.LogOnlyContaining, StringComparison.InvariantCultureIgnoreCase) >= 0;
          if (bLogMessage)
          {
            _messages.Add(pm);
            _truncMessagesToMaxLimit();
          }
          return bLogMessage;
        }
      }

      private void _truncMessagesToMaxLimit()
      {
        while (_messages.Count > Settings.MaxMessages)
        {
          // Drops the oldest message whose Status is not "Error"; only when every message is an
          // error is the oldest error dropped. With a cap of 3 and [Error, Info, Error, Info],
          // index 1 goes, leaving [Error, Error, Info].
          int removeAtIndex = _messages.FindIndex(x => x.Status != "Error");
          removeAtIndex = (removeAtIndex >= 0 ? removeAtIndex : 0); //- Either remove first or remove first error
          _messages.RemoveAt(removeAtIndex);
        }
      }

      internal List<ApplicationConsolePushMessage> GetAll()
      {
        // A copy of the list is returned, taken under the read lock.
        using (TimedReaderWriterLock.ReaderLock(_rwLock, "_getMessage"))
          return new List<ApplicationConsolePushMessage>(_messages);
      }
    }
  }
}
