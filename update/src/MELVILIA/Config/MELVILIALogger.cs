using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace MELVILIA.Config
{
  /// <summary>
  /// Уровни лога
  /// </summary>
  public enum LogLevel
  {
    /// <summary>
    /// The numeric order matters. Write keeps a message only when its level is at or below the
    /// configured level, so higher values are more verbose.
    /// </summary>
    OFF = 0,
    ERROR = 1,
    WARNING = 2,
    INFO = 3,
    DEBUG = 4,
    TRACE = 5,
  }

  #region Интерфейс
  /// <summary>
  /// Интерфейс системы протоколирования
  /// </summary>
  public interface IMedocLogger
  {
    /// <summary>
    /// Текущий уровень протоколирования
    /// </summary>
    LogLevel LogLevel { get; set; }
    /// <summary>
    /// Путь к папке протоколирования
    /// </summary>
    string LogDir { get; set; }
    /// <summary>
    /// Префикс файла протоколирования
    /// </summary>
    string LogPrefix { get; set; }
    /// <summary>
    /// Признак немедленной записи сообщений в файл
    /// </summary>
    bool WriteImmediatly { get; set; }
    /// <summary>
    /// Запись произвольного сообщения
    /// </summary>
    /// <param name="level">уровень сообщения, выводится только в тех случаях,
    /// когда в конфигурации логгера указан одинаковый с уровнем сообщения уровень лога
    /// или более подробный</param>
    /// <param name="msg">текст сообщения</param>
    /// <param name="args">параметры для подстановки в msg</param>
    void Write(LogLevel level, string msg, params object[] args);
    /// <summary>
    /// Запись в лог информации о входе в метод
    /// </summary>
    /// <param name="method">имя метода</param>
    void LogEnter(string method);
    /// <summary>
    /// Запись в лог информации о выходе из метода
    /// </summary>
    /// <param name="method">имя метода</param>
    void LogLeave(string method);
    /// <summary>
    /// Запись в лог информации о выходе из метода с возвратом значения.
    /// Напр.: return LogLeave("METHOD_NAME", DoSomething());
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="method">имя метода</param>
    /// <param name="ret">возвращаемое значение метода</param>
    /// <returns>переданное значение, не меняется</returns>
    T LogLeave<T>(string method, T ret);
    /// <summary>
    /// Запись в лог подробной информации об исключении
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="e">исключение</param>
    void LogException(string method, Exception e);
    /// <summary>
    /// Запись в лог подробной информации об исключении
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="e">исключение</param>
    /// <param name="comment">комментарий</param>
    void LogException(string method, Exception e, string comment);
    /// <summary>
    /// Запись в лог исключения веб-службы
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="e">исключение</param>
    void LogWebException(string method, WebException e);
    /// <summary>
    /// Запись в лог коротких сообщений об ошибке
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="msg">сообщение об ошибке</param>
    void LogError(string method, string msg);
    /// <summary>
    /// Запись в лог коротких сообщений об ошибке
    /// </summary>
    /// <param name="msg">сообщение об ошибке</param>
    void LogError(string msg);
    /// <summary>
    /// Запись в лог предупреждения
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="msg">сообщение</param>
    void LogWarning(string method, string msg);
    /// <summary>
    /// Запись в лог сообщения отладки
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="msg">сообщение</param>
    void LogDebug(string method, string msg);
    /// <summary>
    /// Запись в лог информационного сообщения
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="msg">сообщение</param>
    void LogInfo(string method, string msg);
    /// <summary>
    /// Запись в лог сообщения трассировки
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="msg">сообщение</param>
    void LogTrace(string method, string msg);

    /// <summary>
    /// Запись в лог сообщения трассировки
    /// </summary>
    /// <param name="method">имя метода</param>
    /// <param name="s">сообщение</param>
    /// <param name="args">параметры для подстановки в сообщение s</param>
    void LogTrace(string method, string s, params object[] args);
    /// <summary>
    /// Сброс буфера сообщений в файл
    /// </summary>
    void Flush();
    /// <summary>
    /// Старт логгера
    /// </summary>
    void Start();
    /// <summary>
    /// Завершение логгера
    /// </summary>
    void Stop();
    /// <summary>
    /// Загрузка текущей конфигурации логгера
    /// </summary>
    void LoadConfig();
    /// <summary>
    /// Сохранение текущей конфигурации логгера
    /// </summary>
    void SaveConfig();

  }
  #endregion

  #region Глобальный доступ
  /// <summary>
  /// Глобальный обработчик протоколирования
  /// </summary>
  public static class Logger
  {
    /// <summary>
    /// Guards only the lazy creation of _Instance.
    /// </summary>
    private static readonly object _Lock = new object();

    private static IMedocLogger _Instance;

    /// <summary>
    /// Признак, является ли логгер запущенным
    /// </summary>
    public static bool Started { get; set; } = false;

    /// <summary>
    /// Экземпляр системы протоколирования
    /// </summary>
    public static IMedocLogger Instance
    {
      get
      {
        // Double-checked creation: the lock is taken only while no instance exists yet. Every
        // caller then gets the same MedocLogger.
        if (_Instance == null)
          lock (_Lock)
          {
            // Повторная проверка на случай разблокировки во время ожидания
            if (_Instance == null)
              _Instance = new MedocLogger();
          }

        return _Instance;
      }
    }


    /// <summary>
    /// These static members only forward to Instance, so the first use of any of them creates the
    /// logger.
    /// </summary>
    public static LogLevel LogLevel { get => Instance.LogLevel; set => Instance.LogLevel = value; }
    public static string LogDir { get => Instance.LogDir; set => Instance.LogDir = value; }
    public static string LogPrefix { get => Instance.LogPrefix; set => Instance.LogPrefix = value; }
    public static bool WriteImmediatly { get => Instance.WriteImmediatly; set => Instance.WriteImmediatly = value; }
    public static void Write(LogLevel level, string msg, params object[] args)
    {
      Instance.Write(level, msg, args);
    }

    public static void LogEnter(string method)
    {
      Instance.LogEnter(method);
    }
    public static void LogLeave(string method)
    {
      Instance.LogLeave(method);
    }
    public static T LogLeave<T>(string method, T ret)
    {
      return Instance.LogLeave<T>(method, ret);
    }
    /// <summary>
    /// Frame 1 of the new stack trace is the method that called this one, and its name is logged as
    /// the method.
    /// </summary>
    public static void LogException(Exception e)
    {
      var stack = new StackTrace();
      var fr = stack.GetFrame(1);
      Instance.LogException(fr.GetMethod().Name, e);
    }
    public static void LogException(string method, Exception e)
    {
      Instance.LogException(method, e);
    }
    public static void LogException(string method, Exception e, string comment)
    {
      Instance.LogException(method, e, comment);
    }
    public static void LogError(string method, string s)
    {
      Instance.LogError(method, s);
    }
    public static void LogError(string s)
    {
      Instance.LogError(s);
    }
    public static void LogWarning(string method, string s)
    {
      Instance.LogWarning(method, s);
    }
    public static void LogDebug(string method, string s)
    {
      Instance.LogDebug(method, s);
    }
    public static void LogInfo(string method, string s)
    {
      Instance.LogInfo(method, s);
    }
    public static void LogTrace(string method, string s)
    {
      Instance.LogTrace(method, s);
    }

    public static void LogTrace(string method, string s, params object[] args)
    {
      Instance.LogTrace(method, s, args);
    }

    public static void Flush()
    {
      Instance.Flush();
    }

    /// <summary>
    /// Started is set only after Instance.Start returns. If Start throws, Started stays false.
    /// </summary>
    public static void Start()
    {
      Instance.Start();
      Started = true;
    }

    public static void Stop()
    {
      Instance.Stop();
      Started = false;
    }

    public static void LoadConfig()
    {
      Instance.LoadConfig();
    }

    public static void SaveConfig()
    {
      Instance.SaveConfig();
    }

  }
  #endregion

  #region Реализация
  /// <summary>
  /// Система протоколирования
  /// </summary>
  public class MedocLogger : IMedocLogger
  {
    /// <summary>
    /// Messages are queued in memory by any thread and written to the day's file by a single worker
    /// thread.
    /// </summary>
    private string _LogDir;
    private readonly System.Collections.Generic.List<string> _Messages;
    private string _LogPrefix;
    private DateTime _CurLogFileDate;
    private System.IO.StreamWriter _Writer;

    private readonly Thread _Worker;
    private EventWaitHandle _LogEvent;
    private bool _Stop;

    private LogLevel _LogLevel;
    private bool _WriteImmediatly;

    public MedocLogger()
    {
      _LogPrefix = string.Empty;
      _CurLogFileDate = DateTime.MinValue;
      _Writer = null;

      _Messages = new System.Collections.Generic.List<string>();

      // This is an AutoReset event, so each Set wakes the worker once. The worker then drains the
      // whole queue, so several Sets before a wake still lose nothing.
      _LogEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
      _Stop = false;
      _Worker = new Thread(WorkerProc);
    }

    public LogLevel LogLevel { get => _LogLevel; set => _LogLevel = value; }
    public string LogDir { get => _LogDir; set => _LogDir = value; }
    public string LogPrefix { get => _LogPrefix; set => _LogPrefix = value; }
    public bool WriteImmediatly { get => _WriteImmediatly; set => _WriteImmediatly = value; }

    public void Write(LogLevel level, string msg, params object[] args)
    {
      // A message is dropped when its level is more verbose than the configured one, or when
      // logging is OFF. For example, with the level set to INFO (3), a DEBUG (4) message is
      // dropped.
      if (LogLevel < level || LogLevel == LogLevel.OFF)
        return;

      var str = new System.Text.StringBuilder();
      str.Append(DateTime.Now.ToString("dd\\.MM\\.yy HH\\:mm\\:ss\\.fff "));
      // The thread id is written as 8 hex digits. For example, id 10 is written as 0000000A.
      str.Append(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("X8"));
      str.Append(" ");
      // Для выравнивания колонки сообщений при наличии разных уровней протоколирования
      // напр.: EROR+=5 spaces = 8, INFO+=4 spaces = 8
      str.Append(level.ToString().PadRight(8, ' '));
      // Placeholders are substituted only when args are given. A message without args is written
      // literally, so braces in it need no escaping.
      if (!string.IsNullOrEmpty(msg))
        if (null != args && args.Length > 0)
          str.Append(string.Format(msg, args));
        else
          str.Append(msg);

      // The message is added and the worker is signalled under the same lock that the worker uses
      // when it dequeues.
      lock (_Messages)
      {
        _Messages.Add(str.ToString());
        // After Stop the event is gone and the message stays queued.
        _LogEvent?.Set();
      }
    }

    public void LogEnter(string method)
    {
      Write(LogLevel.TRACE, LogMsg.MethodEnter, method);
    }

    public void LogLeave(string method)
    {
      Write(LogLevel.TRACE, LogMsg.MethodLeaveVoid, method);
    }

    /// <summary>
    /// The value is passed through unchanged, so the call can wrap a return expression.
    /// </summary>
    public T LogLeave<T>(string method, T ret)
    {
      Write(LogLevel.TRACE, LogMsg.MethodLeave, method, ret);

      return ret;
    }

    public void LogException(string method, Exception e)
    {
      Write(LogLevel.WARNING, LogMsg.Exception, method + " " + e);
    }

    public void LogException(string method, Exception e, string comment)
    {
      Write(LogLevel.WARNING, LogMsg.ExceptionWtihComment, comment, method + " " + e);
    }

    public void LogWebException(string method, WebException e)
    {
      Write(LogLevel.ERROR, LogMsg.WebException, method + " " + e);
    }

    public void LogError(string method, string s)
    {
      Write(LogLevel.ERROR, LogMsg.Exception, method + " " + s);
    }

    public void LogWarning(string method, string s)
    {
      Write(LogLevel.WARNING, LogMsg.Exception, method + " " + s);
    }

    public void LogDebug(string method, string s)
    {
      Write(LogLevel.DEBUG, LogMsg.String, method + " " + s);
    }

    public void LogInfo(string method, string s)
    {
      Write(LogLevel.INFO, LogMsg.String, method + " " + s);
    }

    public void LogError(string s)
    {
      Write(LogLevel.ERROR, LogMsg.Exception, s);
    }

    public void LogTrace(string method, string s)
    {
      Write(LogLevel.TRACE, LogMsg.MethodTrace, method + " " + s);
    }

    public void LogTrace(string method, string s, params object[] args)
    {
      // This returns before string.Format, so the formatting cost is skipped whenever trace output
      // would be dropped anyway.
      if (LogLevel < LogLevel.TRACE || LogLevel == LogLevel.OFF)
        return;

      Write(LogLevel.TRACE, LogMsg.MethodTrace, method + " " + string.Format(s, args));
    }

    /// <summary>
    /// Wakes the worker, then spins until the worker has dequeued every message. It returns once
    /// the queue is empty, which can be before the last line has been written to disk, at once
    /// when no worker runs, and after five seconds when the worker cannot open the log file.
    /// </summary>
    public void Flush()
    {
      lock (_Messages)
        _LogEvent?.Set();

      var deadline = DateTime.Now.AddSeconds(5);
      do
      {
        lock (_Messages)
        {
          if (_Messages.Count == 0 || !_Worker.IsAlive || DateTime.Now > deadline)
            break;
        }
      }
      while (true);
    }

    /// <summary>
    /// Creates the log folder when it is missing. The worker thread is started only once, because a
    /// Thread cannot be started twice.
    /// </summary>
    public void Start()
    {
      if (!Directory.Exists(LogDir))
        Directory.CreateDirectory(LogDir);

      this._Stop = false;
      _Worker.Start();
    }

    public void Stop()
    {
      try
      {
        // The worker checks _Stop only after it has drained the queue, so Join waits for the
        // queued messages to be written.
        this._Stop = true;
        _LogEvent.Set();

        _Worker.Join();

        _LogEvent = null;

        try
        {
          if (_Writer != null)
          {
            _Writer.Dispose();
            _Writer = null;
          }
        }
        catch { }
      }
      catch
      { }
    }

    public void LoadConfig()
    {
      // The config file sits in the log folder itself. A missing file leaves the current level
      // unchanged.
      var fileName = Path.Combine(LogDir, "log.config");

      if (!File.Exists(fileName))
        return;

      try
      {
        var doc = new XmlDocument();
        doc.Load(fileName);

        var conf = doc.SelectSingleNode("/configuration");
        if (conf == null)
          return;

        // Enum.TryParse is case-sensitive here and also accepts numbers. For example, "INFO" and
        // "3" both give INFO, while "info" is reported as unknown.
        var logLevel = conf.Attributes?.GetNamedItem("level")?.Value;
        if (!string.IsNullOrEmpty(logLevel))
          if (Enum.TryParse<LogLevel>(logLevel, out var lvl))
            LogLevel = lvl;
          else
            LogError("Невідомий рівень логування: " + logLevel);
      }
      catch (Exception e)
      {
        LogException("Logger.LoadConfig", e);
      }
    }

    /// <summary>
    /// Loads the existing file so that other content is kept. It creates the configuration root and
    /// the level attribute only when they are missing.
    /// </summary>
    public void SaveConfig()
    {
      var fileName = Path.Combine(LogDir, "log.config");

      try
      {
        var doc = new XmlDocument();

        if (File.Exists(fileName))
          doc.Load(fileName);

        var conf = doc.SelectSingleNode("/configuration");
        if (conf == null)
        {
          conf = doc.CreateElement("configuration");
          doc.AppendChild(conf);
        }

        var level = conf.Attributes?.GetNamedItem("level") as XmlAttribute;
        if (level == null)
        {
          level = doc.CreateAttribute("level");
          conf.Attributes.Append(level);
        }

        level.Value = LogLevel.ToString();

        doc.Save(fileName);
      }
      catch (Exception e)
      {
        LogException("Logger.SaveConfig", e);
      }
    }


    private void WorkerProc(object p)
    {
      var item = string.Empty;
      bool hasItem;

      do
      {
        // The worker sleeps until Write, Flush or Stop signals the event.
        _LogEvent.WaitOne();

        CheckWriter();

        // While no file can be opened, messages stay queued and are retried on the next wake.
        if (_Writer != null)
        {
          do
          {
            lock (_Messages)
            {
              hasItem = _Messages.Count > 0;
              if (hasItem)
              {
                // Messages are taken one at a time under the lock, so writers are never blocked by
                // file I/O.
                item = _Messages[0];
                _Messages.RemoveAt(0);
              }
            }

            if (_Writer != null && hasItem)
              try { _Writer.WriteLine(item); } catch { }
          }
          while (hasItem);

          if (_Writer != null)
          {
            _Writer.Flush();
            // In this mode the file is closed after every batch. CheckWriter reopens it in append
            // mode on the next wake.
            if (WriteImmediatly)
            {
              _Writer.Close();
              _Writer = null;
            }
          }
        }
      }
      while (!_Stop);
    }

    /// <summary>
    /// Opens a writer when there is none or when the date has changed, so each day goes to its own
    /// file. If the open fails, _Writer is left null.
    /// </summary>
    private void CheckWriter()
    {
      if (_Writer == null || _CurLogFileDate.Date != DateTime.Now.Date || LogLevel==LogLevel.OFF)
      {
        if (this._Writer != null)
          _Writer.Dispose();
        try
        {
          // The file name is the prefix (empty when null) followed by the date as yyyy-MM-dd and
          // then ".log".
          string fileName = (LogPrefix == null ? string.Empty : LogPrefix) + DateTime.Now.Date.ToString("yyyy\\-MM\\-dd") + ".log";
          // The file is opened in append mode with the Windows-1251 code page, so a restart on the
          // same day adds to the existing file.
          _Writer = new StreamWriter(Path.Combine(LogDir, fileName), true, Encoding.GetEncoding(1251));
        }
        catch { _Writer = null; }
      }
    }
  }
  #endregion
}
