using System;
using System.IO;
using System.Reflection;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    /// <summary>
    /// Resolves installer file locations from the Burn engine's string variables and this
    /// assembly's folder. Members that look for files return null when nothing is found, but any
    /// member that goes through StartupPath can throw instead.
    /// </summary>
    public class SELVILINInstallBundlePaths
    {
        private SELVILINInstallBundle _bundle;

        // Member variables get set during initialization.
        private string _settingsPath;


        /// <summary>
        /// Initializes a new instance of the <see cref="SELVILINInstallBundlePaths"/> class.
        /// </summary>
        /// <param name="bundle">SELVILINBundle data.</param>
        public SELVILINInstallBundlePaths(SELVILINInstallBundle bundle)
        {
            _bundle = bundle;
            // Null means no override, so SettingsPath searches the disk on every read until a
            // value is assigned.
            _settingsPath = null;
		}


        /// <summary>
        /// Gets the path to the directory where the module (bootstrapper application) is located.
        /// </summary>
        /// <value>Path to the directory where the module is located.</value>
        public string ModulePath
        {
            // This uses the folder of the assembly running this code, so it is the bootstrapper
            // application's own folder and not the folder the bundle was started from.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Gets the path to the BSUtility settings.
        /// </summary>
        /// <value>Path to the BSUtility settings.</value>
        public string BSUtilitySettingsPath
        {
            get { return Path.Combine(ModulePath, "bsutil.xml"); }
        }

        /// <summary>
        /// Gets the path to the temp folder.
        /// </summary>
        /// <value>Path to the temp folder.</value>
        public string TempPath
        {
            get { return _bundle.Engine.StringVariables["TempFolder"]; }
        }

        /// <summary>
        /// Gets the path to the package cache.
        /// </summary>
        /// <value>Path to the package cache.</value>
        public string CachePath
        {
            // For example, with CommonAppDataFolder set to C:\ProgramData, this gives
            // C:\ProgramData\Package Cache.
            get { return Path.Combine(_bundle.Engine.StringVariables["CommonAppDataFolder"], "Package Cache"); }
        }

        /// <summary>
        /// Gets the path to bundle cache.
        /// </summary>
        /// <value>Path to bundle cache.</value>
        public string BundleCachePath
        {
            get { return Path.Combine(this.CachePath, _bundle.BundleId); }
        }

		/// <summary>
		/// Gets the run path. Path to where the bootstrapper was started.
		/// </summary>
		/// <value>Path to where the bootstrapper was started.</value>
		public string StartupPath
		{
			get
			{
				// An installed bundle always resolves to its cached copy, even if the source
				// variables are set.
				if (_bundle.IsInstalled)
				{
					return BundleCachePath;
				}

				// Get the location the bundle was last run from, else its original source
				if (_bundle.Engine.StringVariables.Contains("WixBundleLastUsedSource"))
				{
					return Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleLastUsedSource"]);
				}

				if (_bundle.Engine.StringVariables.Contains("WixBundleOriginalSource"))
				{
					return Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleOriginalSource"]);
				}

				// A bundle that is not installed and has neither source variable cannot be
				// located. SettingsPath and GetPackagePath call this getter, so they throw here
				// rather than return null.
				throw new ApplicationException("Unable to resolve Executable startup path.");
			}
		}
		
        /// <summary>
        /// Gets the path to the bundle definition file.
        /// </summary>
        /// <value>The path to the bundle definition file.</value>
        public string DefinitionPath
        {
            get { return Path.Combine(ModulePath, "BundleDefinition.xml"); }
        }

        /// <summary>
        /// Gets the path to the xml file containing extended bootstrapper application data.
        /// </summary>
        /// <value>The path to the xml file containing extended bootstrapper application data.</value>
        public string BootstrapperApplicationDataPath
        {
            get { return Path.Combine(ModulePath, "BootstrapperApplicationData.xml"); }
        }

        /// <summary>
        /// Gets or sets the path to the Settings xml file.
        /// </summary>
        /// <value>The path to the settings xml file.</value>
        public string SettingsPath
        {
            // The search order is: the assigned value, then the startup folder, then the source
            // folder. In each folder setup.dat is preferred over setup.xml. The first file that
            // exists wins.
            get
            {
                // If someone already set the location of Settings.dat then use that.
                if (_settingsPath != null)
                {
                    return _settingsPath;
                }

				//First look for a binary settings file in the same location as the bundle
				string tempSettingsPath = Path.Combine(StartupPath, "setup.dat");
				if (File.Exists(tempSettingsPath))
				{
					return tempSettingsPath;
				}

				//Fall back to the XML Settings backup format
				tempSettingsPath = Path.Combine(StartupPath, "setup.xml");
				if (File.Exists(tempSettingsPath))
				{
					return tempSettingsPath;
				}

                // Last-ditch effort, check the original source path if defined (burn doesn't set it on the first run from cache)
                if (_bundle.Engine.StringVariables.Contains("WixBundleLastUsedSource"))
                {
					//Check for a binary settings file
					tempSettingsPath = Path.Combine(Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleLastUsedSource"]), "setup.dat");
					if (File.Exists(tempSettingsPath))
					{
						return tempSettingsPath;
					}

					//Fall back to the XML Settings backup format
					tempSettingsPath = Path.Combine(Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleLastUsedSource"]), "setup.xml");
					if (File.Exists(tempSettingsPath))
					{
						return tempSettingsPath;
					}
				}
                else if (_bundle.Engine.StringVariables.Contains("WixBundleOriginalSource"))
                {
					//Check for a binary settings file
					tempSettingsPath = Path.Combine(Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleOriginalSource"]), "setup.dat");
					if (File.Exists(tempSettingsPath))
					{
						return tempSettingsPath;
					}

					//Fall back to the XML Settings backup format
					tempSettingsPath = Path.Combine(Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleOriginalSource"]), "setup.xml");
					if (File.Exists(tempSettingsPath))
					{
						return tempSettingsPath;
					}
				}

                return null;
            }
            // Assigning null turns the disk search back on.
            set
            {
                _settingsPath = value;
            }
        }

		/// <summary>
		/// Gets the path to the supplied package ID's payload.
		/// </summary>
		/// <param name="packageId">Id of the package payload.</param>
		/// <returns>The path to the packageId.</returns>
		public string GetPackagePath(String packageId)
		{
			// For example, with cache ID "X" and file "a.msi", an installed bundle resolves to
			// <CachePath>\X\a.msi. Otherwise it resolves to <StartupPath>\data\a.msi.
			var packagePath = "";

			if (_bundle.IsInstalled)
			{
				// Both variables must be present before the cache is tried. If either is missing,
				// the search falls through to the source folder.
				if (_bundle.Engine.StringVariables.Contains("SELVILINPackageCacheID_" + packageId) &&
					_bundle.Engine.StringVariables.Contains("SELVILINPackageFile_" + packageId))
				{
					//Check if this is a [internal] package
					var packageCacheId = _bundle.Engine.StringVariables["SELVILINPackageCacheID_" + packageId];
					// "[internal]" is a marker, not a path. It is returned unchanged, so callers
					// must check for it before using the result as a file path.
					if (String.Compare(packageCacheId, "[internal]") == 0)
					{
						return packageCacheId;
					}

					//Lookup the package's install location on the disk
					packagePath = Path.Combine(CachePath, packageCacheId);
					packagePath = Path.Combine(packagePath, _bundle.Engine.StringVariables["SELVILINPackageFile_" + packageId]);
					if (File.Exists(packagePath))
					{
						return packagePath;
					}
				}

			}
			else if (_bundle.Engine.StringVariables.Contains("SELVILINPackageCacheID_" + packageId))
			{
				//Check if this is a [internal] package
				var packageCacheId = _bundle.Engine.StringVariables["SELVILINPackageCacheID_" + packageId];
				if (String.Compare(packageCacheId, "[internal]") == 0)
				{
					return packageCacheId;
				}

				//Lookup the package's cache location at the bootstrapper level
				packagePath = Path.Combine(StartupPath, "data");
				packagePath = Path.Combine(packagePath, _bundle.Engine.StringVariables["SELVILINPackageFile_" + packageId]);
				if (File.Exists(packagePath))
				{
					return packagePath;
				}
			}

			//Last-ditch effort, check the original source path if defined (burn doesn't set it on the first run from cache)
			if (_bundle.Engine.StringVariables.Contains("WixBundleLastUsedSource"))
			{
				//Lookup the package's cache location on the disk
				packagePath = Path.Combine(Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleLastUsedSource"]), "data");
				packagePath = Path.Combine(packagePath, _bundle.Engine.StringVariables["SELVILINPackageFile_" + packageId]);
				if (File.Exists(packagePath))
				{
					return packagePath;
				}
			}
			else if (_bundle.Engine.StringVariables.Contains("WixBundleOriginalSource"))
			{
				//Lookup the package's cache location on the disk
				packagePath = Path.Combine(Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleOriginalSource"]), "data");
				packagePath = Path.Combine(packagePath, _bundle.Engine.StringVariables["SELVILINPackageFile_" + packageId]);
				if (File.Exists(packagePath))
				{
					return packagePath;
				}
			}

			// Null means no candidate file exists; it does not mean the package is unknown.
			return null;
		}

        /// <summary>
        /// Gets the local path to the License.rtf file in either the requested locale or en-us.
        /// </summary>
        /// <value>The path to the License.rtf file.</value>
        public string EulaPath
        {
            get
            {
                // For example, locale "de-de" gives <ModulePath>\EULA\de-de\License.rtf.
                string locale = WxlLocalization.LocaleId;

                string eulaPath = Path.Combine(ModulePath, "EULA");
                eulaPath = Path.Combine(eulaPath, locale);
                eulaPath = Path.Combine(eulaPath, "License.rtf");

                if (File.Exists(eulaPath))
                {
                    return eulaPath;
                }

                // Legacy eula path
                eulaPath = Path.Combine(ModulePath, @"EULA\en-us\License.rtf");
                if (File.Exists(eulaPath))
                {
                    return eulaPath;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Gets the path to the documentation folder.
        /// </summary>
        /// <value>The path to the documentation directory.</value>
        public string DocumentationPath
        {
            get
            {
				//Note: This path currently assumes you have it stored on the source disk or in source control
				string startupPath = null;

				//Use the runtime source path if we launched the setup
				if (_bundle.Engine.StringVariables.Contains("WixBundleLastUsedSource"))
				{
					startupPath = Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleLastUsedSource"]);
				}
				else if (_bundle.Engine.StringVariables.Contains("WixBundleOriginalSource"))
				{
					startupPath = Path.GetDirectoryName(_bundle.Engine.StringVariables["WixBundleOriginalSource"]);
				}

				//No source path is known if we didn't launch the setup
				if (startupPath == null)
				{
					return null;
				}

				// The path goes two folders up from the source folder. For example, a source of
				// D:\Builds\1.0\Setup\setup.exe gives D:\Builds\Docs.
				string docPath = Path.Combine(startupPath, @"..");
				docPath = Path.Combine(docPath, @"..");
				docPath = Path.Combine(docPath, @"Docs");
				// GetFullPath collapses the ".." segments, so callers receive a normalized path.
				String fullPath = Path.GetFullPath(docPath);

				// Null is returned unless the folder itself exists; the files inside it are
				// checked by the getters that follow.
				if (Directory.Exists(fullPath))
				{
					return fullPath;
				}

                return null;
            }
        }


        /// <summary>
        /// Gets the path to the Release Notes file.
        /// </summary>
        /// <value>The path to the Release Notes file.</value>
        public string ReleaseNotesPath
        {
            get
            {
                string documentationPath = DocumentationPath;
                if (documentationPath == null)
                {
                    return null;
                }

                string relNotesPath = Path.Combine(documentationPath, "relnotes.htm");
                if (File.Exists(relNotesPath))
                {
                    return relNotesPath;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the path to the User's Guide file.
        /// </summary>
        /// <value>The path to the User's Guide file.</value>
        public string UserGuidePath
        {
            get
            {
                string documentationPath = this.DocumentationPath;
                if (documentationPath == null)
                {
                    return null;
                }

                // All environments are english so always use that locale
                // but we need a hook for legacy installers that had LangageCulture.config
                string legacyTLcid = WxlLocalization.LookupLegacyTLcid(null);
                // When no legacy language code is found, the English user guide folder "ENU" is
                // used.
                if (legacyTLcid == null) 
                {
                    legacyTLcid = "ENU";
                }
                // For example, <Docs>\ENU\index.htm.
                string userGuideDir = Path.Combine(documentationPath, legacyTLcid);

                string userGuidePath = Path.Combine(userGuideDir, "index.htm");
                if (File.Exists(userGuidePath))
                {
                    return userGuidePath;
                }

                return null;
            }
        }
    }
}
