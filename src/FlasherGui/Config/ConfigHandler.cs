/*
 * Reads the program's settings from the General section of the executable's configuration file,
 * keeps them in fields for the rest of the GUI, and can write the proxy settings back. LoadConfig
 * must run first: it starts log4net when log.config exists, fills the fields, sets the UI culture
 * and passes the proxy choice to ServerLib. LoadFlasherLib then uses the library file and class
 * name read there to create an IFlasherLib by reflection. SaveProxy changes the fields and the
 * file together and passes the new choice to ServerLib again, so ServerLib and the Proxy property
 * agree.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Configuration;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;
using log4net;
using log4net.Config;
using FlasherGui.FlasherLibrary;
using FlasherGui.ServerLibrary;

namespace FlasherGui.Config
{
    public class ConfigHandler
    {
        private static readonly string LOG_CONFIG = "log.config";
        private static ILog log = LogManager.GetLogger(typeof(ConfigHandler));

        private bool disableAutoUpdate;
        private bool forceOffline;
        private string flasherLibClass;
        private string flasherLibFile;
        private string langID;
        /// <summary>
        /// Stays 80 unless a Custom proxy is loaded or SaveProxy is called. SaveProxy(ProxyMode)
        /// sets it to 0.
        /// </summary>
        private int proxyPort = 80;
        private ProxyMode proxyState = ProxyMode.Auto;
        private string proxyHost;
        private bool skipDeviceDetect;

        public void LoadConfig()
        {
            // logging
            if (File.Exists(LOG_CONFIG))
            {
                // log.config is a relative path, so it is looked up in the process's current
                // directory. Without that file, these startup lines are skipped.
                XmlConfigurator.Configure(new FileInfo(LOG_CONFIG));
                log.Info("Logging started " + DateTime.Now.ToString());
                log.Info("Application version: " + Application.ProductVersion);
                log.Info("OS version: " + Environment.OSVersion.VersionString);
                log.Info("Framework version: " + Environment.Version);
            }

            // Load values
            Configuration appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            GeneralSection general = null;
            // A malformed file makes reading the section throw. The error is logged and general
            // stays null, so every field keeps its default and ServerLib is not given any proxy
            // setting.
            try
            {
                general = appConfig.Sections["General"] as GeneralSection;
            }
            catch (ConfigurationErrorsException e)
            {
                log.Error("Unable to load configuration", e);
            }

            if (general != null)
            {
                disableAutoUpdate = general.DisableAutoUpdate;
                // Assembly.LoadFile needs an absolute path, so the configured name is taken
                // relative to the startup folder. For example, "lib.dll" becomes StartupPath +
                // "\lib.dll" (with this system's separator, so that the program's own file is
                // found as the assembly already loaded). A saved section holds an unset name as
                // "", which also means none.
                flasherLibFile = !String.IsNullOrEmpty(general.FlasherLibFile)
                                 ? Path.Combine(Application.StartupPath, general.FlasherLibFile)
                                 : null;
                flasherLibClass = general.FlasherLibClass;
                forceOffline = general.ForceOffline;
                skipDeviceDetect = general.SkipDeviceDetect;
                // An absent langID reads as null, or as "" under Mono and after a save: none.
                langID = general.LangID;
                if (!String.IsNullOrEmpty(langID))
                {
                    try
                    {
                        // Only the calling thread's UI culture changes, and resource lookups on
                        // that thread use it by default. An unknown name throws ArgumentException
                        // (CultureNotFoundException derives from it), which is logged and leaves
                        // the culture unchanged.
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(langID);
                    }
                    catch (ArgumentException e)
                    {
                        log.Error("Unable to set locale " + langID, e);
                    }
                }

                // only load host and port if state is Custom
                proxyState = general.ProxyState;
                // Otherwise proxyHost and proxyPort keep their current values, which are null and
                // 80 on a first load.
                if (proxyState == ProxyMode.Custom)
                {
                    proxyHost = general.ProxyURL;
                    proxyPort = general.ProxyPort;
                }

                // Runs only when the section was read, and after all three proxy fields are final,
                // because the method reads those fields.
                setNewProxySettingsToServerLib();
            }
        }

        /// <summary>
        /// Passes the current proxy fields to a new ServerLib instance. Auto and Disable pass an
        /// empty host and port -1, and any other mode passes the stored pair. For example, Custom
        /// with port 8080 calls setProxyServer with the PROXY_PROXY_CONNECTION value, proxyHost and
        /// 8080.
        /// </summary>
        private void setNewProxySettingsToServerLib()
        {
            ServerLib sl = new ServerLib();
            switch (proxyState)
            {
                case ProxyMode.Auto:
                    sl.setProxyServer((int)ServerLib.ConnectionToProxyServerStyle.PROXY_AUTO_PROXY_CONNECTION, "", -1);
                    break;
                case ProxyMode.Disable:
                    sl.setProxyServer((int)ServerLib.ConnectionToProxyServerStyle.PROXY_DIRECT_CONNECTION, "", -1);
                    break;
                default:
                    sl.setProxyServer((int)ServerLib.ConnectionToProxyServerStyle.PROXY_PROXY_CONNECTION, proxyHost, proxyPort);
                    break;
            }
        }

        // loads the flasher library assembly if specified
        public IFlasherLib LoadFlasherLib()
        {
            // When no library file is configured (absent or empty), the method returns null
            // without touching the disk.
            if (flasherLibFile == null)
            {
                return null;
            }

            Assembly assembly = null;
            try
            {
                // FileNotFoundException and FileLoadException derive from IOException, so a
                // missing or unloadable file is logged and null is returned. Other exception types
                // reach the caller.
                assembly = Assembly.LoadFile(flasherLibFile);
            }
            catch (IOException e)
            {
                log.Error("Unable to load assembly", e);
                return null;
            }

            try
            {
                // GetTypes throws ReflectionTypeLoadException if any type fails to load. The error
                // is logged and the method ends with the warning and null, without trying the
                // types that did load.
                foreach (Type t in assembly.GetTypes())
                {
                    // A null class name accepts the first type, in GetTypes order, that implements
                    // the interface. Otherwise only a type whose simple Name, without its
                    // namespace, equals flasherLibClass can match.
                    if (flasherLibClass == null || t.Name.Equals(flasherLibClass))
                    {
                        // The interface is looked up by its name string, so any interface named
                        // IFlasherLib counts. The first match is created through its public
                        // parameterless constructor.
                        if (t.GetInterface(typeof(IFlasherLib).Name) != null)
                        {
                            // t implements IFlasherLib
                            return t.GetConstructor(Type.EmptyTypes).Invoke(new Object[] { }) as IFlasherLib;
                        }
                    }
                }
            }
            catch (ReflectionTypeLoadException e)
            {
                log.Error("Unable to load assembly", e);
            }
            log.Warn("No compatible classes found in the assembly");
            return null;
        }
        

        /// <summary>
        /// Stores a null host and port 0 in both the fields and the file.
        /// </summary>
        public void SaveProxy(ProxyMode proxyState)
        {
            SaveProxy(proxyState, null, 0);
        }

        public void SaveProxy(ProxyMode proxyState, string proxyHost, int proxyPort)
        {
            this.proxyState = proxyState;
            this.proxyHost = proxyHost;
            this.proxyPort = proxyPort;

            Configuration appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            GeneralSection general = (GeneralSection)appConfig.Sections["General"];
            // With no General section in the file, a new one is added. ForceSave makes Save write
            // it even when every value equals its default.
            if (general == null)
            {
                general = new GeneralSection();
                general.SectionInformation.ForceSave = true;
                appConfig.Sections.Add("General", general);
            }

            general.ProxyState = proxyState;
            general.ProxyURL = proxyHost;
            general.ProxyPort = proxyPort;

            // If Save throws, the fields already hold the new values but ServerLib is not updated.
            appConfig.Save();

            setNewProxySettingsToServerLib();
        }

        public bool DisableAutoUpdate
        {
            get
            {
                return disableAutoUpdate;
            }
        }

        public bool ForceOffline
        {
            get
            {
                return forceOffline;
            }
        }

        public string LangID
        {
            get
            {
                return langID;
            }
        }

        /// <summary>
        /// Builds the proxy for web requests from the current fields. Auto gives the system default
        /// proxy, Disable gives null, and any other mode gives a WebProxy for proxyHost and
        /// proxyPort.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                switch (proxyState)
                {
                    case ProxyMode.Auto:
                        return WebRequest.DefaultWebProxy;
                    case ProxyMode.Disable:
                        return null;
                    default:
                        try
                        {
                            // WebProxy(host, port) builds an http URI from the pair. A host that
                            // cannot form a URI throws UriFormatException, which is logged, and
                            // the default proxy is returned as in Auto mode.
                            return new WebProxy(proxyHost, proxyPort);
                        }
                        catch (UriFormatException e)
                        {
                            log.Error("Unable to create proxy", e);
                            return WebRequest.DefaultWebProxy;
                        }
                }
            }
        }

        public ProxyMode ProxyState
        {
            get
            {
                return proxyState;
            }
        }

        /// <summary>
        /// Gives a one-line summary such as "ProxyState: Custom, host: h, port: 8080". A null host
        /// prints as nothing after "host: ".
        /// </summary>
        public string GetProxyStateString()
        {
            return "ProxyState: " + proxyState + ", host: " + proxyHost + ", port: " + proxyPort;
        }

        public string ProxyHost
        {
            get
            {
                return proxyHost;
            }
        }

        public int ProxyPort
        {
            get
            {
                return proxyPort;
            }
        }

        public bool SkipDeviceDetect
        {
            get
            {
                return skipDeviceDetect;
            }
        }

        /// <summary>
        /// Maps the attributes of the General element to typed properties. The constructor
        /// registers each attribute with its type and default value.
        /// </summary>
        private class GeneralSection : ConfigurationSection
        {
            public GeneralSection()
            {
                // Properties is shared by every instance of the type: it is filled only once.
                if (Properties.Count > 0)
                    return;
                Properties.Add(new ConfigurationProperty("disableAutoUpdate", typeof(Boolean), false));
                Properties.Add(new ConfigurationProperty("flasherLibClass", typeof(String), null));
                Properties.Add(new ConfigurationProperty("flasherLibFile", typeof(String), null));
                Properties.Add(new ConfigurationProperty("forceOffline", typeof(Boolean), false));
                // No default, so an absent attribute gives null (or "") and the UI culture is left
                // alone.
                Properties.Add(new ConfigurationProperty("langID", typeof(String)));
                // An absent proxyState reads as Auto. An absent proxyPort reads as 0, which
                // LoadConfig copies only in Custom mode.
                Properties.Add(new ConfigurationProperty("proxyState", typeof(ProxyMode), ProxyMode.Auto));
                Properties.Add(new ConfigurationProperty("proxyURL", typeof(String)));
                Properties.Add(new ConfigurationProperty("proxyPort", typeof(int), 0));
                Properties.Add(new ConfigurationProperty("skipDeviceDetect", typeof(Boolean), false));
            }

            public Boolean DisableAutoUpdate
            {
                get 
                { 
                    return (Boolean)this["disableAutoUpdate"];
                }
            }

            public String FlasherLibClass
            {
                get
                {
                    return (String)this["flasherLibClass"];
                }
            }

            public String FlasherLibFile
            {
                get
                {
                    return (String)this["flasherLibFile"];
                }
            }

            public bool ForceOffline
            {
                get
                {
                    return (bool)this["forceOffline"];
                }
            }

            public String LangID
            {
                get
                {
                    return (String)this["langID"];
                }
            }

            public ProxyMode ProxyState
            {
                get
                {
                    return (ProxyMode)this["proxyState"];
                }
                set
                {
                    this["proxyState"] = value;
                }
            }

            public String ProxyURL
            {
                get
                {
                    return (String)this["proxyURL"];
                }
                set
                {
                    this["proxyURL"] = value;
                }
            }

            public int ProxyPort
            {
                get
                {
                    return (int)this["proxyPort"];
                }
                set
                {
                    this["proxyPort"] = value;
                }
            }

            public bool SkipDeviceDetect
            {
                get
                {
                    return (bool)this["skipDeviceDetect"];
                }
                set
                {
                    this["skipDeviceDetect"] = value;
                }
            }

        }

    }

}
