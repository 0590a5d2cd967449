/*
 * Holds process-wide static references to a platform accessor and a plugin base, and hands out
 * loggers built from them. Each logger property falls back to a do-nothing dummy when its
 * reference is unset or yields null, so callers can log before setup without null checks. WriteLog
 * sends a message to the plugin's platform log and, if asked, to its standard log. Until Instance
 * and PluginInstance are assigned, all output is silently dropped.
 */
using System;
using Dradevio.Platform.Frameworks;
using Dradevio.Platform.Frameworks.Interfaces;

namespace Dradevio.Consoles.DataAccessors.MppsDataAccessor
{
    /// <summary>
    /// Platform
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Shared static state with no locking; it is set through Instance and read by Log.
        /// </summary>
        static private Dradevio.Platform.Frameworks.Creators.IPlatformAccessor _platform;
        /// <summary>
        /// Set through PluginInstance; logger and loggerSD read it on every access rather than
        /// caching a log.
        /// </summary>
        static private Dradevio.Platform.CommonResources.PluginBases.PluginBase _pluginbase;

        /// <summary>
        /// platform instance
        /// </summary>
        static public Dradevio.Platform.Frameworks.Creators.IPlatformAccessor Instance
        {
            get
            {
                return _platform;
            }

            set
            {
                _platform = value;
            }
        }

        static public Dradevio.Platform.CommonResources.PluginBases.PluginBase PluginInstance
        {
            get
            {
                return _pluginbase;
            }

            set
            {
                _pluginbase = value;
            }
        }

        public static Dradevio.Platform.Frameworks.Interfaces.ILog logger
        {
            get
            {
                // Without a plugin, a new DummyLogger is returned on each call.
                if (Platform.PluginInstance == null)
                {
                    return new Platform.DummyLogger();
                }

                Dradevio.Platform.Frameworks.Interfaces.ILog plogger = Platform.PluginInstance.GetPlatformLog();

                if (null == plogger)
                {
                    return new Platform.DummyLogger();
                }

                else
                {
                    // GetPlatformLog is called a second time for the value returned; only the
                    // first call's result was null-checked.
                    return Platform.PluginInstance.GetPlatformLog();
                }
            }
        }

        public static Dradevio.Platform.Frameworks.Interfaces.IStandardLog loggerSD
        {
            get
            {
                if (Platform.PluginInstance == null)
                {
                    return new Platform.DummyLoggerSD();
                }

                // The ?? operator substitutes the do-nothing logger when the plugin returns no
                // standard log.
                return Platform.PluginInstance.GetStandardLog() ?? new Platform.DummyLoggerSD();
            }
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <value>The log.</value>
        static public Dradevio.Platform.Frameworks.Interfaces.ILog Log
        {
            get
            {
                // Log depends on Instance, not PluginInstance, so it can reach a different log
                // than logger.
                if (Platform.Instance == null)
                {
                    return new Platform.DummyLogger();
                }

                Dradevio.Platform.Frameworks.Interfaces.ILog plp = Platform.Instance.GetLog();
                if (null == plp)
                {
                    return new Platform.DummyLogger();
                }

                else
                {
                    return Platform.Instance.GetLog();
                }
            }
        }

        /// <summary>
        /// An nKind of 1 logs an error; any other value logs Debug or Info. For example,
        /// WriteLog("x", 1, true, true, "E1") calls logger.Error("x") and then
        /// loggerSD.Log(Detail_SDS, 1, "E1", "x", "x").
        /// </summary>
        public static void WriteLog(string hstrMsg,int nKind=0
            ,bool blnIsStandard = false
            ,bool blnIsDetail=false
            ,bool blnIsDebug=false
            ,string errorCode=""
            )
        {
            if(nKind == 1)
            {
                logger.Error(hstrMsg);
            }
            else
            {
                // blnIsDebug is consulted only when nKind is not 1, so an error is never
                // downgraded to debug.
                if (blnIsDebug)
                {
                    logger.Debug(hstrMsg);
                }
                else
                {
                    logger.Info(hstrMsg);
                }   
                
            }
            
            // The standard log is written independently of the branch above, and the same message
            // is passed as both its standardLog and platformLog arguments.
            if(blnIsStandard)
            {
                loggerSD.Log(blnIsDetail ? Dradevio.Platform.Frameworks.Creators.LogLevel.Detail_SDS : Dradevio.Platform.Frameworks.Creators.LogLevel.Regular_SDS, nKind, errorCode, hstrMsg, hstrMsg);
            }
            

        }

        /// <summary>
        /// DummyLogger
        /// </summary>
        public  class DummyLogger : ILog
        {
            /// <summary>
            /// Every ILog member of DummyLogger has an empty body, so messages and exceptions are
            /// discarded.
            /// </summary>
            public void Debug(object message, System.Exception exception)
            {
            }

            public void Debug(object message)
            {
            }

            public void DebugFormat(string format, params object[] args)
            {
            }

            public void Error(object message, System.Exception exception)
            {
            }

            public void Error(object message)
            {
            }

            public void ErrorFormat(string format, params object[] args)
            {
            }

            public void Fatal(object message, System.Exception exception)
            {
            }

            public void Fatal(object message)
            {
            }

            public void FatalFormat(string format, params object[] args)
            {
            }

            public void Info(object message, System.Exception exception)
            {
            }

            public void Info(object message)
            {
            }

            public void InfoFormat(string format, params object[] args)
            {
            }

            public void Warn(object message, System.Exception exception)
            {
            }

            public void Warn(object message)
            {
            }

            public void WarnFormat(string format, params object[] args)
            {
            }
        }

        public class DummyLoggerSD : Dradevio.Platform.Frameworks.Interfaces.IStandardLog
        {
            /// <summary>
            /// Discards every argument, so standard-log calls made before a plugin is set have no
            /// effect.
            /// </summary>
            public void Log(Dradevio.Platform.Frameworks.Creators.LogLevel level, int kind, string code, object standardLog, object platformLog)
            {
                
            }
            
        }
    }
}
