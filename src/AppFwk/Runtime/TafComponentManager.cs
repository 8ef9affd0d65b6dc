/*
 * Loads an XML configuration file once, in the constructor, and answers the framework's questions
 * about it. Root attributes give three image resource names, and each Tac element under AppRoot,
 * SystemItems, StartPanel and ControlPanel becomes a TacLaunchInfo through ReadTacs. Every entry
 * read is also appended to one flat list, which GetTacLaunchInfo searches. FindAssembly checks the
 * configuration file's folder first, then any folders added earlier through SetOptionSearchPaths.
 * Exceptions in each step are handed to ExceptionHelp.GenerateException.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Xml;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Runtime
{
    /// <summary>
    /// Reads the configuration file of the framework and serves its resources.
    /// </summary>
    internal sealed class TafComponentManager : ITafComponentManager, ITafVCSite
    {
        #region Members

        /// <summary>
        /// The folder of the configuration file, used as the first place FindAssembly looks.
        /// </summary>
        private readonly string _configFolder;
        /// <summary>
        /// Grows only through SetOptionSearchPaths and is searched after _configFolder.
        /// </summary>
        private readonly ArrayList _searchPaths = new ArrayList();
        private readonly ResourceManager _resourceManager = new ResourceManager(typeof(TafComponentManager));
        private readonly Font _taskBarFont = new Font(FontFamily.GenericSansSerif, 8);
        /// <summary>
        /// Holds the entries of all four sections in the order they were read: AppRoot,
        /// SystemItems, StartPanel, then ControlPanel. When an assembly and type pair appears
        /// twice, lookups find the earlier one.
        /// </summary>
        private readonly ArrayList _launchInfos = new ArrayList();
        private readonly TacControlPanelInfos _controlPanelInfos = new TacControlPanelInfos();
        private readonly TacStartPanelInfos _startPanelInfos = new TacStartPanelInfos();
        private readonly ArrayList _systemItemInfos;
        private readonly TacLaunchInfo _appRootInfo;
        private readonly string _startupImagePath;
        private readonly string _warmStartImagePath;
        private readonly string _backgroundImagePath;

        #endregion

        #region Construction

        /// <summary>
        /// Reads the configuration file.
        /// </summary>
        public TafComponentManager(string appConfigFilePath)
        {
            try
            {
                // GetFullPath runs first so that a bare file name still yields a folder. For
                // example, "TpsConfiguration.xml" resolves against the current directory instead
                // of giving an empty directory name.
                _configFolder = Path.GetDirectoryName(Path.GetFullPath(appConfigFilePath));
                XmlDocument document = new XmlDocument();
                document.Load(appConfigFilePath);
                XmlElement root = document.DocumentElement;
                // GetAttribute returns an empty string for a missing attribute, so these paths are
                // empty rather than null.
                _startupImagePath = root.GetAttribute("StartupImage");
                _warmStartImagePath = root.GetAttribute("WarmStartImage");
                _backgroundImagePath = root.GetAttribute("BackgroundImage");
                // Only the first AppRoot Tac becomes _appRootInfo, but any others still land in
                // _launchInfos.
                ArrayList appRoot = ReadTacs(root, "AppRoot/Tac");
                _appRootInfo = appRoot.Count > 0 ? (TacLaunchInfo)appRoot[0] : null;
                _systemItemInfos = ReadTacs(root, "SystemItems/Tac");
                // ReadTacs returns an untyped ArrayList, so it is converted to a typed array
                // before AddRange.
                _startPanelInfos.AddRange((TacLaunchInfo[])ReadTacs(root, "StartPanel/Tac").ToArray(typeof(TacLaunchInfo)));
                _controlPanelInfos.AddRange((TacLaunchInfo[])ReadTacs(root, "ControlPanel/Tac").ToArray(typeof(TacLaunchInfo)));
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TafComponentManager", ex);
            }
        }

        #endregion

        #region Private Methods

        private ArrayList ReadTacs(XmlElement root, string path)
        {
            ArrayList infos = new ArrayList();
            try
            {
                foreach (XmlElement element in root.SelectNodes(path))
                {
                    TacLaunchInfo info = new TacLaunchInfo();
                    info.AssemblyName = element.GetAttribute("Assembly");
                    info.ControlType = element.GetAttribute("Type");
                    // Enum.Parse is case-sensitive here, and an alias such as "Dialog" yields the
                    // same value as CONTAINER_SYSTEM. An unknown name throws out of the loop:
                    // entries already added stay, and the rest of that section is skipped.
                    info.ContainerType = (TacContainerType)Enum.Parse(typeof(TacContainerType), ReadAttribute(element, "Container", "Normal"));
                    info.TaskBarText = element.GetAttribute("TaskBarText");
                    info.TaskBarImagePath = element.GetAttribute("TaskBarImage");
                    // bool.Parse accepts "true" or "false" in any letter case. Any other text
                    // throws and ends the section the same way as a bad container name.
                    info.IsFlashButton = bool.Parse(ReadAttribute(element, "FlashButton", "false"));
                    info.CloseButton = bool.Parse(ReadAttribute(element, "CloseButton", "true"));
                    info.CreateNewInstance = bool.Parse(ReadAttribute(element, "CreateNewInstance", "false"));
                    infos.Add(info);
                    // The same object goes into both lists, so a change made through one list
                    // shows in the other.
                    _launchInfos.Add(info);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ReadTacs", ex);
            }
            return infos;
        }

        private static string ReadAttribute(XmlElement element, string name, string defaultValue)
        {
            // An attribute that is present but empty returns "" rather than the default, and
            // Enum.Parse and bool.Parse then reject that value.
            return element.HasAttribute(name) ? element.GetAttribute(name) : defaultValue;
        }

        #endregion

        #region ITafComponentManager Members

        /// <summary>
        /// Gets the images and texts of the framework.
        /// </summary>
        public ResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }

        /// <summary>
        /// Gets the font of the task-bar buttons.
        /// </summary>
        public Font TaskBarFont
        {
            get { return _taskBarFont; }
        }

        /// <summary>
        /// Gets the resource name of the start-up image.
        /// </summary>
        public string StartupImagePath
        {
            get { return _startupImagePath; }
        }

        /// <summary>
        /// Gets the resource name of the warm-start image.
        /// </summary>
        public string WarmStartImagePath
        {
            get { return _warmStartImagePath; }
        }

        /// <summary>
        /// Gets the resource name of the background image.
        /// </summary>
        public string BackgroundImagePath
        {
            get { return _backgroundImagePath; }
        }

        /// <summary>
        /// Gets the configured control-panel entries.
        /// </summary>
        public TacControlPanelInfos ControlPanelInfos
        {
            get { return _controlPanelInfos; }
        }

        /// <summary>
        /// Gets the configured start-panel entries.
        /// </summary>
        public TacStartPanelInfos StartPanelInfos
        {
            get { return _startPanelInfos; }
        }

        /// <summary>
        /// Gets the configured app root, or null.
        /// </summary>
        public TacLaunchInfo AppRootInfo
        {
            get { return _appRootInfo; }
        }

        /// <summary>
        /// Gets the configured system items.
        /// </summary>
        public TacLaunchInfo[] SystemItemInfos
        {
            // A new array is built on each call, but its elements are the stored launch infos
            // themselves.
            get { return (TacLaunchInfo[])_systemItemInfos.ToArray(typeof(TacLaunchInfo)); }
        }

        /// <summary>
        /// Gets a copy of the first configured launch info of a TAC, or null.
        /// </summary>
        public TacLaunchInfo GetTacLaunchInfo(string assemblyName, string controlType)
        {
            try
            {
                foreach (TacLaunchInfo info in _launchInfos)
                {
                    // The assembly name is compared ignoring case, while the type name must match
                    // exactly, with case.
                    if (string.Equals(info.AssemblyName, assemblyName, StringComparison.OrdinalIgnoreCase) && info.ControlType == controlType)
                    {
                        // Clone is a memberwise copy, so InitData still refers to the same object
                        // as the stored entry.
                        return info.Clone();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "GetTacLaunchInfo", ex);
            }
            return null;
        }

        /// <summary>
        /// Gets the path of a TAC assembly in the configuration folder or the option search
        /// paths, or null.
        /// </summary>
        public string FindAssembly(string assemblyName)
        {
            try
            {
                // The copy keeps _configFolder out of _searchPaths. For example, with search paths
                // A and B, the order checked is the config folder, A, then B.
                ArrayList folders = new ArrayList(_searchPaths);
                folders.Insert(0, _configFolder);
                foreach (string folder in folders)
                {
                    // If assemblyName is an absolute path, Path.Combine returns it unchanged and
                    // the folder plays no part.
                    string path = Path.Combine(folder, assemblyName);
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "FindAssembly", ex);
            }
            return null;
        }

        #endregion

        #region ITafVCSite Members

        /// <summary>
        /// Adds folders in which TAC assemblies are looked for.
        /// </summary>
        public void SetOptionSearchPaths(ArrayList arrList)
        {
            try
            {
                // Folders are appended, so repeated calls add duplicates rather than replacing
                // earlier paths.
                _searchPaths.AddRange(arrList);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetOptionSearchPaths", ex);
            }
        }

        #endregion
    }
}
