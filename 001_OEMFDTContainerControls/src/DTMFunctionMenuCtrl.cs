namespace OEMFDTContainer.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    using OEMFDTContainer.Runtime;

    public class DTMFunctionMenuCtrl : UserControl
    {
        #region "Constant Definition"
        
        private const String StandardMenu = "StandardMenu";
        private const String Separator = "Separator";
        private const String SubMenu = "SubMenu";
        private const String DTMFunctions = "DTMFunctions";

        private const String ApplIdForFdtConfiguration = "fdtConfiguration";
        #endregion

        #region "Component Designer"
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "DTMFunctionMenuCtrl";
            this.Size = new System.Drawing.Size(72, 64);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (_menu != null)
                {
                    _menu.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region "Fields"

        ArrayList _stdNameList = new ArrayList();
        ContextMenu _menu;
        DTMMenuItem _additionalCommandBranch = null;
        static System.Resources.ResourceManager _resourceManager = null;
        #endregion

        #region "Constructor"

        public DTMFunctionMenuCtrl()
        {
            InitializeComponent();
        }
        #endregion

        #region "Events"
        public delegate void DTMFunctionMenuClickedEventHandler(Object sender, DTMFunctionMenuClickedEventArgs e);
        public event DTMFunctionMenuClickedEventHandler DTMContextFunctionMenuClicked;
        #endregion

        #region "Properties"
        public virtual ContextMenu DTMFunctionMenu
        {
            get
            {
                return _menu;
            }
        }
        #endregion

        #region "Operation"
        /// <summary>
        /// Load Menu Template
        /// </summary>
        /// <param name="xmlMenuTemplate">XML Menu Template</param>
        /// <remarks>
        /// </remarks>
        public virtual void LoadMenuTemplate(String xmlMenuTemplate)
        {
            _xmlTemplate = xmlMenuTemplate;
        }

        /// <summary>
        /// Build Menu
        /// </summary>
        /// <param name="functionProxy">Function Proxy (either DTM Proxy or HHT Proxy)</param>
        /// <returns>Context Menu</returns>
        /// <remarks>
        /// </remarks>
        public virtual ContextMenu BuildMenu(IProxyBaseFunctions functionProxy)
        {
            try
            {
                this.GenerateMenu(functionProxy);
                this.DTMFunctionMenu.Disposed += MenuDisposed;

                return this.DTMFunctionMenu;
            }
            catch (Exception ex)
            {
                throw new Exception(this.GetResString("DTMFunctionMenuCtrl001"), ex);
            }
        }

        /// <summary>
        /// Display Context menu
        /// </summary>
        /// <param name="parent">Parent element</param>
        /// <param name="posX">Display position X</param>
        /// <param name="posY">Display position Y</param>
        /// <remarks>
        /// </remarks>
        public virtual void DisplayContext(Control parent, Int32 posX, Int32 posY)
        {
            if (this.DTMFunctionMenu == null)
            {
                return;
            }

            this.DTMFunctionMenu.Show(parent, new System.Drawing.Point(posX, posY));
        }

        /// <summary>
        /// Find menu item
        /// </summary>
        /// <param name="id">MenuItem.Name to find</param>
        /// <returns>Null if not found</returns>
        /// <remarks>
        /// </remarks>
        public virtual MenuItem FindMenuItem(String id)
        {
            return this.FindMenuItem(id, this._menu);
        }

        /// <summary> 
        /// Find standard function
        /// </summary>
        /// <param name="collection">Menu collection (non-recursive)</param>
        /// <param name="applId">Appl Id to find (prefix "fdt" if omitted)</param>
        /// <returns>Null if not found</returns>
        /// <remarks>
        /// </remarks>
        private static DTMMenuItem FindStandardFunction(Menu.MenuItemCollection collection, String applId)
        {
            if (applId == String.Empty)
            {
                return null;
            }

            foreach (DTMMenuItem menuItem in collection)
            {
                // Add applId prefix if we were looking for a standard function (Should not hurt if
                // fdt was legitimately absent)
                var menuItemApplId = menuItem.ApplID;
                if ((!applId.StartsWith("fdt")) && (menuItem.ApplID.Length > 3))
                {
                    menuItemApplId = menuItem.ApplID.Substring(3); // Prefix "fdt"
                }

                if (String.Compare(menuItemApplId, applId, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return menuItem;
                }

                var menu = FindStandardFunction(menuItem.MenuItems, applId);
                if (menu != null)
                {
                    return menu;
                }
            }

            return null;
        }

        /// <summary>
        /// Handle Menu Disposed event to avoid loop when disposing menu itself
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Ignored</param>
        /// <remarks>
        /// Do not call Dispose(_menu) since the underlying menuItem.Dispose() function will call us again (once disposed).
        /// </remarks>
        private void MenuDisposed(Object sender, EventArgs e)
        {
            this._menu = null; // Must be done first to avoid a recursive loop
            this.Dispose(true); // Only to detach other events.
        }

        /// <summary>
        /// Menu click handler
        /// </summary>
        /// <param name="sender">Clicked menu</param>
        /// <param name="e">Event argument</param>
        /// <remarks>
        /// </remarks>
        private void ItemClick(Object sender, EventArgs e)
        { // werden alle externen EventHandler/DTM-Manager informiert
            if (sender.GetType() != typeof(DTMMenuItem))
            {
                return;  // was nicht passieren sollte!!!
            }

            var selected = (DTMMenuItem)sender;
            var eventArgument = new DTMFunctionMenuClickedEventArgs(selected.ApplID, selected.FunctionItem, selected.Help, null);
            if (this.DTMContextFunctionMenuClicked != null)
            {
                this.DTMContextFunctionMenuClicked(this, eventArgument);
            }
        }

        /// <summary>
        /// Find menu item
        /// </summary>
        /// <param name="id">MenuItem.Name to find</param>
        /// <param name="menu">menu</param>
        /// <returns>Null if not found</returns>
        /// <remarks>
        /// </remarks>
        private MenuItem FindMenuItem(String id, Menu menu)
        {
            var item = menu as DTMMenuItem;
            if ((item != null) && (item.UniqueName == id))
            {
                return item;
            }

            foreach (MenuItem menuItem in menu.MenuItems)
            {
                var result = this.FindMenuItem(id, menuItem);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Generate menu (internal)
        /// </summary>
        /// <param name="functionProxy">Function Proxy</param>
        /// <remarks>
        /// </remarks>
        private void GenerateMenu(IProxyBaseFunctions functionProxy)
        {
            this._menu = new ContextMenu();

            if (functionProxy.DTMFunctions != null)
            {
                this.GenerateTemplateMenu();
                this.InsertFunctions(this._menu, functionProxy.DTMFunctions, true);
                this.ReplaceTempAppEntries(this._menu);
                this.RemoveUnnecessarySubmenus(this._menu);
                this.RemoveUnnecessarySeparators(this._menu);
            }
        }

        private string _xmlTemplate;

        void GenerateTemplateMenu()
        {
            this._additionalCommandBranch = null;
            this._stdNameList = new ArrayList();


            if (string.IsNullOrEmpty(this._xmlTemplate))
            { // Check if any XML is available for template creation...
                return;
            }

            var xmldoc = new XmlDocument();
            using (TextReader tr = new StringReader(this._xmlTemplate))
            {
                using (var reader = new XmlTextReader(tr) { DtdProcessing = DtdProcessing.Ignore })
                {
                    xmldoc.Load(reader);
                }
            }

            XmlNode nodeRoot = xmldoc.SelectSingleNode("Main");

            if (nodeRoot == null)
            {
                return;// "Main not found";
            }

            XmlNode nodeTemp = nodeRoot.SelectSingleNode("StandardFunctionNames");
            if (nodeTemp == null)
            {
                return;// "StandardFunctionNames not found";
            }

            XmlNodeList dataList = nodeTemp.SelectNodes("Data");
            // List of Standard Functions with captions...
            if (dataList == null)
            {
                return; // "StandardFunctionNames Data element not found";
            }
            foreach (var item in dataList)
            {
                if (item.GetType() != typeof(XmlElement))
                {
                    continue;
                }

                var elem = (XmlElement)item;
                String applId = String.Empty;
                String caption = String.Empty;
                String help = String.Empty;

                XmlAttribute att;
                att = elem.GetAttributeNode("appID");
                if (att != null) { applId = att.Value; }

                if (applId.Length == 0) { continue; } // missing Option

                att = elem.GetAttributeNode("caption");
                if (att != null) { caption = att.Value; }

                att = elem.GetAttributeNode("help");
                if (att != null) { help = att.Value; }

                var std = new DtmStandardFunctionTemplate(applId, caption, help);
                this._stdNameList.Add(std);
            }

            nodeTemp = nodeRoot.SelectSingleNode("MenuTemplate");
            if (nodeTemp == null)
            {
                return; // "MenuTemplate not found";
            }

            foreach (var xmlElm in nodeTemp.ChildNodes.Cast<XmlNode>().Where(node => node.GetType() == typeof(XmlElement)).Cast<XmlElement>())
            {
                InsertTemplateElement(xmlElm, this._menu);
            }
        }

        /// <summary>
        /// Assemble the Menu by Functions
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="funcs">Function</param>
        /// <param name="top">Top?</param>
        /// <remarks>
        /// </remarks>
        private void InsertFunctions(Menu parent, Fdt.Dtm.Functions.FunctionInfo funcs, Boolean top)
        {
           
            var tmpMenu = top ? parent : MakeOrUseMenuItem(parent, funcs.DefaultFunctionId, funcs.FunctionItems); 

            if (funcs.FunctionItems != null)
            {
                this.InsertDataFunctions(tmpMenu,  funcs.FunctionItems);
            }
        }

        DTMMenuItem MakeOrUseMenuItem(Menu currentBranch, int? defaultFunctionId, Fdt.FdtList<Fdt.Dtm.Functions.FunctionItem> functionItems)
        {  // Insert a new MenuEntry or use existing

            var applId = defaultFunctionId.HasValue ? defaultFunctionId.Value : this.GetFirstAvailableApplicationId(functionItems);

            DTMMenuItem menuItem = FindStandardFunction(applId); // See if a template exists....
      
            var functionItem = this.GetFunctionItemByFunctionId(applId, functionItems);
            if (menuItem != null)
            { // We already got this one from template
                if (!menuItem.AlreadySet)
                {
                    menuItem.FunctionItem = functionItem;
                    this.SetStatus(menuItem, functionItem);
                }
                menuItem.AlreadySet = true;
                return menuItem;
            }

            if (applId > -1)
            {
                menuItem = new DTMMenuItem("0", "-", string.Empty);
            }
            else
            {
                var caption = string.IsNullOrEmpty(functionItem.Label) ? 
                                    "### Empty Label In Function Item" : functionItem.Label;
                menuItem = new DTMMenuItem(applId.ToString(CultureInfo.InvariantCulture), caption, functionItem.Descriptor) { FunctionItem = functionItem };
                this.SetStatus(menuItem, functionItem);
                menuItem.Click += this.ItemClick;
            }
            // Other functions should be added to [Additional Command] (if any)
            if (currentBranch.GetType() != typeof(DTMMenuItem))
            {
                var additionalCmdMenu = this.GetAdditionalCommandsMenuItem();
                if (additionalCmdMenu != null)
                {
                    currentBranch = additionalCmdMenu;
                }
            }
            
                currentBranch.MenuItems.Add(menuItem);
            return menuItem;
        }
       
        int GetFirstAvailableApplicationId(Fdt.FdtList<Fdt.Dtm.Functions.FunctionItem> functionItems)
        {
            int applicationId = -1;

            foreach (var f in functionItems)
            {
                if (f is Fdt.Dtm.Functions.ExecutableFunction)
                {
                    var func = (f as Fdt.Dtm.Functions.ExecutableFunction);
                    if (func.ApplicationId != null)
                    {
                        foreach (var item in Enum.GetValues(typeof(Fdt.ApplicationId)))
                        {
                            if (string.Compare(func.ApplicationId.Value.ToString(), Enum.GetName(typeof(Fdt.ApplicationId), item), StringComparison.Ordinal) == 0)
                            {
                                applicationId = Convert.ToInt32(item, CultureInfo.InvariantCulture);
                            }
                        }
                        break;
                    }
                }
            }

            return applicationId;
        }

        Fdt.Dtm.Functions.ExecutableFunction GetFunctionItemByFunctionId(int functionId, Fdt.FdtList<Fdt.Dtm.Functions.FunctionItem> functionItems)
        {
            Fdt.Dtm.Functions.ExecutableFunction result = null;

            foreach (var f in functionItems)
            {
                if (f is Fdt.Dtm.Functions.ExecutableFunction)
                {
                    var func = (f as Fdt.Dtm.Functions.ExecutableFunction);
                    if (func.FunctionId == functionId)
                    {
                        result = func;
                        break;
                    }
                }
            }

            return result;
        }

        DTMMenuItem FindStandardFunction(string applId)
        {
            return FindStandardFunction(_menu.MenuItems, applId);
        }
        DTMMenuItem FindStandardFunction(int defaultFunctionId)
        {
            return FindStandardFunction(_menu.MenuItems, defaultFunctionId.ToString(CultureInfo.InvariantCulture));
        }
        DTMMenuItem GetAdditionalCommandsMenuItem()
        { // Do we have an additional command branch...
            return this._additionalCommandBranch;
        }

        DTMMenuItem MakeOrUseMenuItem(Menu currentBranch, string appId, string caption, string tooltip)
        {  // Insert a new MenuEntry or use existing
            DTMMenuItem menuItem = FindStandardFunction(appId); // See if a template exists....
            if (menuItem == null)
            { // No
                menuItem = new DTMMenuItem(appId, caption, tooltip);
                menuItem.Click += this.ItemClick;
                currentBranch.MenuItems.Add(menuItem);
            }
            else
            { // Yes, We already got this one from template
                menuItem.AlreadySet = false; // Ensure we update from incoming CommChannelData
            }
            return menuItem;
        }

        DTMMenuItem MakeOrUseMenuItem(Menu currentBranch, string appId, Fdt.Dtm.Functions.FunctionItem functionItem)
        {  // Insert a new MenuEntry or use existing
            DTMMenuItem menuItem = FindStandardFunction(appId); // See if a template exists....
            if (menuItem == null)
            { // No
                //If appId is neither null nor empty, it's a standardfunction so we need to use it to show menu name
                string caption = string.IsNullOrEmpty(functionItem.Label) && string.IsNullOrEmpty(appId) ? "### Empty Label In Function Item" : functionItem.Label;
                caption = !string.IsNullOrEmpty(appId)? appId : caption;
                string descriptor = !string.IsNullOrEmpty(appId) ? appId : functionItem.Descriptor;
                menuItem = new DTMMenuItem(appId, caption, descriptor) { FunctionItem = functionItem };
                menuItem.Click += this.ItemClick;
                currentBranch.MenuItems.Add(menuItem);
            }
            else
            {// Yes, We already got this one from template
                menuItem.FunctionItem = functionItem;
                menuItem.AlreadySet = false; // Ensure we update from incoming CommChannelData
            }
            return menuItem;
        }
        
        void InsertTemplateElement(XmlElement xmlElm, Menu menu)
        {
            switch (xmlElm.Name)
            {
                case StandardMenu:
                    {
                        String applId  = String.Empty; ;
                        XmlAttribute att  = xmlElm.GetAttributeNode("appID");
                        if (att != null)
                        { applId = att.Value; }
                        MakeOrUseMenuItem(menu, applId, applId, applId);
                        break;
                    }
                case Separator:
                    {
                        String applId = String.Empty;
                        XmlAttribute att = xmlElm.GetAttributeNode("appID");
                        if (att != null)
                        { applId = att.Value; }

                        menu.MenuItems.Add(new DTMMenuItem(applId, "-", string.Empty));
                        break;
                    }
                case SubMenu:
                    {
                        String caption = String.Empty;
                        String applId = String.Empty;
                        String tooltip = String.Empty;

                        XmlAttribute att;
                        att = xmlElm.GetAttributeNode("appID");
                        if (att != null) { applId = att.Value; }

                        att = xmlElm.GetAttributeNode("caption");
                        if (att != null) { caption = att.Value; }

                        att = xmlElm.GetAttributeNode("tooltip");
                        if (att != null) { tooltip = att.Value; }

                        var subMenu = MakeOrUseMenuItem(menu, applId, caption, tooltip);
                        subMenu.TemplateSubmenu = true; // Remember where the template has said Sub Menu

                        foreach (var item in xmlElm.ChildNodes)
                        {
                            // Comments and other non-element children are skipped, as at the top level.
                            if (item.GetType() != typeof(XmlElement))
                            {
                                continue;
                            }

                            var innerElm = (XmlElement)item;
                            InsertTemplateElement(innerElm, subMenu);
                        }
                        break;
                    }
                case DTMFunctions:
                    if (menu.GetType() == typeof(DTMMenuItem))
                    {
                        if (this._additionalCommandBranch == null)
                        {
                            this._additionalCommandBranch = (DTMMenuItem)menu;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Set DTMMenuItem as visible and enabled or not
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="functionItem"></param>
        /// <returns></returns>
        Boolean SetStatus(Menu menu, Fdt.Dtm.Functions.FunctionItem functionItem)
        {
            if (menu.GetType() != typeof(DTMMenuItem))
            {
                return false;
            }
            var menuItem = (DTMMenuItem)menu;

            menuItem.Enabled = functionItem.Enabled;
            var m = menuItem.Parent as DTMMenuItem;
            if (m != null)
            {
                if (m.TemplateSubmenu)
                {
                    m.Enabled = m.MenuItems.Cast<MenuItem>().Any(item => item.Enabled);
                }
            }
            menuItem.Visible = !functionItem.Hidden;
            return true;
        }

        /// <summary>
        /// Insert Data functions into the menu
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="funcList">Function list</param>
        /// <param name="isFunctionGroup">Indicates whether list belongs to a function group</param>
        void InsertDataFunctions(Menu parent, Fdt.FdtList<Fdt.Dtm.Functions.FunctionItem> funcList, bool isFunctionGroup = false)
        {
            foreach (var searchedItem in funcList)
            {
                if (searchedItem is Fdt.Dtm.Functions.DocumentFunction)
                {
                    var parentMenu = (this._additionalCommandBranch != null) && !isFunctionGroup ? this._additionalCommandBranch : parent;
                    this.InsertDocument(parentMenu, searchedItem as Fdt.Dtm.Functions.DocumentFunction);
                }
                else if (searchedItem is Fdt.Dtm.Functions.ExecutableFunction)
                {
                    if ((searchedItem as Fdt.Dtm.Functions.ExecutableFunction).ApplicationId != null)
                    {
                        this.InsertStandardFunction(parent, searchedItem as Fdt.Dtm.Functions.ExecutableFunction);
                    }
                    else
                    {
                        var parentMenu = (this._additionalCommandBranch != null)  && !isFunctionGroup? this._additionalCommandBranch : parent;
                        this.InsertFunction(parentMenu, searchedItem as Fdt.Dtm.Functions.ExecutableFunction);
                    }
                }
                else if (searchedItem is Fdt.Dtm.Functions.FunctionGroup)
                {
                    var fg = searchedItem as Fdt.Dtm.Functions.FunctionGroup;
                    string applId = fg.ApplicationId == null ? string.Empty : fg.ApplicationId.ToString();
                    string caption = string.IsNullOrEmpty(searchedItem.Label) ? "### Empty Label In Function Item" : searchedItem.Label;
                    var parentMenu = (this._additionalCommandBranch != null)  && !isFunctionGroup? this._additionalCommandBranch : parent;
                    var functionGroupMenu = this.MakeOrUseMenuItem(parentMenu, applId, caption, searchedItem.Descriptor);
                    this.InsertDataFunctions(functionGroupMenu, fg.FunctionItems, true);
                    this.SetStatus(functionGroupMenu, searchedItem);
                }
            }
        }

        void InsertFunction(Menu parent, Fdt.Dtm.Functions.ExecutableFunction executableFunction)
        {
            DTMMenuItem tmp = MakeOrUseMenuItem(parent, string.Empty, executableFunction);
            this.SetStatus(tmp, executableFunction);
        }

        void InsertStandardFunction(Menu parent, Fdt.Dtm.Functions.ExecutableFunction func)
        {

            string appId = func.ApplicationId != null ? Enum.GetName(typeof(Fdt.ApplicationId), func.ApplicationId) : string.Empty;
            DTMMenuItem tmp = MakeOrUseMenuItem(parent, appId, func);
            this.SetStatus(tmp, func);
        }

        void InsertDocument(Menu parent, Fdt.Dtm.Functions.DocumentFunction func)
        {
            DTMMenuItem tmp = MakeOrUseMenuItem(parent, string.Empty, func);
            this.SetStatus(tmp, func);
            tmp.FunctionID = func.Document.PathOrUrl.OriginalString;
        }

        /// <summary>
        /// Try to give standard function entries their correct captions if avail.
        /// </summary>
        /// <param name="menu">Current branch</param>
        void ReplaceTempAppEntries(Menu menu)
        {
            var dtmMenu = menu as DTMMenuItem;
            if ((dtmMenu != null) && (!string.IsNullOrEmpty(dtmMenu.ApplID)))
            {
                foreach (DtmStandardFunctionTemplate std in this._stdNameList)
                {
                    if (std.Id == dtmMenu.ApplID)
                    {
                        dtmMenu.Help = std.Help;
                        dtmMenu.Text = std.Caption;
                        break;
                    }
                }
            }
            foreach (DTMMenuItem menuItem in menu.MenuItems)
            {
                this.ReplaceTempAppEntries(menuItem);
            }
        }

        void RemoveUnnecessarySeparators(Menu menu)
        {
            if (menu.MenuItems.Count == 0) { return; }
            if (menu.MenuItems[0].Text == "-")
            {
                menu.MenuItems.RemoveAt(0);
            }
            if (menu.MenuItems.Count == 0) { return; }
            int last = menu.MenuItems.Count;
            if ((last > 0) && (menu.MenuItems[last - 1].Text == "-"))
            {
                menu.MenuItems.RemoveAt(last - 1);
            }
            foreach (DTMMenuItem menuItem in menu.MenuItems)
            {
                this.RemoveUnnecessarySeparators(menuItem);
            }
        }
        /// <summary>
        /// Remove submenus without attached functions
        /// </summary>
        /// <param name="menu">Menu in the current iteration</param>
        /// <returns>true if the menu passed is an item without items, or all its items are hidden</returns>
        Boolean RemoveUnnecessarySubmenus(Menu menu)
        {
            for (int i = 0; i < menu.MenuItems.Count; i++)
            {
                var item = (DTMMenuItem)menu.MenuItems[i];
                if (item.Text == "-")
                {
                    continue; // Skip separators,
                }

                var removed = RemoveUnnecessarySubmenus(item);
                if (removed && (item.FunctionItem == null))
                {
                    menu.MenuItems.Remove(item);
                    i--; // Removing item do some magic mess with "for statement"
                }
            }

            // Invisble the menu if all items are invisble and return flag that we're invisble or empty
            // (separators count as invisible: a submenu left with separators only is empty)
            var hiddenCount = 0;
            var menuItems = menu.MenuItems;
            foreach (MenuItem menuItem in menuItems)
            {
                if (!menuItem.Visible || menuItem.Text == "-")
                {
                    hiddenCount++;
                }
            }

            return menuItems.Count == 0 ? menu is DTMMenuItem : hiddenCount == menuItems.Count;
        }

        #endregion

        #region "Helper functions"

        /// <summary>
        /// Get result string from resource manager.
        /// </summary>
        /// <param name="resId">resource id</param>
        /// <returns>string for resource id</returns>
        private string GetResString(String resId)
        {
            if (_resourceManager == null)
            {
                _resourceManager = new System.Resources.ResourceManager("OEMFDTContainer.Controls.Resources.VisualControls", System.Reflection.Assembly.GetExecutingAssembly());
            }
            string resString = _resourceManager.GetString(resId);
            if (resString == null)
            {
                return new StringBuilder("##").Append(_resourceManager.BaseName).Append(":").Append(resId).ToString();
            }
            return resString;
        }
        #endregion

        #region PAM Metadata Extension

        /// <summary>
        /// Get the Menu caption of the application specific menu item
        /// PAM relies on standard commands performed on physical devices in case no DTM is available,
        /// therefore it fetches the caption of the application specific menu item e.g. "Write All Data" to
        /// provide this info to the meta data model
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public string GetMenuCaption(string applicationId)
        {
            string caption = string.Empty;
            foreach (DtmStandardFunctionTemplate standardFuncTemplate in _stdNameList)
            {
                if (standardFuncTemplate.Id == applicationId)
                {
                    caption = standardFuncTemplate.Caption;
                    break;
                }
            }
            return caption;
        }

        /// <summary>
        /// Preliminary check is ApplId empty?
        /// + When standard commands are invoked ApplId is set to emptystring
        /// </summary>
        /// <param name="eventArg"></param>
        /// <returns></returns>
        public bool IsConfigurationMenuSelected(DTMFunctionMenuClickedEventArgs eventArg)
        {
            bool retValue = false;
            // if ApplId is empty the function is part of the Context menu template
            if (string.IsNullOrEmpty(eventArg.ApplId))
            {
                // get Addition command menu of context menu - there all other applications are listed except
                // for the standard commands
                // Without a DTMFunctions place in the template, those functions are in the menu itself.
                foreach (MenuItem item in (this._additionalCommandBranch != null ? this._additionalCommandBranch.Parent : this._menu).MenuItems)
                {
                    // [start] check for fdtConfiguration is from experiences with VARAN DTM which has ApplId fdtConfiguration
                    if ((item is DTMMenuItem) && (ApplIdForFdtConfiguration == (item as DTMMenuItem).ApplID))
                    {
                        foreach (DTMMenuItem subMenuItem in item.MenuItems)
                        {
                            // Template-only entries and documents have no executable function to compare.
                            var subFunction = subMenuItem.FunctionItem as Fdt.Dtm.Functions.ExecutableFunction;
                            var clickedFunction = eventArg.FunctionItem as Fdt.Dtm.Functions.ExecutableFunction;
                            if ((subFunction != null) && (clickedFunction != null) &&
                                (subFunction.FunctionId == clickedFunction.FunctionId))
                            {
                                retValue = true;
                                break;
                            }
                        }

                        break;
                    } // [End]
                }
            }
            else
            {
                // Config is selected from standard commands
                if (ApplIdForFdtConfiguration == eventArg.ApplId)
                {
                    retValue = true;
                }
            }

            return retValue;
        }
        #endregion
    }  

    public class DTMScannedChannel
    {
        public DTMScannedChannel(ICommChannelProxy scanChannel)
        {
            this.ScanChannel = scanChannel;
            this.ScannedDeviseList = new List<OEMFDTContainer.Runtime.DTMCatalogData.DeviceTypeInfoEntry>();
        }

        public ICommChannelProxy ScanChannel
        {
            get;
            private set;
        }

        public List<OEMFDTContainer.Runtime.DTMCatalogData.DeviceTypeInfoEntry> ScannedDeviseList
        {
            get;
            private set;
        }
    }
}
