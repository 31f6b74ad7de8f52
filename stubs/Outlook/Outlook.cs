// Stand-in for Outlook itself (the host program), which can't be had here. The mail store is a folder on
// disk: each top-level folder is a store, each folder below it a mail folder, each *.eml file a mail item.
// EntryID is the hex of the folder's path relative to the mailbox, StoreID the hex of the store's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application : _Application, ApplicationEvents_11_Event
    {
        private MailSession session;

        // Opening a profile creates its key where missing, as Outlook does.
        public Application(string mailbox, string profileName)
        {
            session = new MailSession(mailbox, profileName);
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\Profiles\" + profileName).Close();
        }

        public string Version
        {
            // Fixed in this stub, whereas Outlook reports its installed build.
            get { return "16.0.0.0"; }
        }

        public NameSpace Session
        {
            get { return session; }
        }

        public NameSpace GetNamespace(string Type)
        {
            // The namespace type is ignored here, whereas Outlook supports only "MAPI".
            return session;
        }

        public event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;

        // File > Options: the add-ins add their pages, then the dialog is shown.
        public void ShowOptions()
        {
            using (OptionsDialog dialog = new OptionsDialog())
            {
                if (OptionsPagesAdd != null)
                {
                    OptionsPagesAdd(dialog);
                }
                dialog.ShowDialog();
            }
        }
    }

    public class MailSession : NameSpace
    {
        private string mailbox;
        private string profileName;
        private Dictionary<string, MailFolder> folders = new Dictionary<string, MailFolder>();

        public MailSession(string mailbox, string profileName)
        {
            this.mailbox = Path.GetFullPath(mailbox);
            this.profileName = profileName;
        }

        public string CurrentProfileName
        {
            get { return profileName; }
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            string relative = Encoding.UTF8.GetString(Enumerable.Range(0, EntryIDFolder.Length / 2)
                .Select(i => Convert.ToByte(EntryIDFolder.Substring(2 * i, 2), 16)).ToArray());
            string[] names = relative.Split('/');
            // A store's own root folder is refused here, though Outlook gives store roots an
            // EntryID too.
            if (names.Length < 2 || !Directory.Exists(Path.Combine(mailbox, relative))
                || (EntryIDStore != null && string.Compare(Hex(names[0]), (string)EntryIDStore, true) != 0))
            {
                throw new COMException("The folder could not be found: " + EntryIDFolder);
            }
            MailFolder folder;
            if (!folders.TryGetValue(relative, out folder))
            {
                folder = new MailFolder(relative, Path.Combine(mailbox, relative));
                folders.Add(relative, folder);
            }
            return folder;
        }

        // The folder whose FolderPath is \\Store\Folder\Sub.
        public MailFolder GetFolderFromPath(string folderPath)
        {
            return (MailFolder)GetFolderFromID(Hex(folderPath.TrimStart('\\').Replace('\\', '/')));
        }

        public MAPIFolder PickFolder()
        {
            List<string> paths = Directory.GetDirectories(mailbox)
                .SelectMany(store => Directory.GetDirectories(store, "*", SearchOption.AllDirectories))
                .Select(dir => GetFolderFromID(Hex(dir.Substring(mailbox.Length + 1))).FolderPath)
                .OrderBy(path => path, StringComparer.Ordinal).ToList();
            using (Form dialog = new Form())
            {
                ListBox list = new ListBox();
                Button ok = new Button();
                Button cancel = new Button();
                dialog.Text = "Select Folder";
                dialog.ClientSize = new System.Drawing.Size(300, 260);
                list.Bounds = new System.Drawing.Rectangle(10, 10, 280, 205);
                list.Items.AddRange(paths.ToArray());
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Location = new System.Drawing.Point(130, 225);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.Location = new System.Drawing.Point(215, 225);
                dialog.Controls.AddRange(new Control[] { list, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog() != DialogResult.OK || list.SelectedItem == null)
                {
                    return null;
                }
                return GetFolderFromPath((string)list.SelectedItem);
            }
        }

        internal static string Hex(string text)
        {
            return BitConverter.ToString(Encoding.UTF8.GetBytes(text)).Replace("-", "");
        }
    }

    public class MailFolder : Folder
    {
        private string relative;
        private MailItems items;

        internal MailFolder(string relative, string directory)
        {
            this.relative = relative;
            items = new MailItems(directory);
        }

        public string EntryID
        {
            get { return MailSession.Hex(relative); }
        }

        public string StoreID
        {
            get { return MailSession.Hex(relative.Split('/')[0]); }
        }

        public string FolderPath
        {
            get { return "\\\\" + relative.Replace('/', '\\'); }
        }

        public Items Items
        {
            get { return items; }
        }

        // An item lands in this folder (as a sent reply lands in Sent Items): the file is copied in and ItemAdd raised.
        public void Deliver(string emlFile)
        {
            items.Add(emlFile);
        }
    }

    internal class MailItems : Items
    {
        private static Regex filterPattern = new Regex("^@SQL=\"(?<schema>[^\"]+)\" = '(?<value>(?:[^']|'')*)'$");
        private string directory;

        internal MailItems(string directory)
        {
            this.directory = directory;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public object Find(string Filter)
        {
            // Only a single DASL equality is parsed here, whereas Outlook also accepts Jet filters
            // and conditions joined by AND or OR.
            Match match = filterPattern.Match(Filter);
            if (!match.Success)
            {
                throw new COMException("Cannot parse condition: " + Filter);
            }
            string value = match.Groups["value"].Value.Replace("''", "'");
            foreach (string file in Directory.GetFiles(directory, "*.eml").OrderBy(f => f, StringComparer.Ordinal))
            {
                Mail mail = new Mail(file);
                if (value == (string)mail.GetProperty(match.Groups["schema"].Value))
                {
                    return mail;
                }
            }
            return null;
        }

        internal string NewFileName(string name)
        {
            string path = Path.Combine(directory, name);
            for (int n = 1; File.Exists(path); n++)
            {
                path = Path.Combine(directory, Path.GetFileNameWithoutExtension(name) + "-" + n + Path.GetExtension(name));
            }
            return path;
        }

        // Outlook ignores a failing event sink: its exception is written to standard error.
        internal void Add(string emlFile)
        {
            string path = NewFileName(Path.GetFileName(emlFile));
            File.Copy(emlFile, path);
            if (ItemAdd == null)
            {
                return;
            }
            Mail mail = new Mail(path);
            foreach (ItemsEvents_ItemAddEventHandler handler in ItemAdd.GetInvocationList())
            {
                try
                {
                    handler(mail);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }
    }

    internal class Mail : MailItem, PropertyAccessor
    {
        private static Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "http://schemas.microsoft.com/mapi/proptag/0x1035001F", "Message-ID" },
            { "http://schemas.microsoft.com/mapi/proptag/0x1042001F", "In-Reply-To" },
        };
        private string file;

        internal Mail(string file)
        {
            this.file = file;
        }

        public string Subject
        {
            get { return HeaderList.Load(file)["Subject"]; }
            set
            {
                MimeMessage message;
                using (FileStream stream = File.OpenRead(file))
                {
                    message = MimeMessage.Load(stream);
                }
                // The change is written to the file at once, whereas Outlook keeps it until the
                // item's Save is called.
                message.Subject = value;
                message.WriteTo(file);
            }
        }

        public PropertyAccessor PropertyAccessor
        {
            get { return this; }
        }

        public object GetProperty(string SchemaName)
        {
            string header;
            if (!headers.TryGetValue(SchemaName, out header))
            {
                throw new COMException("The property is unknown: " + SchemaName);
            }
            // A header missing from the file gives null here, whereas Outlook raises an error for
            // a property the item lacks.
            return HeaderList.Load(file)[header];
        }

        public object Move(MAPIFolder DestFldr)
        {
            string path = ((MailItems)DestFldr.Items).NewFileName(Path.GetFileName(file));
            // No ItemAdd is raised on the destination folder here, unlike Outlook, which raises it
            // when an item is moved in.
            File.Move(file, path);
            file = path;
            return new Mail(path);
        }
    }
}
