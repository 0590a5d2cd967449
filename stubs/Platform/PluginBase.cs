// Stand-in for the host platform: the base classes of a plug-in and of a data accessor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Dradevio.Platform.Frameworks.Creators;
using Dradevio.Platform.Frameworks.Infos;
using Dradevio.Platform.Frameworks.Interfaces;

namespace Dradevio.Platform.CommonResources.PluginBases
{
    public abstract class PluginBase
    {
        /// <summary>
        /// Set by the host before Initialize.
        /// </summary>
        public IPlatformAccessor platform;

        public ILog GetPlatformLog()
        {
            return platform?.GetLog();
        }

        public IStandardLog GetStandardLog()
        {
            return platform?.GetStandardLog();
        }

        public void CreateEventInfo(string id, Dictionary<string, string> parameters, out EventInfo eventInfo)
        {
            eventInfo = platform.CreateEventInfo(id, parameters);
        }

        /// <summary>
        /// Reads the XML setting file from Platform/Applications/Plugins/DataAccessors/&lt;plug-in&gt;/
        /// under the current folder; null when it is missing or unreadable.
        /// </summary>
        public object GetSystemPluginSetting(object plugin, string fileName, Type type)
        {
            string path = System.IO.Path.Combine("Platform", "Applications", "Plugins", "DataAccessors", plugin.GetType().Name, fileName);
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return new XmlSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetCommonPlatformPath(Frameworks.Infos.Path.DirectoryKind kind)
        {
            return Directory.GetCurrentDirectory();
        }

        public virtual PluginInitializeResult Initialize()
        {
            return PluginInitializeResult.SUCCEEDED;
        }

        public virtual PluginInitializeResult InitializeEnd()
        {
            return PluginInitializeResult.SUCCEEDED;
        }
    }

    public abstract class DataAccessorBase : PluginBase, IDataAccessorCreator
    {
        public abstract DataAccessorInstanceInfo[] GetDataAccessorInstanceInfoList();

        public virtual object GetDataAccessorInstance(DataAccessorInstanceInfo instanceInfo)
        {
            return null;
        }

        public abstract IPlugin GetPlugin();

        public abstract ProcessResult SystemEnd();

        public abstract SystemEndRequestResult SystemEndRequest();
    }
}
