using System;
using System.Collections.Generic;
using System.Reflection;

namespace Intel.SELVILIN.Bootstrapper.UX.Models
{
    /// <summary>
    /// Dynamically loads a library (DLL) by path or alias and
    /// calls methods in it by name.
    /// </summary>
    class DynamicObject
    {
        #region Static Members
        /// <summary>Aliases for each loaded library.</summary>
        private static Dictionary<String, String> aliases =
            new Dictionary<String, String>(); // (alias, libraryPath)
        /// <summary>All dynamically loaded libraries added to date.</summary>
        private static Dictionary<String, Assembly> libraries =
            new Dictionary<String, Assembly>(); // (libraryPath, [Assembly])

        /// <summary>
        /// A function that finds or attempts to load a library.
        /// </summary>
        /// <param name="libraryNameOrAlias"></param>
        /// <returns></returns>
        private static Assembly GetLibrary(String libraryNameOrAlias)
        {
            // Returns null only when the name is known but maps to nothing loadable; an unknown
            // name goes to LoadFrom, which throws if the file is missing.
            Assembly foundAssembly = null;

            // If a library isn't known by path or alias, load it now.
            if (!libraries.ContainsKey(libraryNameOrAlias) && !aliases.ContainsKey(libraryNameOrAlias))
            {
                foundAssembly = System.Reflection.Assembly.LoadFrom(libraryNameOrAlias);
                // The cache key is the string exactly as passed, so two spellings of the same path
                // load and cache the assembly twice.
                libraries.Add(libraryNameOrAlias, foundAssembly);
            }
            // Else, we can get the library.
            else
            {
                String oldKey = libraryNameOrAlias;

                // First check keys for alias first because a user may have loaded two libraries
                // and one is name CustomActions.dll another alias?CustomActions.dll.  In this case,
                // we need to favor alias lookup over full library path. This scenario probably won't
                // occur, but this code will handle it appropriately.
                if (aliases.ContainsKey(libraryNameOrAlias))
                    libraryNameOrAlias = aliases[libraryNameOrAlias];

                if (libraries.ContainsKey(libraryNameOrAlias))
                {
                    // A stored library may be null; in that case, attempt load here.
                    if (libraries[libraryNameOrAlias] == null)
                        libraries[libraryNameOrAlias] = System.Reflection.Assembly.LoadFrom(libraryNameOrAlias);
                    foundAssembly = libraries[libraryNameOrAlias];
                }
                else if (libraries.ContainsKey(oldKey))
                    foundAssembly = libraries[oldKey];
            }

            return foundAssembly;
        } // End of method: GetLibrary

        /// <summary>
        /// This method can be used instead of the constructor's parameterization
        /// if many calls to the class are going to be made. It can help with performance.
        /// </summary>
        /// <param name="libraryPath">File path to the library to load.</param>
        /// <param name="alias">Alias to reference the library by.</param>
        public static void LoadLibrary(String libraryPath, String alias = null)
        {
            if (libraryPath == null)
                throw new ArgumentNullException("libraryPath");

            // An alias may be registered again for the same path (ordinal, case-sensitive compare)
            // but never for a different path.
            if (!String.IsNullOrEmpty(alias) && aliases.ContainsKey(alias) &&
                    String.Compare(aliases[alias], libraryPath, false) != 0)
            {
                throw new ArgumentException("The alias '" + alias + "' is already in use by a different library!", "alias");
            }

            // Load the library (if it doesn't already exist).
            if (!libraries.ContainsKey(libraryPath))
            {
                Assembly library = System.Reflection.Assembly.LoadFrom(libraryPath);
                libraries.Add(libraryPath, library);
            }

            // Map the alias (if provided) to the library (file path, not the Assembly);
            if (!String.IsNullOrEmpty(alias) && !aliases.ContainsKey(alias))
            {
                // The alias maps to the path string, and GetLibrary resolves it back through the
                // libraries dictionary.
                aliases.Add(alias, libraryPath);
            }
        }

