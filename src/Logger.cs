/*
 * Log handler that installs itself as Unity's logger when the type's static instance is created,
 * and forwards every message and exception to the handler it replaced. It also opens error.log
 * under Application.persistentDataPath for reading and writing.
 */
using System;
using System.IO;
using UnityEngine;

public class Logger : ILogHandler
{
    private FileStream m_FileStream;
    private StreamWriter m_StreamWriter;

    /// <summary>
    /// Field initializers run before the constructor body, so this captures the previous handler
    /// before the constructor replaces it.
    /// </summary>
    private ILogHandler m_DefaultLogger = Debug.unityLogger.logHandler;


    private static Logger _instance = new Logger();

    private Logger() 
    {
        var filePath = Path.Combine(Application.persistentDataPath, "error.log");
        m_FileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
        m_StreamWriter = new StreamWriter(m_FileStream);
        Debug.unityLogger.logHandler = this;
    }

    #region ILogHandler implementation

    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {
        m_DefaultLogger.LogFormat(logType, context, format, args);
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        m_DefaultLogger.LogException(exception, context);
    }
    #endregion

    internal static void LogError(string v)
    {
    }

    internal static void Log(string v)
    {
    }
}
