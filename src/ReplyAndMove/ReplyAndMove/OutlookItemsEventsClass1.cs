/*
 * Handles items added to the sent-items folders listed in AddinModule. When a sent mail item
 * carries an in-reply-to ID, ItemAdd looks at the configured source folders in pair order. It
 * searches each one for the message whose Internet message ID matches, using GetItemfromMessageId.
 * At the first source folder that holds the original, both the original and the reply are moved to
 * that pair's destination folder. Before the move, both subjects are prefixed with "[DEMO]". The
 * remaining folder events have no handling.
 */
using System;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;

namespace ReplyAndMove
{
    public class OutlookItemsEventsClass1: AddinExpress.MSO.ADXOutlookItemsEvents
    {
        /// <summary>
        /// The names mark these as the Internet message ID and in-reply-to property tags. They are
        /// used both for reading with PropertyAccessor and inside the DASL search filter.
        /// </summary>
        private const string sPR_INTERNET_MESSAGE_ID_PropTag = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
        private const string sPR_IN_REPLY_TO_ID_PropTag = "http://schemas.microsoft.com/mapi/proptag/0x1042001F";

        public OutlookItemsEventsClass1(AddinExpress.MSO.ADXAddinModule module) : base(module){}
        public override void ItemAdd(object item, object sourceFolder)
        {
            Outlook.MailItem outReplyMail = null;
            string sInReplyToID = null;
            // Items that are not MailItem leave sInReplyToID null, so nothing else happens.
            if (item is Outlook.MailItem)
            {
                try
                {
                    outReplyMail = item as Outlook.MailItem;
                }
                catch { }
                if (outReplyMail != null)
                {
                    try
                    {
                        // A failed read, such as on mail sent fresh rather than as a reply, is
                        // swallowed and leaves the ID null.
                        sInReplyToID = outReplyMail.PropertyAccessor.GetProperty(sPR_IN_REPLY_TO_ID_PropTag) as string;
                    }
                    catch { }
                }
            }
            if (!String.IsNullOrEmpty(sInReplyToID))
            {
                Outlook.MAPIFolder srcFolder = null;
                try
                {
                    srcFolder = sourceFolder as Outlook.MAPIFolder;
                }
                catch { }
                if (srcFolder != null)
                {
                    string folderEntryID = null;
                    try
                    {
                        folderEntryID = srcFolder.EntryID;
                    }
                    catch { }
                    if (!String.IsNullOrEmpty(folderEntryID))
                    {
                        // These lists are filled once by AddinModule_AddinInitialize and are only
                        // read here.
                        int sentFoldersCount = AddinModule.CurrentInstance.listSentItemsFoldersEntryIDs.Count;
                        if (sentFoldersCount > 0)
                        {
                            Outlook.NameSpace outlNs = null;
                            MAPIFolder fromFlder = null;
                            MAPIFolder toFlder = null;
                            Outlook.MailItem origMail = null;
                            object obj = null;
                            object objReturnedInAnswer = null;
                            object objMoveToReturned = null;
                            for (int k = 0; k < sentFoldersCount; k++)
                            {
                                // Compares entry IDs case-insensitively and ignores the store ID.
                                // Only the first matching sent folder is processed.
                                if (string.Compare(folderEntryID, AddinModule.CurrentInstance.listSentItemsFoldersEntryIDs[k], true) == 0)
                                {
                                    outlNs = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
                                    int handledFoldersCount = AddinModule.CurrentInstance.listHandledFoldersEntryIDs.Count;
                                    // Walks the pairs: i-1 is the source and i is its destination.
                                    // With four stored IDs, i is 1 (pair 0,1) and then 3 (pair
                                    // 2,3).
                                    for (int i = 1; i < handledFoldersCount; i += 2)
                                    {
                                        fromFlder = null;
                                        try
                                        {
                                            fromFlder = outlNs.GetFolderFromID(AddinModule.CurrentInstance.listHandledFoldersEntryIDs[i - 1], AddinModule.CurrentInstance.listHandledFoldersStoreIDs[i - 1]);
                                        }
                                        catch { }
                                        if (fromFlder != null)
                                        {
                                            origMail = null;
                                            obj = null;
                                            try
                                            {
                                                // Searches the whole source folder for the message
                                                // this one replies to.
                                                obj = GetItemfromMessageId(fromFlder.Items, sPR_INTERNET_MESSAGE_ID_PropTag, sInReplyToID);
                                            }
                                            catch { }
                                            if (obj != null)
                                            {
                                                try
                                                {
                                                    origMail = obj as Outlook.MailItem;  //We have the original email already
                                                }
                                                catch { }
                                            }
                                            if (origMail != null)
                                            {
                                                toFlder = null;
                                                try
                                                {
                                                    toFlder = outlNs.GetFolderFromID(AddinModule.CurrentInstance.listHandledFoldersEntryIDs[i], AddinModule.CurrentInstance.listHandledFoldersStoreIDs[i]);
                                                }
                                                catch { }
                                                if (toFlder != null)
                                                {
                                                    // The Contains check keeps the tag from being added
                                                    // twice. For example, " Re: Hi " becomes "[DEMO] Re:
                                                    // Hi", and a later pass leaves it unchanged.
                                                    string demoTag = "[DEMO]";
                                                    if (outReplyMail.Subject == null)
                                                    {
                                                        outReplyMail.Subject = demoTag;
                                                    }
                                                    else if (!outReplyMail.Subject.Contains(demoTag))
                                                    {
                                                        outReplyMail.Subject = demoTag + " " + outReplyMail.Subject.Trim();
                                                    }
                                                    if (origMail.Subject == null)
                                                    {
                                                        origMail.Subject = demoTag;
                                                    }
                                                    else if (!origMail.Subject.Contains(demoTag))
                                                    {
                                                        origMail.Subject = demoTag + " " + origMail.Subject.Trim();
                                                    }
                                                    objReturnedInAnswer = null;
                                                    objMoveToReturned = null;
                                                    try
                                                    {
                                                        // A failed move is tried once more, and a second
                                                        // failure is ignored. The original is moved before
                                                        // the reply.
                                                        objReturnedInAnswer = origMail.Move(toFlder);  
                                                    }
                                                    catch
                                                    {
                                                        try
                                                        {
                                                            objReturnedInAnswer = origMail.Move(toFlder);
                                                        }
                                                        catch { }
                                                    }
                                                    try
                                                    {
                                                        // The reply goes to the same destination as the
                                                        // original.
                                                        objMoveToReturned = outReplyMail.Move(toFlder);
                                                    }
                                                    catch
                                                    {
                                                        try
                                                        {
                                                            objMoveToReturned = outReplyMail.Move(toFlder);
                                                        }
                                                        catch { }
                                                    }
                                                }
                                                // Stops at the first source folder holding the
                                                // original, even if its destination could not be
                                                // resolved. Later pairs are then not searched.
                                                break;
                                            }
                                        }
                                    }
                                    // Leaves the sent-folder loop after the matching folder has
                                    // been handled.
                                    break;
                                }
                            }
                            // Releases whatever COM references these variables still hold once the
                            // loops have ended.
                            if (obj != null)
                            {
                                Marshal.ReleaseComObject(obj);
                            }
                            if (objReturnedInAnswer != null)
                            {
                                Marshal.ReleaseComObject(objReturnedInAnswer);
                            }
                            if (objMoveToReturned != null)
                            {
                                Marshal.ReleaseComObject(objMoveToReturned);
                            }
                            if (origMail != null)
                            {
                                Marshal.ReleaseComObject(origMail);
                            }
                            if (fromFlder != null)
                            {
                                Marshal.ReleaseComObject(fromFlder);
                            }
                            if (toFlder != null)
                            {
                                Marshal.ReleaseComObject(toFlder);
                            }
                            if (outlNs != null)
                            {
                                Marshal.ReleaseComObject(outlNs);
                            }
                        }
                    }
                }
            }
        }

        // PR_INTERNET_MESSAGE_ID_PropTag 
        // http://schemas.microsoft.com/mapi/proptag/0x1035001F
        public object GetItemfromMessageId(Outlook.Items oItems, string sPropTag, string _messageId)
        {
            object obj = null;
            // Doubles single quotes so the ID stays inside the quoted filter literal, turning a'b
            // into a''b.
            string safeMessageId = _messageId == null ? null : _messageId.Replace("'", "''");
            // Produces @SQL="<tag>" = '<id>'. Items.Find returns the first match, or null when
            // none matches.
            string filter = string.Format("@SQL=\"" + sPropTag + "\" = '{0}'", safeMessageId);
            try
            {
                obj = oItems.Find(filter);
            }
            catch { }

            return obj;
        }

        /// <summary>
        /// These events need no action, so the overrides are left empty.
        /// </summary>
        public override void ItemChange(object item, object sourceFolder)
        {
        }

        public override void ItemRemove(object sourceFolder)
        {
        }

        public override void BeforeFolderMove(object moveTo, object sourceFolder, ADXCancelEventArgs e)
        {
        }

        public override void BeforeItemMove(object item, object moveTo, object sourceFolder, ADXCancelEventArgs e)
        {
        }
    }
}
