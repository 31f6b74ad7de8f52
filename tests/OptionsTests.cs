/*
 * Opens the Options dialog through Program.Run and runs the add-in's page inside it by scripted
 * steps, then checks what the page showed or what it saved in the profile's registry key.
 * ShowOptions starts a WinForms timer before Run blocks in the modal dialog, and each tick runs
 * the current step on the UI thread. The helpers find windows by title among visible forms, and
 * controls by Name or Text inside the newest "Outlook Options" window. Steps return false to wait
 * for a window or an enabled button, so the order of steps is the order of a person's actions.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ReplyAndMove.Example;
using Xunit;

namespace ReplyAndMove.Tests
{
    // The Options page in Outlook's Options dialog, used as a person uses it. The "Select the ... folder"
    // prompts close themselves (through libuser32.so); each step below is tried on every tick of a timer
    // until it returns true, and a click is posted, so that the dialog it opens runs its own loop.
    public class OptionsTests : TestMailbox
    {
        /// <summary>
        /// Index of the next step to try, kept across ticks; xunit builds a new instance for each
        /// test, so it starts at 0.
        /// </summary>
        private int stepsDone;

        private void ShowOptions(params Func<bool>[] steps)
        {
            // If the steps stall, every visible form is closed after 60 seconds, so the modal
            // dialog returns, Run ends, and the assertion below fails on the steps left.
            DateTime deadline = DateTime.Now.AddSeconds(60);
            using (Timer timer = new Timer())
            {
                // A Windows Forms timer ticks on the thread whose message loop is running, here
                // the dialog's, so steps can touch controls directly.
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    if (DateTime.Now > deadline)
                    {
                        OpenForms().ToList().ForEach(form => form.Close());
                    }
                    else if (stepsDone < steps.Length && Window("Outlook Options") != null && steps[stepsDone]())
                    {
                        stepsDone++;
                    }
                };
                timer.Start();
                // Blocks until the Options dialog closes; every step runs from ticks handled
                // inside this call.
                Program.Run(App, app => app.ShowOptions());
            }
            // Passes only if every step returned true before the dialog closed.
            Assert.Equal(steps.Length, stepsDone);
        }

        private static Form[] OpenForms()
        {
            return System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(form => form.Visible).ToArray();
        }

        private static Form Window(string title)
        {
            // When several visible forms share a title, the last one in OpenForms is taken.
            return OpenForms().LastOrDefault(form => form.Text == title);
        }

        private static T Control<T>(string name) where T : Control
        {
            Form dialog = Window("Outlook Options");
            // First searches by Name anywhere under the dialog, then by Text among its direct
            // children; the dialog's OK, Cancel and Apply buttons have no Name set, so they are
            // found by their Text.
            return dialog == null ? null : dialog.Controls.Find(name, true).OfType<T>().FirstOrDefault()
                ?? dialog.Controls.OfType<T>().FirstOrDefault(control => control.Text == name);
        }

        private static bool Click(string name)
        {
            Button button = Control<Button>(name);
            // A disabled button makes the step wait, so Click("Apply") holds until a page reports
            // itself dirty and the dialog enables Apply.
            if (button == null || !button.Enabled)
            {
                return false;
            }
            // The step returns true at once; the click runs later from the message queue, after
            // this tick handler has returned.
            button.BeginInvoke((Action)button.PerformClick);
            return true;
        }

        private static bool Select(string listView)
        {
            ListView list = Control<ListView>(listView);
            // Selects the first row, which in these tests is the only one saved.
            list.Items[0].Selected = true;
            return true;
        }

        private static string[] Rows(string listView)
        {
            // Each row is its column texts joined with "|".
            return Control<ListView>(listView).Items.Cast<ListViewItem>()
                .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text))).ToArray();
        }

        // Picks the folder in the folder dialog; null cancels it.
        private static bool Pick(string folderPath)
        {
            // Returns false until the folder picker is open, so the step waits for it.
            Form dialog = Window("Select Folder");
            if (dialog == null)
            {
                return false;
            }
            if (folderPath == null)
            {
                dialog.CancelButton.PerformClick();
                return true;
            }
            // The picker's only ListBox lists folder paths, so setting SelectedItem to the path
            // picks it.
            dialog.Controls.OfType<ListBox>().Single().SelectedItem = folderPath;
            dialog.AcceptButton.PerformClick();
            return true;
        }

        private static bool CloseMessage()
        {
            // The add-in's message box, found by its title; closing it lets the blocked click
            // return.
            Form box = Window("ReplyAndMove");
            if (box != null)
            {
                box.Close();
            }
            return box != null;
        }

        private void SaveOnePairAndSentItems()
        {
            SaveSettings(Id(@"\\Mailbox\Inbox") + "," + Id(@"\\Mailbox\Archive"), Id(@"\\Mailbox\Sent Items"));
        }

        [Fact]
        public void ThePageShowsTheSavedSettings()
        {
            SaveOnePairAndSentItems();
            string[] pairs = null;
            string[] sentItemsFolders = null;
            string version = null;
            ShowOptions(() =>
            {
                pairs = Rows("listView1");
                sentItemsFolders = Rows("listViewSentItemsFolder");
                version = Control<Label>("label4").Text;
                return Click("Cancel");
            });
            // Each id "entry\store" has its backslash turned into "|", so a row reads
            // sourcePath|entry|store|targetPath|entry|store.
            Assert.Equal(new[] { @"\\Mailbox\Inbox|" + Id(@"\\Mailbox\Inbox").Replace('\\', '|') + @"|\\Mailbox\Archive|" + Id(@"\\Mailbox\Archive").Replace('\\', '|') }, pairs);
            Assert.Equal(new[] { @"\\Mailbox\Sent Items|" + Id(@"\\Mailbox\Sent Items").Replace('\\', '|') }, sentItemsFolders);
            Assert.Equal("ReplyAndMove ver. 1.0.0.0 (DEMO)", version);
        }

        [Fact]
        public void AddingAPairAndASentItemsFolderThenApplySavesThem()
        {
            // The first pick after buttonAdd is the source and the second is the target; the
            // message shown after Apply must be closed before OK can be clicked.
            ShowOptions(
                () => Click("buttonAdd"),
                () => Pick(@"\\Mailbox\Inbox"),
                () => Pick(@"\\Mailbox\Archive"),
                () => Click("buttonAddSent"),
                () => Pick(@"\\Mailbox\Sent Items"),
                () => Click("Apply"),
                CloseMessage,
                () => Click("OK"));
            Assert.Equal(Id(@"\\Mailbox\Inbox") + "," + Id(@"\\Mailbox\Archive"), Setting("ReplyAndMove_Folders"));
            Assert.Equal(Id(@"\\Mailbox\Sent Items"), Setting("ReplyAndMove_SentItemsFolders"));
        }

        [Fact]
        public void PickingASourceAlreadyUsedWarnsAndAsksAgain()
        {
            SaveOnePairAndSentItems();
            bool warned = false;
            ShowOptions(
                () => Click("buttonAdd"),
                () => Pick(@"\\Mailbox\Inbox"),
                () =>
                {
                    // Read while the warning is open: the list still holds only the saved pair, so
                    // the duplicate source was not added.
                    warned = Rows("listView1").Length == 1;
                    return CloseMessage();
                },
                () => Pick(null),
                () => Click("Cancel"));
            Assert.True(warned);
        }

        [Fact]
        public void DeletingTheLastPairAndSentItemsFolderThenApplyClearsThem()
        {
            SaveOnePairAndSentItems();
            ShowOptions(
                () => Select("listView1") && Click("buttonDelete"),
                () => Select("listViewSentItemsFolder") && Click("buttonDeleteSent"),
                () => Click("Apply"),
                CloseMessage,
                () => Click("OK"));
            // After both lists are emptied, Apply writes empty strings rather than removing the
            // values.
            Assert.Equal(string.Empty, Setting("ReplyAndMove_Folders"));
            Assert.Equal(string.Empty, Setting("ReplyAndMove_SentItemsFolders"));
        }
    }
}
