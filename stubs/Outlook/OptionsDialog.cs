// Stand-in for Outlook's Options dialog (part of the host program): one tab for each page that the add-ins
// add on OptionsPagesAdd, and OK, Cancel and Apply. Apply is enabled while a page says it is dirty.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    internal class OptionsDialog : Form, PropertyPages
    {
        private TabControl tabs = new TabControl();
        private Button buttonApply = new Button();
        private List<PropertyPage> pages = new List<PropertyPage>();

        public OptionsDialog()
        {
            Button buttonOK = new Button();
            Button buttonCancel = new Button();
            Text = "Outlook Options";
            ClientSize = new System.Drawing.Size(450, 515);
            tabs.Bounds = new System.Drawing.Rectangle(5, 5, 440, 470);
            buttonOK.Text = "OK";
            buttonOK.Location = new System.Drawing.Point(205, 485);
            buttonOK.Click += delegate
            {
                ApplyPages();
                DialogResult = DialogResult.OK;
            };
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(285, 485);
            buttonApply.Text = "Apply";
            buttonApply.Location = new System.Drawing.Point(365, 485);
            buttonApply.Click += delegate { ApplyPages(); };
            Controls.AddRange(new Control[] { tabs, buttonOK, buttonCancel, buttonApply });
            CancelButton = buttonCancel;
            OnStatusChange();
        }

        /// <summary>
        /// Outlook also accepts a ProgID string as Page; this stub casts Page to Control and
        /// PropertyPage, so anything else throws InvalidCastException.
        /// </summary>
        public void Add(object Page, string Title)
        {
            PageSite site = new PageSite(this);
            site.Text = Title;
            ((Control)Page).Dock = DockStyle.Fill;
            site.Controls.Add((Control)Page);
            tabs.TabPages.Add(site);
            pages.Add((PropertyPage)Page);
            OnStatusChange();
        }

        private void OnStatusChange()
        {
            buttonApply.Enabled = pages.Any(page => page.Dirty);
        }

        private void ApplyPages()
        {
            foreach (PropertyPage page in pages.Where(page => page.Dirty))
            {
                page.Apply();
            }
            OnStatusChange();
        }

        // The page's site: the page tells the dialog through it that its state changed.
        private class PageSite : TabPage, PropertyPageSite
        {
            private OptionsDialog dialog;

            public PageSite(OptionsDialog dialog)
            {
                this.dialog = dialog;
            }

            public void OnStatusChange()
            {
                dialog.OnStatusChange();
            }
        }
    }
}
