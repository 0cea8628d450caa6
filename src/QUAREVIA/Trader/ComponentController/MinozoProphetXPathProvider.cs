using System.Diagnostics;
using System.IO;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using Microsoft.Win32;

namespace QUAREVIA.Trader.ComponentController
{
    /// <summary>
    /// Places logs and settings under the ProphetX folder read from the current user's registry, or
    /// under the assembly path when that key is absent.
    /// </summary>
    internal sealed class MinozoProphetXPathProvider : IPathProvider
    {
        /// <summary>
        /// Path to ProphetX registry key.
        /// </summary>
        private const string REG_KEY_PROPHETX = @"Software\MINOZO\ProphetX";

        /// <summary>
        /// ProphetX directory registry value.
        /// </summary>
        private const string REG_VALUE_PROPHETX_DIR = @"ProphetXDir";

        /// <summary>
        /// ProphetX directory suffix for MINOZO ins station.
        /// </summary>
        private const string CQGT_DNT_PATH_SUFFIX = @"QUAREVIA\CQGT";

        private readonly string _logAndSettingsFolder;

        public MinozoProphetXPathProvider()
        {
            // The key may be missing, in which case OpenSubKey returns null and the assembly path
            // is used instead.
            using (RegistryKey prophetXRegKey = Registry.CurrentUser.OpenSubKey(REG_KEY_PROPHETX))
            {
                // The assembly path is also the fallback when the key exists but has no
                // ProphetXDir value; both paths get the same suffix appended.
                _logAndSettingsFolder = Path.Combine(prophetXRegKey == null ? Configuration.GetAssemblyPath() : prophetXRegKey.GetValue(REG_VALUE_PROPHETX_DIR, Configuration.GetAssemblyPath()).ToString(),
                                                   CQGT_DNT_PATH_SUFFIX);
            }
        }

        /// <summary>
        /// The path to the log file.
        /// </summary>
        public string LogFilesFolder
        {
            // Logs and settings share one folder.
            [DebuggerStepThrough]
            get
            {
                return _logAndSettingsFolder;
            }
        }

        /// <summary>
        /// The path to the folder containing the settings.
        /// </summary>
        public string SettingsFolder
        {
            [DebuggerStepThrough]
            get
            {
                return _logAndSettingsFolder;
            }
        }
    }
}
