// Stand-in for the host platform: the info and result types that it passes to and from plug-ins.
using System;

namespace Dradevio.Platform.Frameworks.Infos
{
    public class DataAccessorInstanceInfo
    {
        public DataAccessorInstanceInfo(string name, Type instanceType, int count, object instance)
        {
            Name = name;
            InstanceType = instanceType;
            Count = count;
            Instance = instance;
        }

        public string Name { get; }
        public Type InstanceType { get; }
        public int Count { get; }
        public object Instance { get; }
    }

    public class EventInfo
    {
        public string Message;
        public int PublishID;
    }

    public static class Path
    {
        public enum DirectoryKind
        {
            Current
        }
    }

    public enum PluginInitializeResult
    {
        SUCCEEDED,
        FAILED
    }

    public enum ProcessResult
    {
        SUCCESS
    }

    public enum SystemEndRequestResult
    {
        NO_PROB,
        ERROR_ABORT
    }

    public enum Result
    {
        SUCCESS,
        ERROR_DEFAULT
    }
}
