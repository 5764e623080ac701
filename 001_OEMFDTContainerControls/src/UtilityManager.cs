using System.Windows.Forms;
using System;
using System.IO;
using System.Resources;
using System.Reflection;

namespace OEMFDTContainer.Controls
{
    /// <summary> 
    /// Provides services to the produckt packager to initialise controls with contextal help.
    /// </summary>
    public class UtilityManager
    {
        /// <summary>
        /// An empty help file name fails File.Exists, so no help is available until SetHelpData is
        /// called.
        /// </summary>
        static UtilityManager()
        {
            _stringTable = null;
            _helpMapper = null;
            _helpFile = "";
        }

        #region SetHelpData

        /// <summary>
        /// Set contextual help data
        /// </summary>
        /// <param name="helpFile">HTML file containing contextal help data</param>
        /// <param name="helpMap">Object containing key & context ID mapping data.</param>
        public static void SetHelpData(
                               string helpFile,
                               IHelpContextMap helpMap
        )
        {
            //set up mapping to context ID (and help file)
            _helpFile = helpFile;
            // Stored unchecked; a null map or a missing file just makes every lookup report no
            // help.
            _helpMapper = helpMap;
        }
        #endregion // SetHelpData

        #region IsHelpAvailableForControl
        /// <summary>
        /// Used to determine whether or not a particular control has associated help (accessed via the 'Help' button
        /// on the control - if the help page has also been designated as part of the product (via the Product Editor).
        /// </summary>
        /// <param name="controlRequiringHelp">The control for which the state of the help availability is being checked</param>
        /// <returns>true is help is available otherwise false</returns>
        public static bool IsHelpAvailableForControl(
                               Control controlRequiringHelp
        )
        {
            if (controlRequiringHelp == null)
            {
                throw new ArgumentNullException("controlRequiringHelp");
            }

            string helpFile = string.Empty;
            string contextID = string.Empty;

            //look up control's name use to lookup context ID value
            return GetHelpData(controlRequiringHelp.Name, ref helpFile, ref contextID);
        }

        #endregion // IsHelpAvailableForControl

        #region ShowHelp
        /// <summary>
        /// Shows the help for the given control - note that it is the responsibility
        /// of the calling controil to check that it has HTML associated with it as
        /// designated by the Product Editor tool.
        /// This function will only show the specified help topic if it is was defined
        /// in the given HTML file which, is the 'contextual help' information that
        /// comes from the Product Editor tool.
        /// </summary>
        /// <param name="helpSubjectType">Identifier of Help Topic to display - is matched against Help View elements in the mapper file.</param>
        public static void ShowHelp(
                               string helpSubjectType
        )
        {
            string helpFile = string.Empty;
            string contextID = string.Empty;

            //look up control's name use to lookup context ID value
            GetHelpData(helpSubjectType, ref helpFile, ref contextID);

            //pass winform Form as parent throughout Show Help
            Control parentControl = new Form();
            Help.ShowHelp(parentControl, helpFile, HelpNavigator.Topic, contextID);
        }
        #endregion // ShowHelp

        #region PostToUiThread
        /// <summary>
        /// Posts a call to the control's UI thread; dropped when the control is already gone.
        /// </summary>
        internal static void PostToUiThread(Control control, Delegate method, params object[] args)
        {
            if (control.IsDisposed || !control.IsHandleCreated)
            {
                return;
            }

            try
            {
                control.BeginInvoke(method, args);
            }
            catch (InvalidOperationException)
            {
                // The handle was destroyed between the check and the call: nothing left to do.
            }
        }
        #endregion // PostToUiThread

        #region LoadString
        /// <summary>
        /// Loads a localised string from the control's resource file
        /// </summary>
        /// <param name="resId">The resource being requested.</param>
        /// <returns>The localised string, or null if not found.</returns>
        public static string LoadString(string resId)
        {
            // Created on first use and reused for every later lookup.
            if (_stringTable == null)
            {
                _stringTable = new ResourceManager
                (
                    "OEMFDTContainer.Controls.Resources.VisualControls",
                        Assembly.GetExecutingAssembly()
                );
            }

            // Returns null when the key is missing.
            return _stringTable.GetString(resId);
        }
        #endregion // LoadString

        #region LogEntryPointError

        /// <summary>
        /// Handles the logging of a display (i.e. the catching of an exception raised 
        /// to a GUI output.
        /// It is important to note this is an entry critical section
        /// </summary>
        /// <param name="except">The exception thrown.</param>
        /// <param name="owner">The window into which the exceptions are displayed.</param>
        public static void LogEntryPointError(
                                           Exception except,
                                           IWin32Window owner)
        {
            // Every dialog event handler sends caught exceptions here, so they are reported rather
            // than propagated to the parent window.
            ExceptionDialog.Show(except, owner);
        }
        #endregion // LogEntryPointError

        #region CheckForNullParameter

        /// <summary>
        /// Checks that the parameter is not null, throwing an Argument null exception if it is.
        /// </summary>
        /// <param name="param">The parameter being checked.</param>
        /// <param name="paramName">The name of the parameter to use in the exception if thrown</param>
        public static void CheckForNullParameter(
                                                    object param,
                                                    string paramName
                                                )
        {
            if (param == null)
            {
                throw new System.ArgumentNullException(paramName);
            }
        }
        #endregion // CheckForNullParameter

        #region Private Members
        protected static IHelpContextMap _helpMapper;
        protected static string _helpFile;
        protected static ResourceManager _stringTable;

        #region Private Methods

        /// <summary>
        /// Gets the contextID for the given item (string value).
        /// </summary>
        /// <param name="helpSubjectType">The subject for which the context ID is being requested.</param>
        /// <param name="helpFile">(ref) the path to the HTML help file</param>
        /// <param name="helpContextId">(ref) the context ID (i.e. the help within the HTML file).</param>
        /// <returns>True if context ID identified otherwise false</returns>
        private static bool GetHelpData(
                               string helpSubjectType,
                               ref string helpFile,
                               ref string helpContextId
        )
        {
            // Help counts as available only when a mapper is set and the help file exists. Both
            // are checked on every call, so removing the file later turns help off.
            if (_helpMapper != null && File.Exists(_helpFile) == true)
            {
                string newContextId = _helpMapper.GetContextId(helpSubjectType);
                // A null or empty context id counts as no help.
                if (newContextId != null && newContextId.Length > 0)
                {
                    helpFile = _helpFile;
                    helpContextId = newContextId;

                    return true;
                }
            }

            return false;
        }

        #endregion

        #endregion
    }
}
