// Stand-in for Add-in Express (AddinExpress.MSO), the framework that connects an add-in to Office, which
// can't be had here: only the members ReplyAndMove calls, plus what Office's connection calls
// (OnConnection and OnBeginShutdown, as Outlook calls them on a loaded add-in).
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public delegate void ADXDirty_EventHandler(object sender, ADXDirtyEventArgs e);

    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaOutlook = 4
    }

    public class ADXAddinModule : Component
    {
        private const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins\";

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public string Description { get; set; }
        public string PageTitle { get; set; }
        public string PageType { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinBeginShutdown;

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        // Registers the add-in for Outlook under HKCU, to be loaded at start-up.
        public static void ADXRegister(Type t)
        {
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinsKey + Marshal.GenerateProgIdForType(t)))
            {
                key.SetValue("FriendlyName", module.AddinName);
                key.SetValue("Description", module.Description);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinsKey + Marshal.GenerateProgIdForType(t), false);
        }

        public void OnConnection(object application)
        {
            HostApplication = application;
            ((ApplicationEvents_11_Event)application).OptionsPagesAdd += AddPage;
            if (AddinInitialize != null)
            {
                AddinInitialize(this, EventArgs.Empty);
            }
        }

        public void OnBeginShutdown()
        {
            if (AddinBeginShutdown != null)
            {
                AddinBeginShutdown(this, EventArgs.Empty);
            }
            ((ApplicationEvents_11_Event)HostApplication).OptionsPagesAdd -= AddPage;
        }

        private void AddPage(PropertyPages pages)
        {
            pages.Add(Activator.CreateInstance(GetType().Assembly.GetType(PageType, true)), PageTitle);
        }
    }

    public class ADXOutlookAppEvents : Component
    {
        /// <summary>
        /// This stub only joins the container and raises no events, unlike Add-in Express, whose
        /// class raises Outlook's application events.
        /// </summary>
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }
    }

    public class ADXCancelEventArgs : EventArgs
    {
    }

    public abstract class ADXOutlookItemsEvents
    {
        private MAPIFolder folder;

        protected ADXOutlookItemsEvents(ADXAddinModule module)
        {
        }

        /// <summary>
        /// Only Items.ItemAdd is wired here and eventsOnlyForThisFolder is ignored, so ItemChange,
        /// ItemRemove, BeforeFolderMove and BeforeItemMove are never raised by this stub, unlike
        /// Add-in Express, which raises them from the folder's events.
        /// </summary>
        public void ConnectTo(object folder, bool eventsOnlyForThisFolder)
        {
            RemoveConnection();
            this.folder = (MAPIFolder)folder;
            this.folder.Items.ItemAdd += OnItemAdd;
        }

        public void RemoveConnection()
        {
            if (folder != null)
            {
                folder.Items.ItemAdd -= OnItemAdd;
                folder = null;
            }
        }

        private void OnItemAdd(object item)
        {
            ItemAdd(item, folder);
        }

        public abstract void ItemAdd(object item, object sourceFolder);
        public abstract void ItemChange(object item, object sourceFolder);
        public abstract void ItemRemove(object sourceFolder);
        public abstract void BeforeFolderMove(object moveTo, object sourceFolder, ADXCancelEventArgs e);
        public abstract void BeforeItemMove(object item, object moveTo, object sourceFolder, ADXCancelEventArgs e);
    }

    public class ADXDirtyEventArgs : EventArgs
    {
        public bool Dirty { get; set; }
    }

    // A page of Outlook's Options dialog: Outlook asks it through PropertyPage, it raises its events.
    public class ADXOlPropertyPage : UserControl, PropertyPage
    {
        public event ADXDirty_EventHandler Dirty;
        public event EventHandler Apply;

        bool PropertyPage.Dirty
        {
            get
            {
                ADXDirtyEventArgs e = new ADXDirtyEventArgs();
                if (Dirty != null)
                {
                    Dirty(this, e);
                }
                return e.Dirty;
            }
        }

        void PropertyPage.Apply()
        {
            if (Apply != null)
            {
                Apply(this, EventArgs.Empty);
            }
        }

        protected void OnStatusChange()
        {
            for (Control parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent is PropertyPageSite)
                {
                    ((PropertyPageSite)parent).OnStatusChange();
                    return;
                }
            }
        }
    }
}
