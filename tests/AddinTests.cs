/*
 * Drives the add-in through Program as Outlook would, against the TestMailbox store. Before each
 * test, Inbox is saved as a source paired with Archive as its target, and Sent Items is saved as
 * the watched sent folder.
 */
using Microsoft.Win32;
using ReplyAndMove.Example;
using Xunit;

namespace ReplyAndMove.Tests
{
    public class AddinTests : TestMailbox
    {
        public AddinTests()
        {
            // The pair is stored as the source id, a comma, then the target id, where each id is
            // entryID\storeID as built by Id.
            SaveSettings(Id(@"\\Mailbox\Inbox") + "," + Id(@"\\Mailbox\Archive"), Id(@"\\Mailbox\Sent Items"));
        }

        [Fact]
        public void RegisterWritesTheAddinsKeyAndUnregisterRemovesIt()
        {
            const string key = @"Software\Microsoft\Office\Outlook\Addins\ReplyAndMove.AddinModule";
            Program.Register(true);
            using (RegistryKey addin = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal("ReplyAndMove (DEMO)", addin.GetValue("FriendlyName"));
                Assert.Equal("See https://www.garnovo.example/replyandmoveaddin.shtml", addin.GetValue("Description"));
                // Program.Run loads an add-in only when 3.Equals(LoadBehavior) holds, which
                // matches only a boxed int, and a DWord value reads back as an int; the kind is
                // checked next for that reason.
                Assert.Equal(3, addin.GetValue("LoadBehavior"));
                Assert.Equal(RegistryValueKind.DWord, addin.GetValueKind("LoadBehavior"));
            }
            Program.Register(false);
            // Unregistering deletes the add-in's whole key, not just its values.
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }

        [Fact]
        public void AReplyInSentItemsMovesItselfAndItsOriginalToTheTarget()
        {
            // The reply's In-Reply-To matches the Message-ID of Inbox/orig.eml, so the add-in
            // connected by Run moves both items to Archive, adding "[DEMO] " to each subject;
            // Subjects sorts by file name, so orig.eml comes before reply.eml.
            Program.Run(App, app => Reply("<a'1@example.com>"));
            Assert.Equal(new[] { "[DEMO] Question", "[DEMO] Re: Question" }, Subjects("Mailbox/Archive"));
            Assert.Empty(Subjects("Mailbox/Inbox"));
            Assert.Empty(Subjects("Mailbox/Sent Items"));
        }

        [Fact]
        public void AReplyWhoseOriginalIsInNoSourceFolderStays()
        {
            // No item in the source folder has this Message-ID, so both items stay where they are.
            Program.Run(App, app => Reply("<other@example.com>"));
            Assert.Equal(new[] { "Re: Question" }, Subjects("Mailbox/Sent Items"));
            Assert.Equal(new[] { "Question" }, Subjects("Mailbox/Inbox"));
        }

        [Fact]
        public void AfterShutdownAReplyMovesNothing()
        {
            // Run calls OnBeginShutdown and Dispose on each add-in after the command, so a reply
            // delivered outside Run must find no live handler.
            Program.Run(App, app => { });
            Reply("<a'1@example.com>");
            Assert.Equal(new[] { "Re: Question" }, Subjects("Mailbox/Sent Items"));
            Assert.Empty(Subjects("Mailbox/Archive"));
        }
    }
}
