// Stand-in for the host platform: the interfaces that the plug-in implements or calls.
using Dradevio.Platform.Frameworks.Creators;

namespace Dradevio.Platform.Frameworks.Interfaces
{
    public interface ILog
    {
        void Debug(object message);
        void Info(object message);
        void Error(object message);
        void ErrorFormat(string format, params object[] args);
    }

    public interface IStandardLog
    {
        void Log(LogLevel level, int kind, string code, object standardLog, object platformLog);
    }

    public interface IPlugin
    {
        string GetAutherName();
        string GetDescription();
        string GetOfficialName();
        string GetVersion();
    }

    public interface IQuery
    {
        T QueryInterface<T>();
    }

    public interface IDataAccessor
    {
    }
}
