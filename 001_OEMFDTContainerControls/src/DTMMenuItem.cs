using System.Globalization;
using System.Windows.Forms;
using Fdt.Dtm.Functions;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Menu item of a DTM function menu built by DTMFunctionMenuCtrl. Besides the caption it keeps
    /// the application id from the menu template (or of the standard function), the DTM function
    /// it runs and its help text. Every item of such a menu, separators included, is a DTMMenuItem.
    /// </summary>
    public class DTMMenuItem : MenuItem
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="applId">
        /// Application id: the template's appID ("fdtConfiguration"), the name of a standard
        /// function, or empty for a plain DTM function.
        /// </param>
        /// <param name="caption">Menu text; "-" makes a separator.</param>
        /// <param name="help">Help text (function descriptor or template tooltip).</param>
        public DTMMenuItem(string applId, string caption, string help)
            : base(caption)
        {
            ApplID = applId ?? string.Empty;
            Help = help;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Application id given to the constructor; never null.
        /// </summary>
        public string ApplID { get; private set; }

        /// <summary>
        /// DTM function run when the item is clicked; null for template entries no function was
        /// attached to (submenus, separators, unused standard functions).
        /// </summary>
        public FunctionItem FunctionItem { get; set; }

        /// <summary>
        /// Help text, replaced by the standard function template's help when one matches ApplID.
        /// </summary>
        public string Help { get; set; }

        /// <summary>
        /// True once a template item has taken over the state of a DTM function, so a later
        /// function with the same id does not overwrite it.
        /// </summary>
        public bool AlreadySet { get; set; }

        /// <summary>
        /// True for items the template declares as SubMenu; their enabled state follows their
        /// children.
        /// </summary>
        public bool TemplateSubmenu { get; set; }

        /// <summary>
        /// Identifier of the function behind the item where it is not an application id, e.g. the
        /// path or URL of a document function.
        /// </summary>
        public string FunctionID { get; set; }

        /// <summary>
        /// Name the item is found by (DTMFunctionMenuCtrl.FindMenuItem): the application id when
        /// there is one, else the function id (document path/URL), else the id of the executable
        /// function, else the caption.
        /// </summary>
        public string UniqueName
        {
            get
            {
                if (!string.IsNullOrEmpty(ApplID))
                {
                    return ApplID;
                }

                if (!string.IsNullOrEmpty(FunctionID))
                {
                    return FunctionID;
                }

                var executable = FunctionItem as ExecutableFunction;
                if (executable != null)
                {
                    return executable.FunctionId.ToString(CultureInfo.InvariantCulture);
                }

                return Text;
            }
        }
        #endregion

        #region MenuItem overrides

        /// <summary>
        /// Clones the item as a DTMMenuItem, so menus merged from a function menu (MergeMenu clones
        /// every item) keep their application id and function; the click handlers only react to
        /// DTMMenuItem senders.
        /// </summary>
        public override MenuItem CloneMenu()
        {
            var clone = new DTMMenuItem(ApplID, Text, Help)
            {
                FunctionItem = FunctionItem,
                AlreadySet = AlreadySet,
                TemplateSubmenu = TemplateSubmenu,
                FunctionID = FunctionID
            };
            // Copies the remaining state, the event handlers and (through their own CloneMenu)
            // the sub items.
            clone.CloneMenu(this);
            return clone;
        }
        #endregion
    }
}
