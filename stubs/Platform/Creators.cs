// Stand-in for the host platform: the platform accessor that the host hands to a plug-in, and the
// creator interface through which the host asks a data accessor for its instances.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dradevio.Platform.Frameworks.Infos;
using Dradevio.Platform.Frameworks.Interfaces;

namespace Dradevio.Platform.Frameworks.Creators
{
    public enum LogLevel
    {
        Regular_SDS,
        Detail_SDS
    }

    public interface IPlatformAccessor
    {
        ILog GetLog();
        IStandardLog GetStandardLog();
        EventInfo CreateEventInfo(string id, Dictionary<string, string> parameters);
    }

    public interface IDataAccessorCreator
    {
        DataAccessorInstanceInfo[] GetDataAccessorInstanceInfoList();
        object GetDataAccessorInstance(DataAccessorInstanceInfo instanceInfo);
        IPlugin GetPlugin();
        ProcessResult SystemEnd();
        SystemEndRequestResult SystemEndRequest();
    }

    /// <summary>
    /// The host's platform: writes its log, its standard log and its events as lines to the
    /// writer that the host gives it.
    /// </summary>
    public class PlatformAccessor : IPlatformAccessor, ILog, IStandardLog
    {
        private readonly TextWriter _writer;
        private int _lastPublishID;

        public PlatformAccessor(TextWriter writer)
        {
            _writer = writer;
        }

        public ILog GetLog()
        {
            return this;
        }

        public IStandardLog GetStandardLog()
        {
            return this;
        }

        public EventInfo CreateEventInfo(string id, Dictionary<string, string> parameters)
        {
            var eventInfo = new EventInfo();
            lock (_writer)
            {
                eventInfo.PublishID = ++_lastPublishID;
            }
            eventInfo.Message = string.Format("event {0} [{1}]", id, string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
            Write("EVENT", eventInfo.Message);
            return eventInfo;
        }

        public void Debug(object message)
        {
            Write("DEBUG", message);
        }

        public void Info(object message)
        {
            Write("INFO", message);
        }

        public void Error(object message)
        {
            Write("ERROR", message);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        public void Log(LogLevel level, int kind, string code, object standardLog, object platformLog)
        {
            Write(string.Format("STANDARD {0} kind={1} code={2}", level, kind, code), standardLog);
        }

        private void Write(string level, object message)
        {
            lock (_writer)
            {
                _writer.WriteLine("[{0}] {1}", level, message);
                _writer.Flush();
            }
        }
    }
}