        /// <summary>
        /// A static method that allows the caller to "Call" a method in a specified
        /// named library (e.g. CustomActions.dll).
        /// </summary>
        /// <param name="libraryPathOrAlias">The full path and file name to the library.</param>
        /// <param name="className">The name of the class in the library to search for the static method in.</param>
        /// <param name="staticMethod">The name of the public static method to call in the class object (with className) in the library.</param>
        /// <param name="parameters">Parameters for the staticMethod.</param>
        /// <returns>An object that can be cast to the return type of the static method.</returns>
        public static Object Call(String libraryPathOrAlias, String className, String staticMethod, Object[] parameters = null)
        {
            //******************************************************
            // Check for bad function parameters
            //******************************************************
            if (String.IsNullOrEmpty(libraryPathOrAlias))
                throw new ArgumentException("String cannot be null or empty", "libraryPathOrAlias");
            if (String.IsNullOrEmpty(className))
                throw new ArgumentException("String cannot be null or empty", "className");
            if (String.IsNullOrEmpty(staticMethod))
                throw new ArgumentException("String cannot be null or empty", "staticMethod");

            Object returnVal = null;

            // Declare other variables.
            Assembly lib = null;
            Type type = null;
            MethodInfo mInfo = null;

            // Load the library or get a local reference if it exists in the search dictionary.
            lib = GetLibrary(libraryPathOrAlias);

            if (lib != null)
            {
                // className must be the namespace-qualified type name; a class that is not found
                // returns null rather than throwing.
                type = lib.GetType(className);

                if (type != null)
                {
                    mInfo = type.GetMethod(staticMethod,
                            BindingFlags.Static | BindingFlags.Public);

                    // Only public static methods are found; a missing method returns null, the
                    // same result as a method that returns null.
                    if (mInfo != null && mInfo.IsStatic)
                        returnVal = mInfo.Invoke(null, parameters);
                }
            }

            return returnVal;
        }
        #endregion

        #region Instance Members

        #region Privates
        /// <summary>A local instance to the custom actions library.</summary>
        private Assembly library;
        /// <summary>A local reference to the class type referenced in the constructor.</summary>
        private Type type;
        /// <summary>An instantiated object of 'type'</summary>
        private Object instance;
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor for this class accepts the path/filename to a library (DLL) as well as
        /// the class name inside it to use.
        /// </summary>
        /// <param name="libraryPathOrAlias">Full file path to a library (e.g. "c:\X.dll") or its alias.</param>
        /// <param name="className">Class name inside the library to bind to.</param>
        public DynamicObject(String libraryPathOrAlias, String className)
        {
            //******************************************************
            // Check for bad function parameters
            //******************************************************
            if (String.IsNullOrEmpty(libraryPathOrAlias))
                throw new ArgumentException("String cannot be null or empty", "libraryPathOrAlias");
            if (String.IsNullOrEmpty(className))
                throw new ArgumentException("String cannot be null or empty", "className");

            // Reset private members.
            InitMembers();

            // Any load or construction failure leaves the object with null members, so later Call
            // invocations return null instead of throwing.
            try
            {
                library = GetLibrary(libraryPathOrAlias);

                // System.IO.FileNotFoundException would occur here on failure
                if (library != null)
                {
                    type = library.GetType(className);

                    // If the library was loaded, attempt to find the class type and instantiate it.
                    if (type != null)
                    {
                        // The class needs a public parameterless constructor; otherwise the
                        // exception is swallowed above.
                        instance = System.Activator.CreateInstance(type);
                    }
                }
            }
            catch
            { /* ignore the exception */ }

        } // End of Constructor Implementation
        #endregion

        #region Method Calls
        /// <summary>
        /// This method is just a convenience function that calls methods on an existing
        /// instance of the class you specify to this class.
        /// 
        /// Note: This method will not work if the constructor has not specified an assembly AND classname
        /// to instantiate. Specifying a method along without loading the constructor's parameters
        /// will result in a null value because 'instance' and 'type' not be initialized.
        /// </summary>
        /// <param name="method">The public method name to invoke on the instantiated 'type'.</param>
        /// <param name="parameters">Method parameters to send to the method to invoke.</param>
        /// <returns></returns>
        public Object Call(String method, Object[] parameters = null)
        {
            Object returnVal = null;
            if (instance != null && type != null)
            {
                // GetMethod by name alone throws AmbiguousMatchException when the method is
                // overloaded.
                MethodInfo method2Invoke = type.GetMethod(method);

                if (method2Invoke != null)
                {
                    returnVal = method2Invoke.Invoke(instance, parameters);
                }
            }

            return returnVal;
        } // End of 'Call' Implementation

        #endregion

        #region Private's

        /// <summary>
        /// A private (hidden) reset method to reset all the class members to a default value.
        /// </summary>
        private void InitMembers() { library = null; type = null; instance = null; }
        #endregion
        #endregion
    } // End of class: DynamicObject
} // End of namespace
