namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// One entry of the StandardFunctionNames list of a menu template (a
    /// <c>&lt;Data appID="…" caption="…" help="…"/&gt;</c> element). DTMFunctionMenuCtrl gives a
    /// menu item whose ApplID equals Id this caption and help text.
    /// </summary>
    public class DtmStandardFunctionTemplate
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Application id of the standard function, e.g. "fdtConfiguration".</param>
        /// <param name="caption">Menu caption shown for the function.</param>
        /// <param name="help">Help text (or help topic) of the function.</param>
        public DtmStandardFunctionTemplate(string id, string caption, string help)
        {
            Id = id;
            Caption = caption;
            Help = help;
        }

        /// <summary>
        /// Application id, compared with DTMMenuItem.ApplID as it is (case-sensitive).
        /// </summary>
        public string Id { get; private set; }

        public string Caption { get; private set; }

        public string Help { get; private set; }
    }
}
