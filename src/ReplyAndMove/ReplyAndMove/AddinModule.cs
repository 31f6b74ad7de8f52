/*
 * Moves email that has been replied to, using folder settings that are read when Outlook starts.
 * The settings come from two registry values under the current profile's key. The first lists
 * source,destination folder pairs. The second lists sent-items folders. Folders that resolve have
 * their IDs stored in the public lists below. Each resolved sent-items folder gets an
 * OutlookItemsEventsClass1 handler, and that handler reads those lists later through
 * CurrentInstance. Startup fills the lists and attaches the handlers, and shutdown detaches the
 * handlers again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;

namespace ReplyAndMove
{ 
    [
    ProgId("ReplyAndMove.AddinModule"),
    Guid("1E851351-6157-4D37-9354-66FECC4EDC65"),
    ]
    public class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        // required
        private System.ComponentModel.IContainer components;

        private ADXOutlookAppEvents adxOutlookAppEvents1;
        // registry object
        private RegistryKey rkey = Registry.CurrentUser;
        /// <summary>
        /// Holds source and destination folders as pairs: a source at an even index and its
        /// destination at the next odd index. It stays index-aligned with
        /// listHandledFoldersStoreIDs, so both lists must always grow together, two entries at a
        /// time.
        /// </summary>
        public List<String> listHandledFoldersEntryIDs = new List<string>();
        public List<String> listHandledFoldersStoreIDs = new List<string>();
        /// <summary>
        /// Sent-items folders to watch, as parallel entry-ID and store-ID lists.
        /// OutlookItemsEventsClass1.ItemAdd compares only against the entry-ID list.
        /// </summary>
        public List<String> listSentItemsFoldersEntryIDs = new List<string>();
        public List<String> listSentItemsFoldersStoreIDs = new List<string>();
        /// <summary>
        /// Separators for the registry values: ';' between entries, ',' between a source and its
        /// destination, and '\' between a folder's entry ID and its store ID.
        /// </summary>
        internal char[] sep1 = { ';' };
        internal char[] sep2 = { ',' };
        internal char[] sep3 = { '\\' };

        /// <summary>
        /// Keeps each folder handler referenced for the add-in's lifetime so
        /// AddinModule_AddinBeginShutdown can disconnect it.
        /// </summary>
        private List<OutlookItemsEventsClass1> listEvents = new List<OutlookItemsEventsClass1>();
        
        public AddinModule()
        {
            //Application.EnableVisualStyles(); is needed to uses visual styles in Windows XP
            //though, alternatively,you can remove the appropriate setting in the app.manifest file
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
        }
        
        // required - Add-in Express
        public override System.ComponentModel.IContainer GetContainer()
        {
            // Creates the container lazily if InitializeComponent has not yet set it.
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }
        
        // required - Add-in Express - do not touch
        [System.Runtime.InteropServices.ComRegisterFunction]
        public static void AddinRegister(Type t) 
        {
            AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
        }
        
        // required - Add-in Express - do not touch
        [System.Runtime.InteropServices.ComUnregisterFunction]
        public static void AddinUnregister(Type t) 
        {
            AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
        }
        
        // required - Add-in Express - do not touch
        public override void UninstallControls()
        {
            base.UninstallControls();
        }
        
        // required as the module may be created by Add-in Express internal routines
        public static new AddinModule CurrentInstance
        {
            get
            {
                // Yields null if the current module instance is not an AddinModule.
                return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule;
            }
        }
        
        // use this property to get access to the host application
        public Microsoft.Office.Interop.Outlook._Application OutlookApp
        {
            get
            {
                // Null if the host is not Outlook.
                return this.HostApplication as Microsoft.Office.Interop.Outlook._Application;
            }
        }

        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            // Takes the major version from a string such as "16.0.5000.1000", giving "16". This
            // throws if Version is shorter than two characters.
            string officeVer = OutlookApp.Version.Substring(0, 2);
            string myEntryID = string.Empty;
            string myStoreID = string.Empty;
            string[] sfoldersSrc; 
            string[] arrSrcAndDest;
            string[] arrStrPath;
            Microsoft.Office.Interop.Outlook.MAPIFolder fld1 = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder fld2 = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder fldSent = null;

            Microsoft.Office.Interop.Outlook.NameSpace oNameSpace = null;
            try
            {
                // If the namespace cannot be obtained, no folders are loaded and no handlers are
                // attached.
                oNameSpace = OutlookApp.GetNamespace("MAPI");
            }
            catch { }
            if (oNameSpace != null)
            {
                string defProfileName = oNameSpace.CurrentProfileName;
                if (!String.IsNullOrEmpty(officeVer) && !String.IsNullOrEmpty(defProfileName))
                {
                    // With version "16" and profile "Outlook", this builds
                    // Software\Microsoft\Office\16.0\Outlook\Profiles\Outlook.
                    String regKeyPath = @"Software\Microsoft\Office\" + officeVer + @".0\Outlook\Profiles\" + defProfileName;
                    RegistryKey regkey = null;
                    try
                    {
                        regkey = rkey.OpenSubKey(regKeyPath);
                    }
                    catch { }
                    if (regkey != null)
                    {
                        string mSrcDestEntryID = null;
                        try
                        {
                            // A missing value, or one that is not a string, leaves this null, so
                            // the pair list is skipped.
                            mSrcDestEntryID = (string)regkey.GetValue("ReplyAndMove_Folders");
                        }
                        catch { }
                        if (!string.IsNullOrEmpty(mSrcDestEntryID))
                        {
                            // Expected format: "E1\S1,E2\S2;E3\S3,E4". Empty entries from doubled
                            // or trailing ';' are dropped.
                            sfoldersSrc = mSrcDestEntryID.Split(sep1, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string tmpStr in sfoldersSrc)
                            {
                                fld1 = null;
                                fld2 = null;
                                arrSrcAndDest = tmpStr.Split(sep2, StringSplitOptions.RemoveEmptyEntries);
                                // Index 0 is the entry ID and index 1 is the store ID. A missing
                                // part makes the indexer throw, which is caught and leaves an
                                // empty string.
                                arrStrPath = arrSrcAndDest[0].Split(sep3, StringSplitOptions.RemoveEmptyEntries);
                                myEntryID = string.Empty;
                                myStoreID = string.Empty;
                                try
                                {
                                    myEntryID = arrStrPath[0];
                                }
                                catch { }
                                try
                                {
                                    myStoreID = arrStrPath[1];
                                }
                                catch { }
                                // An empty store ID makes getFld look the folder up by entry ID
                                // alone.
                                fld1 = getFld(myEntryID, myStoreID, oNameSpace);
                                arrStrPath = arrSrcAndDest[1].Split(sep3, StringSplitOptions.RemoveEmptyEntries);
                                myEntryID = string.Empty;
                                myStoreID = string.Empty;
                                try
                                {
                                    myEntryID = arrStrPath[0];
                                }
                                catch { }
                                try
                                {
                                    myStoreID = arrStrPath[1];
                                }
                                catch { }
                                fld2 = getFld(myEntryID, myStoreID, oNameSpace);
                                // A pair is stored only when both folders resolve. This keeps
                                // sources at even indices and destinations at odd ones.
                                if ((fld1 != null) && (fld2 != null))
                                {
                                    // Stores the IDs that Outlook reports for the resolved folder,
                                    // not the strings read from the registry.
                                    listHandledFoldersEntryIDs.Add(fld1.EntryID);
                                    listHandledFoldersStoreIDs.Add(fld1.StoreID);
                                    listHandledFoldersEntryIDs.Add(fld2.EntryID);
                                    listHandledFoldersStoreIDs.Add(fld2.StoreID);
                                }

                            }
                        }
                        // End get SrcDestFolders from registry

                        string mSentItemsEntryID = null;
                        try
                        {
                            // Expected format: "E1\S1;E2\S2". There is no comma here, because each
                            // entry is a single folder.
                            mSentItemsEntryID = (string)regkey.GetValue("ReplyAndMove_SentItemsFolders");
                        }
                        catch { }
                        if (!string.IsNullOrEmpty(mSentItemsEntryID))
                        {
                            sfoldersSrc = mSentItemsEntryID.Split(sep1, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string tmpStr in sfoldersSrc)
                            {
                                fldSent = null;
                                arrStrPath = tmpStr.Split(sep3, StringSplitOptions.RemoveEmptyEntries);
                                myEntryID = string.Empty;
                                myStoreID = string.Empty;
                                try
                                {
                                    myEntryID = arrStrPath[0];
                                }
                                catch { }
                                try
                                {
                                    myStoreID = arrStrPath[1];
                                }
                                catch { }
                                fldSent = getFld(myEntryID, myStoreID, oNameSpace);
                                if (fldSent != null)
                                {
                                    listSentItemsFoldersEntryIDs.Add(fldSent.EntryID);
                                    listSentItemsFoldersStoreIDs.Add(fldSent.StoreID);
                                    // Attaches one handler per sent-items folder, so its ItemAdd
                                    // runs for items added to that folder.
                                    listEvents.Add(new OutlookItemsEventsClass1(this));
                                    listEvents[listEvents.Count - 1].ConnectTo(fldSent, true);
                                }
                            }
                        }

                        // Closed only after both values have been read.
                        regkey.Close();
                    } //if (regkey != null) {

                }
                oNameSpace = null;
            } // end if (oNameSpace != null)
            
        }

        /// <summary>
        /// Resolves a folder by entry ID, also passing the store ID when one is given. Any lookup
        /// failure is swallowed, and the method returns null.
        /// </summary>
        internal Microsoft.Office.Interop.Outlook.MAPIFolder getFld(string sEntryID, string sStoreID,
            Microsoft.Office.Interop.Outlook.NameSpace oNS)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder fld = null;
            if (!String.IsNullOrEmpty(sStoreID))
            {
                try
                {
                    fld = oNS.GetFolderFromID(sEntryID, sStoreID);
                }
                catch { }

            }
            else
            {
                try
                {
                    fld = oNS.GetFolderFromID(sEntryID);
                }
                catch { }
            }


            return fld;
        }


        /// <summary>
        /// Disconnects every folder handler attached at startup. Any exception stops the loop
        /// silently.
        /// </summary>
        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            try
            {
                foreach(OutlookItemsEventsClass1 outlItemsEvents in listEvents)
                {
                    outlItemsEvents.RemoveConnection();
                }
                listEvents = null;
            }
            catch { }
        }

        public string getDllNameVersionTag(int mode)
        {
            string dllName = string.Empty;
            try
            {
                dllName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            }
            catch { }
            string dllVersion = string.Empty;
            try
            {
                dllVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch { }
            string tagPlusVer = string.Empty;
            if (mode == 1)
            {
                tagPlusVer = "[" + dllName + " DEMO]";
            }
            else
            {
                tagPlusVer = dllName + " ver. " + dllVersion;
                tagPlusVer += " (DEMO)";
            }


            return tagPlusVer;
        }

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Only the managed container is disposed here, and only on an explicit dispose.
            if( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Add-in Express automatic code

        // Required by Add-in Express - do not modify
        // the methods within this region
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.adxOutlookAppEvents1 = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.AddinName = "ReplyAndMove (DEMO)";
            this.Description = "See https://www.garnovo.example/replyandmoveaddin.shtml";
            this.PageTitle = "ReplyAndMove";
            this.PageType = "ReplyAndMove.PropertyPage1";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);

        }
        
        #endregion Add-in Express automatic code

    }
}
