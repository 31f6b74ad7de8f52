/*
 * Shows an Outlook options page with two editable lists: folders treated as sent-items folders,
 * and source/target folder pairs. Load calls InitSub, which reads both lists from two string
 * values under the current profile's HKCU key and turns each stored EntryID/StoreID pair back into
 * a folder. Apply calls SaveSettings, which writes the rows back using separators held by
 * AddinModule. The Add buttons open Outlook's folder picker, with checkFolder and checkFolderSent
 * rejecting folders already in use and markListViewHeader showing which column is being picked.
 * Every edit sets isDirty, which the Dirty handler passes to the host, and blnRealClick mutes the
 * Delete and Apply handlers while Load repopulates the lists.
 */
using AddinExpress.MSO;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ReplyAndMove
{
	/// <summary>
	/// The ProgId and Guid attributes give the page a fixed COM identity, because the host creates
	/// the page through COM rather than through managed code.
	/// </summary>
	[ProgId("ReplyAndMove.PropertyPage1")]
	[Guid("578E2066-CCF2-410F-ADD8-F47332D9FB3C")]
	public class PropertyPage1 : ADXOlPropertyPage
	{
		private Button buttonAdd;
		private Button buttonDelete;
		private LinkLabel linkLabel1;
		private Label label4;
		private Button buttonAddSent;
		private Button buttonDeleteSent;
		private GroupBox groupBoxSentItemsFolders;
		/// <summary>
		/// Each row holds the folder path at SubItems[0], its EntryID at [1] and its StoreID at
		/// [2]; the two ID columns have zero width, so they store data without being shown.
		/// </summary>
		private ListView listViewSentItemsFolder;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private GroupBox groupBox1;
		/// <summary>
		/// Each row holds source path, EntryID and StoreID at SubItems[0..2] and target path,
		/// EntryID and StoreID at [3..5]; SaveSettings and checkFolder read these fixed positions.
		/// </summary>
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private Button buttonShowFunctionalDiagram;
		private ColumnHeader columnHeader7;
		private ColumnHeader columnHeader8;
		private ColumnHeader columnHeader9;
		
		/// <summary>
		/// Disposes the designer container only on an explicit dispose, not from the finalizer,
		/// then lets the base page release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// SubItems indexes follow the order in which columns are added to Columns, not
		/// DisplayIndex. columnHeader8 is therefore data index 2 (source StoreID) even though it is
		/// shown at position 4, and the hidden ID columns have zero width.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonAdd = new Button();
			this.buttonDelete = new Button();
			this.linkLabel1 = new LinkLabel();
			this.label4 = new Label();
			this.buttonAddSent = new System.Windows.Forms.Button();
			this.buttonDeleteSent = new System.Windows.Forms.Button();
			this.groupBoxSentItemsFolders = new System.Windows.Forms.GroupBox();
			this.listViewSentItemsFolder = new System.Windows.Forms.ListView();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.buttonShowFunctionalDiagram = new System.Windows.Forms.Button();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
			this.groupBoxSentItemsFolders.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonAdd
			// 
			this.buttonAdd.Location = new System.Drawing.Point(132, 321);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 1;
			this.buttonAdd.Text = "Add";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += this.buttonAdd_Click;
			// 
			// buttonDelete
			// 
			this.buttonDelete.Enabled = false;
			this.buttonDelete.Location = new System.Drawing.Point(213, 321);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(75, 23);
			this.buttonDelete.TabIndex = 2;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += this.buttonDelete_Click;
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(322, 396);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(101, 13);
			this.linkLabel1.TabIndex = 14;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "www.garnovo.com";
			this.linkLabel1.LinkClicked += this.linkLabel1_LinkClicked;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(3, 396);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(101, 13);
			this.label4.TabIndex = 15;
			this.label4.Text = "ReplyAndMove  ver";
			// 
			// buttonAddSent
			// 
			this.buttonAddSent.Location = new System.Drawing.Point(132, 121);
			this.buttonAddSent.Name = "buttonAddSent";
			this.buttonAddSent.Size = new System.Drawing.Size(75, 23);
			this.buttonAddSent.TabIndex = 17;
			this.buttonAddSent.Text = "Add";
			this.buttonAddSent.UseVisualStyleBackColor = true;
			this.buttonAddSent.Click += this.buttonAddSent_Click;
			// 
			// buttonDeleteSent
			// 
			this.buttonDeleteSent.Enabled = false;
			this.buttonDeleteSent.Location = new System.Drawing.Point(213, 121);
			this.buttonDeleteSent.Name = "buttonDeleteSent";
			this.buttonDeleteSent.Size = new System.Drawing.Size(75, 23);
			this.buttonDeleteSent.TabIndex = 18;
			this.buttonDeleteSent.Text = "Delete";
			this.buttonDeleteSent.UseVisualStyleBackColor = true;
			this.buttonDeleteSent.Click += this.buttonDeleteSent_Click;
			// 
			// groupBoxSentItemsFolders
			// 
			this.groupBoxSentItemsFolders.BackColor = System.Drawing.SystemColors.Control;
			this.groupBoxSentItemsFolders.Controls.Add(this.listViewSentItemsFolder);
			this.groupBoxSentItemsFolders.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.groupBoxSentItemsFolders.ForeColor = System.Drawing.SystemColors.ControlText;
			this.groupBoxSentItemsFolders.Location = new System.Drawing.Point(-2, 3);
			this.groupBoxSentItemsFolders.Name = "groupBoxSentItemsFolders";
			this.groupBoxSentItemsFolders.Size = new System.Drawing.Size(415, 114);
			this.groupBoxSentItemsFolders.TabIndex = 19;
			this.groupBoxSentItemsFolders.TabStop = false;
			// 
			// listViewSentItemsFolder
			// 
			this.listViewSentItemsFolder.BackColor = System.Drawing.SystemColors.Window;
			this.listViewSentItemsFolder.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader5,
			this.columnHeader6,
			this.columnHeader7});
			this.listViewSentItemsFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.listViewSentItemsFolder.ForeColor = System.Drawing.SystemColors.WindowText;
			this.listViewSentItemsFolder.FullRowSelect = true;
			this.listViewSentItemsFolder.GridLines = true;
			this.listViewSentItemsFolder.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewSentItemsFolder.HideSelection = false;
			this.listViewSentItemsFolder.Location = new System.Drawing.Point(5, 12);
			this.listViewSentItemsFolder.MultiSelect = false;
			this.listViewSentItemsFolder.Name = "listViewSentItemsFolder";
			this.listViewSentItemsFolder.ShowItemToolTips = true;
			this.listViewSentItemsFolder.Size = new System.Drawing.Size(407, 102);
			this.listViewSentItemsFolder.TabIndex = 17;
			this.listViewSentItemsFolder.UseCompatibleStateImageBehavior = false;
			this.listViewSentItemsFolder.View = System.Windows.Forms.View.Details;
			this.listViewSentItemsFolder.SelectedIndexChanged += this.listViewSentItemsFolder_SelectedIndexChanged;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Sent items are stored in these folders";
			this.columnHeader5.Width = 390;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Sent Items Folder EntryID";
			this.columnHeader6.Width = 0;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.listView1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.groupBox1.Location = new System.Drawing.Point(-2, 150);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(415, 165);
			this.groupBox1.TabIndex = 20;
			this.groupBox1.TabStop = false;
			// 
			// listView1
			// 
			this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2,
			this.columnHeader8,
			this.columnHeader3,
			this.columnHeader4,
			this.columnHeader9});
			this.listView1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(5, 12);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.ShowItemToolTips = true;
			this.listView1.Size = new System.Drawing.Size(407, 152);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += this.listView1_SelectedIndexChanged;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "The initial email has been delivered to";
			this.columnHeader1.Width = 200;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Source Folder EntryID";
			this.columnHeader2.Width = 0;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "The answered email will be moved to";
			this.columnHeader3.Width = 190;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Target Folder EntryID";
			this.columnHeader4.Width = 0;
			// 
			// buttonShowFunctionalDiagram
			// 
			this.buttonShowFunctionalDiagram.Location = new System.Drawing.Point(132, 371);
			this.buttonShowFunctionalDiagram.Name = "buttonShowFunctionalDiagram";
			this.buttonShowFunctionalDiagram.Size = new System.Drawing.Size(156, 23);
			this.buttonShowFunctionalDiagram.TabIndex = 21;
			this.buttonShowFunctionalDiagram.Text = "Show Functional Diagram";
			this.buttonShowFunctionalDiagram.UseVisualStyleBackColor = true;
			this.buttonShowFunctionalDiagram.Click += this.buttonShowFunctionalDiagram_Click;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "Sent Items Folder StoreID";
			this.columnHeader7.Width = 0;
			// 
			// columnHeader8
			// 
			this.columnHeader8.DisplayIndex = 4;
			this.columnHeader8.Text = "Source Folder StoreID";
			this.columnHeader8.Width = 0;
			// 
			// columnHeader9
			// 
			this.columnHeader9.Text = "Target Folder StoreID";
			this.columnHeader9.Width = 0;
			// 
			// PropertyPage1
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Controls.Add(this.buttonShowFunctionalDiagram);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBoxSentItemsFolders);
			this.Controls.Add(this.buttonDeleteSent);
			this.Controls.Add(this.buttonAddSent);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonAdd);
			this.Name = "PropertyPage1";
			this.Size = new System.Drawing.Size(418, 409);
			this.Dirty += PropertyPage1_Dirty;
			this.Apply += PropertyPage1_Apply;
			this.Load += PropertyPage1_Load;
			this.groupBoxSentItemsFolders.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		/// <summary>
		/// Filled only by designer-added components; Dispose checks it for null because this page
		/// may have none.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Used as the caption of every message box; AutoClosingMessageBox also uses it to find its
		/// own window.
		/// </summary>
		private string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
		/// <summary>
		/// Set by every add or delete and cleared after a save; PropertyPage1_Dirty hands it to the
		/// host.
		/// </summary>
		private bool isDirty = false;
		/// <summary>
		/// Stays false while PropertyPage1_Load runs InitSub, so the Delete and Apply handlers do
		/// nothing during repopulation.
		/// </summary>
		private bool blnRealClick = true;
		/// <summary>
		/// Root for every registry read and write; sParam is opened relative to it.
		/// </summary>
		private Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser;
		/// <summary>
		/// Stays empty until InitSub finds both the Outlook version and the profile name;
		/// SaveSettings writes only when it is non-empty.
		/// </summary>
		private string sParam = string.Empty;
		/// <summary>
		/// Put in front of the caption of the column being picked for, and stripped again with
		/// Replace, so its exact text must not change.
		/// </summary>
		private const string sMarkListViewColumn = "⬛ ";
		/// <summary>
		/// Text given to the group box of the list being edited while a pick is in progress.
		/// </summary>
		private const string sMarkGroupBox = "🔻";
		
		public PropertyPage1()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Returns false after warning the user if the folder's EntryID already appears in any
        /// sent-items row. If reading EntryID throws, the ID stays null and the folder is compared
        /// as null.
        /// </summary>
        private bool checkFolderSent(Microsoft.Office.Interop.Outlook.MAPIFolder tFolder)
        {
            bool iOK = true;
            string tFolderEntryID = null;
            if (tFolder != null)
            {
                try
                {
                    tFolderEntryID = tFolder.EntryID;
                }
                catch
                {
                }
            }
            // Only EntryID is compared here; StoreID plays no part in deciding a duplicate.
            for (var i = 0; i < listViewSentItemsFolder.Items.Count; i++)
            {
                if (tFolderEntryID == listViewSentItemsFolder.Items[i].SubItems[1].Text)
                {
                    string iMessage = "The folder '" + tFolder.FolderPath + "'has already been used. Clik OK to change.";
                    MessageBox.Show(iMessage, assemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    iOK = false;
                    break;
                }
            }
            return iOK;
        }

        /// <summary>
        /// Checks a candidate source (sFolder) and an optional target (tFolder) against the rules
        /// list. A target must not be any row's source, and a source must not be any row's source
        /// or target. It shows one warning and returns false on the first clash.
        /// </summary>
        private bool checkFolder(Microsoft.Office.Interop.Outlook.MAPIFolder tFolder, Microsoft.Office.Interop.Outlook.MAPIFolder sFolder)
        {
            int j = 0;
            string iMessage = null;
            bool iOK = true;
            string sFolderEntryID = null;
            try
            {
                sFolderEntryID = sFolder.EntryID;
            }
            catch
            {
            }
            string tFolderEntryID = null;
            if (tFolder != null)
            {
                try
                {
                    tFolderEntryID = tFolder.EntryID;
                }
                catch
                {
                }
                // A non-null tFolder means buttonAdd has already appended the row for sFolder, so
                // j = 1 leaves that last row out. Example: with 3 rows, only rows 0 and 1 are
                // checked.
                j = 1;
            }
            for (var i = 0; i < listView1.Items.Count - j; i++)
            {
                // The target is compared only with source EntryIDs, so several rows may share one
                // target.
                if (tFolderEntryID == listView1.Items[i].SubItems[1].Text)
                {
                    iMessage = "The folder '" + tFolder.FolderPath;
                }
                else if (sFolderEntryID == listView1.Items[i].SubItems[1].Text || sFolderEntryID == listView1.Items[i].SubItems[4].Text)
                {
                    iMessage = "The folder '" + sFolder.FolderPath;
                }
                if (!string.IsNullOrEmpty(iMessage))
                {
                    iMessage += "'has already been used. Clik OK to change.";
                    break;
                }
            }
            if (!string.IsNullOrEmpty(iMessage))
            {
                MessageBox.Show(iMessage, assemblyName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                iOK = false;
            }
            return iOK;
        }

        /// <summary>
        /// Adds one rule in two steps. The user first picks a source, which is appended as a
        /// partial row; then the user picks a target, which completes that row. Picking a folder
        /// that is already in use repeats the same step. Cancelling the source ends the method, and
        /// cancelling the target removes the partial row.
        /// </summary>
        private void buttonAdd_Click(object sender, System.EventArgs e)
        {
            Microsoft.Office.Interop.Outlook.Folder tFolder = null;
            Microsoft.Office.Interop.Outlook.Folder sFolder = null;
            System.Windows.Forms.ListViewItem tItem = null;
            // Marks the source column and the rules group box so the user can see which folder the
            // next picker asks for.
            markListViewHeader(listView1, 0, true);
            // Blocks for up to 2000 ms, or until the user closes the box, before the picker opens.
            PropertyPage1.AutoClosingMessageBox.Show("Select the SOURCE folder ⏳", assemblyName, 2000);
            var iOK = true;
            do
            {
                iOK = true;
                sFolder = AddinModule.CurrentInstance.OutlookApp.Session.PickFolder() as Microsoft.Office.Interop.Outlook.Folder;
                if (sFolder != null)
                {
                    // tFolder is still null here, so no row is skipped and the new source is
                    // checked against every existing row.
                    iOK = checkFolder(tFolder, sFolder);
                    if (iOK)
                    {
                        tItem = new System.Windows.Forms.ListViewItem(sFolder.FolderPath);
                        tItem.SubItems.Add(sFolder.EntryID);
                        tItem.SubItems.Add(sFolder.StoreID);
                        // Appended before the target is picked, so checkFolder can treat the last
                        // row as the one being built.
                        listView1.Items.Add(tItem);
                        markListViewHeader(listView1, 0, false);
                        // Moves the marker to the target path column (data index 3).
                        markListViewHeader(listView1, 3, true);
                        PropertyPage1.AutoClosingMessageBox.Show("Select the TARGET folder ⏳", assemblyName, 2000);
                        iOK = true;
                        do
                        {
                            iOK = true;
                            tFolder = AddinModule.CurrentInstance.OutlookApp.Session.PickFolder() as Microsoft.Office.Interop.Outlook.Folder;
                            if (tFolder != null)
                            {
                                iOK = checkFolder(tFolder, sFolder);
                            }
                        } while (!iOK);
                        // A null target means the picker was cancelled, because the inner loop
                        // only exits on a cancel or an accepted folder.
                        if (tFolder == null)
                        {
                            listView1.Items[listView1.Items.Count - 1].Remove();
                        }
                        else
                        {
                            // Appends in the order path, EntryID, StoreID, which fills
                            // SubItems[3..5] after the three source subitems.
                            listView1.Items[listView1.Items.Count - 1].SubItems.Add(tFolder.FolderPath);
                            listView1.Items[listView1.Items.Count - 1].SubItems.Add(tFolder.EntryID);
                            listView1.Items[listView1.Items.Count - 1].SubItems.Add(tFolder.StoreID);
                            isDirty = true;
                            OnStatusChange();
                        }
                    }
                }
            } while (!iOK);
			// Clears all marks, whether the rule was added or abandoned.
			markListViewHeader(listView1, 0, false);
		}
		
		/// <summary>
		/// Removes the single selected rule (MultiSelect is off) and marks the page dirty; the
		/// change reaches the registry only on Apply.
		/// </summary>
		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			if (blnRealClick)
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    listView1.SelectedItems[0].Remove();
                    isDirty = true;
                    OnStatusChange();
                }
			}
		}
		
		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableButtons();
		}
		
		private void listViewSentItemsFolder_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableButtons();
		}
		
		/// <summary>
		/// Each Delete button is enabled only while its own list has a selection; both lists'
		/// events share this method.
		/// </summary>
		private void EnableButtons()
		{
			buttonDelete.Enabled = listView1.SelectedItems.Count > 0;
			buttonDeleteSent.Enabled = listViewSentItemsFolder.SelectedItems.Count > 0;
		}
		
		/// <summary>
		/// Saves, clears the dirty flag and tells the host the page is clean, then warns that
		/// Outlook must be restarted for the change to take effect.
		/// </summary>
		private void PropertyPage1_Apply(object sender, System.EventArgs e)
		{
			if (blnRealClick)
			{
				SaveSettings();
				isDirty = false;
				OnStatusChange();
				MessageBox.Show("The operation you selected will not complete until you quit and restart Outlook", assemblyName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
		
		/// <summary>
		/// Writes both lists to the profile key opened with write access. If the key cannot be
		/// opened, nothing is written. Rules are joined with sep1, each as sourceEntryID sep3
		/// sourceStoreID sep2 targetEntryID sep3 targetStoreID; sent folders are EntryID sep3
		/// StoreID, joined with sep1.
		/// </summary>
		private void SaveSettings()
		{
			Microsoft.Win32.RegistryKey skey = null;
			try
            {
				skey = rkey.OpenSubKey(sParam, true);
			}
			catch
            {
			}
			if (!(skey == null))
            {
				// Guards against an empty sParam, which means InitSub never built a profile path.
				if (!string.IsNullOrEmpty(sParam))
                {
					string sString = string.Empty;
					int i = 0;
					foreach (System.Windows.Forms.ListViewItem lv in listView1.Items)
                    {
						// Each subitem read is guarded, so a short or partial row yields empty
						// strings instead of an exception.
						string sEntryID = string.Empty;
						try
                        {
							sEntryID = lv.SubItems[1].Text;
						}
						catch
                        {
						}
						string sStoreID = string.Empty;
						try
                        {
							sStoreID = lv.SubItems[2].Text;
						}
						catch
                        {
						}
						string tEntryID = string.Empty;
						try
                        {
							tEntryID = lv.SubItems[4].Text;
						}
						catch
                        {
						}
						string tStoreID = string.Empty;
						try
                        {
							tStoreID = lv.SubItems[5].Text;
						}
						catch
                        {
						}
						// As grouped, a row is written only when all four IDs are non-empty; other
						// rows are dropped from the saved value.
						if (!(string.IsNullOrEmpty(sEntryID) || string.IsNullOrEmpty(sStoreID) || string.IsNullOrEmpty(tEntryID)) && !string.IsNullOrEmpty(tStoreID))
                        {
							// i counts rows already written, so sep1 goes only between records,
							// never before the first.
							if (i > 0)
                            {
                                sString += new string(AddinModule.CurrentInstance.sep1);
                            }
							sString = sString + sEntryID + new string(AddinModule.CurrentInstance.sep3) + sStoreID + new string(AddinModule.CurrentInstance.sep2) + tEntryID + new string(AddinModule.CurrentInstance.sep3) + tStoreID;
							i++;
						}
					}
					try
					{
						// Overwrites the previous value; an empty list writes an empty string,
						// which InitSub then reads as no rules.
						skey.SetValue("ReplyAndMove_Folders", sString, Microsoft.Win32.RegistryValueKind.String);
					}
					catch
					{
					}
					// Resets the buffer and counter so the sent-items value starts without a
					// leading separator.
					sString = string.Empty;
					i = 0;
					foreach (System.Windows.Forms.ListViewItem lv in listViewSentItemsFolder.Items)
					{
						string sEntryID = string.Empty;
						try
						{
							sEntryID = lv.SubItems[1].Text;
						}
						catch
						{
						}
						string sStoreID = string.Empty;
						try
						{
							sStoreID = lv.SubItems[2].Text;
						}
						catch
						{
						}
						if (!(string.IsNullOrEmpty(sEntryID) || string.IsNullOrEmpty(sStoreID)))
						{
							if (i > 0)
							{
								sString += new string(AddinModule.CurrentInstance.sep1);
							}
							sString = sString + sEntryID + new string(AddinModule.CurrentInstance.sep3) + sStoreID;
							i++;
						}
					}
					try
                    {
						skey.SetValue("ReplyAndMove_SentItemsFolders", sString, Microsoft.Win32.RegistryValueKind.String);
					}
					catch
                    {
					}
				}
				skey.Close();
			}
		}
		
		/// <summary>
		/// Reports isDirty to the host whenever it asks whether the page has unsaved changes.
		/// </summary>
		private void PropertyPage1_Dirty(object sender, AddinExpress.MSO.ADXDirtyEventArgs e)
		{
			e.Dirty = isDirty;
		}
		
		/// <summary>
		/// Wraps InitSub in blnRealClick = false so selection and other events raised while the
		/// lists are rebuilt are not treated as user actions.
		/// </summary>
		private void PropertyPage1_Load(object sender, System.EventArgs e)
		{
			blnRealClick = false;
			InitSub();
			blnRealClick = true;
		}
		
		/// <summary>
		/// Clears both lists and rebuilds them from the registry. The key path is built from the
		/// first two characters of Outlook's Version and the current profile name; for example,
		/// Version "16.0.x" and profile P give Software\Microsoft\Office\16.0\Outlook\Profiles\P
		/// under HKCU. It also sets sParam for SaveSettings.
		/// </summary>
		private void InitSub() {
            string[] aStrings = new string[] { };
			string[] bStrings = new string[] { };
			string[] cStrings = new string[] { };
			listView1.Items.Clear();
			listViewSentItemsFolder.Items.Clear();
			// Puts the version text from AddinModule into the label at the bottom of the page.
			label4.Text = AddinModule.CurrentInstance.getDllNameVersionTag(2);
			Microsoft.Office.Interop.Outlook.NameSpace oNS = null;
			Microsoft.Office.Interop.Outlook._Application ThisApplication = null;
			try
            {
				ThisApplication = AddinModule.CurrentInstance.OutlookApp;
			}
			catch
            {
			}
			if (!(ThisApplication == null))
            {
				// Takes the first two characters only, so the version number is assumed to be two
				// digits.
				string sVersionNo = ThisApplication.Version.Substring(0, 2);
				try
                {
					oNS = ThisApplication.GetNamespace("MAPI");
				}
				catch
                {
				}
				if (!(oNS == null))
                {
					string sProfileName = oNS.CurrentProfileName;
					if (!(string.IsNullOrEmpty(sVersionNo) || string.IsNullOrEmpty(sProfileName)))
                    {
                        sParam = "Software\\Microsoft\\Office\\" + sVersionNo + ".0\\Outlook\\Profiles\\" + sProfileName;
						if (!string.IsNullOrEmpty(sParam))
                        {
							string sSourceEntryID = string.Empty;
							string sSourceStoreID = string.Empty;
							Microsoft.Office.Interop.Outlook.MAPIFolder sFolder = null;
							Microsoft.Office.Interop.Outlook.MAPIFolder tFolder = null;
							Microsoft.Win32.RegistryKey skey = null;
							try
                            {
								// Opened read-only; SaveSettings reopens it with write access.
								skey = rkey.OpenSubKey(sParam);
							}
							catch
                            {
							}
							if (!(skey == null))
                            {
								string sString = null;
								try
                                {
									sString = (string)skey.GetValue("ReplyAndMove_Folders");
								}
								catch
                                {
								}
								string sSentString = null;
								try
                                {
									sSentString = (string)skey.GetValue("ReplyAndMove_SentItemsFolders");
								}
								catch
                                {
								}
								// Closed before folders are resolved, because both strings are
								// already in memory.
								skey.Close();
								if (!string.IsNullOrEmpty(sSentString))
                                {
									// RemoveEmptyEntries skips empty pieces, such as those from
									// doubled separators or a trailing one.
									aStrings = sSentString.Split(AddinModule.CurrentInstance.sep1, StringSplitOptions.RemoveEmptyEntries);
									foreach (string aString in aStrings)
                                    {
										sFolder = null;
										sSourceEntryID = string.Empty;
										sSourceStoreID = string.Empty;
										// Missing IDs stay empty because the index reads are
										// guarded, and getFld then decides whether anything is
										// found.
										cStrings = aString.Split(AddinModule.CurrentInstance.sep3, StringSplitOptions.RemoveEmptyEntries);
										try
                                        {
											sSourceEntryID = cStrings[0];
										}
										catch
                                        {
										}
										try
                                        {
											sSourceStoreID = cStrings[1];
										}
										catch
                                        {
										}
										sFolder = AddinModule.CurrentInstance.getFld(sSourceEntryID, sSourceStoreID, oNS);
										// Entries whose folder cannot be resolved are not listed,
										// so the next save drops them.
										if (!(sFolder == null))
                                        {
											System.Windows.Forms.ListViewItem tItem = new System.Windows.Forms.ListViewItem(sFolder.FolderPath);
											tItem.SubItems.Add(sSourceEntryID);
											tItem.SubItems.Add(sSourceStoreID);
											tItem.ToolTipText = sFolder.FolderPath;
											listViewSentItemsFolder.Items.Add(tItem);
											sFolder = null;
										}
									}
                                }
								if (!string.IsNullOrEmpty(sString))
                                {
									aStrings = sString.Split(AddinModule.CurrentInstance.sep1, StringSplitOptions.RemoveEmptyEntries);
									foreach (string aString in aStrings)
                                    {
										sFolder = null;
										tFolder = null;
										sSourceEntryID = string.Empty;
										sSourceStoreID = string.Empty;
										// bStrings[0] holds the source EntryID/StoreID and
										// bStrings[1] holds the target; each is split again on
										// sep3.
										bStrings = aString.Split(AddinModule.CurrentInstance.sep2, StringSplitOptions.RemoveEmptyEntries);
										cStrings = bStrings[0].Split(AddinModule.CurrentInstance.sep3, StringSplitOptions.RemoveEmptyEntries);
										try
                                        {
											sSourceEntryID = cStrings[0];
										}
										catch
                                        {
										}
										try
                                        {
											sSourceStoreID = cStrings[1];
										}
										catch
                                        {
										}
										sFolder = AddinModule.CurrentInstance.getFld(sSourceEntryID, sSourceStoreID, oNS);
										cStrings = bStrings[1].Split(AddinModule.CurrentInstance.sep3, StringSplitOptions.RemoveEmptyEntries);
										sSourceEntryID = string.Empty;
										sSourceStoreID = string.Empty;
										try
                                        {
											sSourceEntryID = cStrings[0];
										}
										catch
                                        {
										}
										try
                                        {
											sSourceStoreID = cStrings[1];
										}
										catch
                                        {
										}
										tFolder = AddinModule.CurrentInstance.getFld(sSourceEntryID, sSourceStoreID, oNS);
										// A rule is listed only if both its source and its target
										// resolve.
										if (!(sFolder == null || tFolder == null))
                                        {
											System.Windows.Forms.ListViewItem tItem = new System.Windows.Forms.ListViewItem(sFolder.FolderPath);
											tItem.SubItems.Add(sFolder.EntryID);
											tItem.SubItems.Add(sFolder.StoreID);
											tItem.SubItems.Add(tFolder.FolderPath);
											tItem.SubItems.Add(tFolder.EntryID);
											tItem.SubItems.Add(tFolder.StoreID);
											// The tooltip shows both full paths, because the
											// visible columns may be too narrow to show them.
											tItem.ToolTipText = "Source: " + sFolder.FolderPath + System.Environment.NewLine + "Target: " + tFolder.FolderPath;
											listView1.Items.Add(tItem);
											tItem = null;
											sFolder = null;
											tFolder = null;
										}
									}
                                }
							}
						}
					}
					oNS = null;
				}
				ThisApplication = null;
			}
		}
		
		/// <summary>
		/// Adds sent-items folders one at a time, showing the picker again after a duplicate is
		/// refused, until one is accepted or the picker is cancelled.
		/// </summary>
		private void buttonAddSent_Click(object sender, System.EventArgs e)
		{
			Microsoft.Office.Interop.Outlook.Folder tFolder = null;
			System.Windows.Forms.ListViewItem tItem = null;
			markListViewHeader(listViewSentItemsFolder, 0, true);
			PropertyPage1.AutoClosingMessageBox.Show("Select the SENT ITEMS folder ⏳", assemblyName, 2000);
			var iOK = true;
			do
			{
				iOK = true;
				tFolder = AddinModule.CurrentInstance.OutlookApp.Session.PickFolder() as Microsoft.Office.Interop.Outlook.Folder;
				if (tFolder != null)
				{
					iOK = checkFolderSent(tFolder);
					if (iOK)
					{
						tItem = new System.Windows.Forms.ListViewItem(tFolder.FolderPath);
						tItem.SubItems.Add(tFolder.EntryID);
						tItem.SubItems.Add(tFolder.StoreID);
						listViewSentItemsFolder.Items.Add(tItem);
						isDirty = true;
						OnStatusChange();
					}
				}
			} while (!iOK);
			// Clears the column and group box marks whether or not a folder was added.
			markListViewHeader(listViewSentItemsFolder, 0, false);
		}
		
		/// <summary>
		/// Like buttonDelete_Click, but for the sent-items list.
		/// </summary>
		private void buttonDeleteSent_Click(object sender, System.EventArgs e)
		{
			if (blnRealClick)
			{
				if (listViewSentItemsFolder.SelectedItems.Count > 0)
				{
					listViewSentItemsFolder.SelectedItems[0].Remove();
					isDirty = true;
					OnStatusChange();
				}
			}
		}
		
		/// <summary>
		/// First clears the marks from both group boxes and strips the prefix from every column of
		/// lv. When On is true, it then marks the group box for lv and prefixes column columnIndex.
		/// The group box is chosen by whether lv's Name contains "Sent", so renaming the list would
		/// send the mark to the wrong box.
		/// </summary>
		private void markListViewHeader(System.Windows.Forms.ListView lv, int columnIndex, bool On) {
			groupBoxSentItemsFolders.ForeColor = System.Drawing.SystemColors.ControlText;
			groupBoxSentItemsFolders.Text = string.Empty;
			groupBox1.ForeColor = System.Drawing.SystemColors.ControlText;
			groupBox1.Text = string.Empty;
			for (var columnindex = 0; columnindex < lv.Columns.Count; columnindex++)
			{
				lv.Columns[columnindex].Text = lv.Columns[columnindex].Text.Replace(sMarkListViewColumn, "");
			}	
			if (On)
			{
				if (lv.Name.Contains("Sent"))
				{
					groupBoxSentItemsFolders.Text = sMarkGroupBox;
					groupBoxSentItemsFolders.ForeColor = System.Drawing.SystemColors.Highlight;
				}
				else
				{
					groupBox1.Text = sMarkGroupBox;
					groupBox1.ForeColor = System.Drawing.SystemColors.Highlight;
				}
				// Example: with On, column 3 becomes "⬛ The answered email will be moved to"; the
				// next call removes the prefix again with Replace.
				lv.Columns[columnIndex].Text = sMarkListViewColumn + lv.Columns[columnIndex].Text;
			}
		}
		
		/// <summary>
		/// Opens the diagram address in the default handler for that URL.
		/// </summary>
		private void buttonShowFunctionalDiagram_Click(object sender, System.EventArgs e)
		{
			Process.Start("https://www.garnovo.com/images/ReplyAndMoveFunctionalDiagram.png");
		}
		
		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("https://www.garnovo.com");
		}

        /// <summary>
        /// A message box that closes itself after a timeout. Show blocks until the user closes the
        /// box or the timer closes it.
        /// </summary>
        public class AutoClosingMessageBox
        {
            private const int WM_CLOSE = 0x0010;
            System.Threading.Timer _timeoutTimer;
            string _caption;
            [DllImport("user32.dll", SetLastError = true)]
            static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
            AutoClosingMessageBox(string text, string caption, int timeout)
            {
                _caption = caption;
                // A one-shot timer: it fires once after timeout ms, and the Infinite period stops
                // it from repeating.
                _timeoutTimer = new System.Threading.Timer(OnTimerElapsed,
                    null, timeout, System.Threading.Timeout.Infinite);
                // using disposes the timer when MessageBox.Show returns, so a box the user closes
                // early stops the pending callback.
                using (_timeoutTimer)
                    MessageBox.Show(text, caption);
            }
            public static void Show(string text, string caption, int timeout)
            {
                new AutoClosingMessageBox(text, caption, timeout);
            }
            /// <summary>
            /// Runs on a thread-pool thread. It finds a top-level dialog window by its caption
            /// alone and sends WM_CLOSE, which closes the box as if the user had dismissed it. If
            /// no window is found, only the timer is disposed.
            /// </summary>
            void OnTimerElapsed(object state)
            {
                IntPtr mbWnd = FindWindow("#32770", _caption); // lpClassName is #32770 for MessageBox
                if (mbWnd != IntPtr.Zero)
                    SendMessage(mbWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                _timeoutTimer.Dispose();
            }
        }
    }
}
