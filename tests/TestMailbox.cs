/*
 * Each test class derives from this, so xunit builds a fresh mailbox, profile and registration for
 * every test and calls Dispose afterwards. The helpers write .eml items, read subjects back from
 * folder files, build folder ids, and read or write the add-in's settings under the profile's
 * registry key. The assembly attribute runs tests one at a time, since each one registers the
 * add-in under the shared Addins key of HKEY_CURRENT_USER.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReplyAndMove.Tests
{
    // A mailbox of each test's own (Mailbox/Inbox/orig.eml, Mailbox/Sent Items, Mailbox/Archive), opened
    // under a profile of its own, with the add-in registered.
    public class TestMailbox : IDisposable
    {
        /// <summary>
        /// "N" formats the GUID as 32 hex digits, so every instance gets its own directory under
        /// the temp path.
        /// </summary>
        public string Dir = Path.Combine(Path.GetTempPath(), "ReplyAndMove-" + Guid.NewGuid().ToString("N"));
        public Application App;

        public TestMailbox()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "Mailbox", "Sent Items"));
            Directory.CreateDirectory(Path.Combine(Dir, "Mailbox", "Archive"));
            Directory.CreateDirectory(Path.Combine(Dir, "Mailbox", "Inbox"));
            Eml("Mailbox/Inbox/orig.eml", "Question", "Message-ID: <a'1@example.com>");
            // A fresh profile name keeps each test's registry settings apart; ProfileKey is built
            // from it.
            App = new Application(Dir, "Test-" + Guid.NewGuid().ToString("N"));
            // This must come before any Run, because Run loads only the add-ins it finds in the
            // Addins key with LoadBehavior 3.
            Example.Program.Register(true);
        }

        public string ProfileKey
        {
            get { return @"Software\Microsoft\Office\16.0\Outlook\Profiles\" + App.Session.CurrentProfileName; }
        }

        public string Eml(string path, string subject, string idHeader)
        {
            path = Path.Combine(Dir, path);
            // Headers, then a blank line, then the body; Subjects later reads back the first
            // "Subject:" line.
            File.WriteAllText(path, "Subject: " + subject + "\r\n" + idHeader + "\r\nFrom: me@example.com\r\n\r\nText\r\n");
            return path;
        }

        // A sent reply lands in Sent Items.
        public void Reply(string inReplyTo)
        {
            string file = Eml("reply.eml", "Re: Question", "In-Reply-To: " + inReplyTo);
            ((MailSession)App.Session).GetFolderFromPath(@"\\Mailbox\Sent Items").Deliver(file);
        }

        public string[] Subjects(string folder)
        {
            return Directory.GetFiles(Path.Combine(Dir, folder)).OrderBy(f => f)
                .Select(f => File.ReadLines(f).First(l => l.StartsWith("Subject:")).Substring(8).Trim()).ToArray();
        }

        // A folder's ids as the add-in stores them: entryID\storeID.
        public string Id(string folderPath)
        {
            MAPIFolder folder = ((MailSession)App.Session).GetFolderFromPath(folderPath);
            return folder.EntryID + "\\" + folder.StoreID;
        }

        public void SaveSettings(string folders, string sentItemsFolders)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProfileKey, true))
            {
                key.SetValue("ReplyAndMove_Folders", folders);
                key.SetValue("ReplyAndMove_SentItemsFolders", sentItemsFolders);
            }
        }

        public string Setting(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProfileKey))
            {
                // A value that was never written comes back as null.
                return (string)key.GetValue(name);
            }
        }

        public void Dispose()
        {
            // With false, a missing profile key causes no exception.
            Registry.CurrentUser.DeleteSubKeyTree(ProfileKey, false);
            Directory.Delete(Dir, true);
        }
    }
}
