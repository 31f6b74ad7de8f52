// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), which can't be had here:
// the interfaces and delegates as the interop names them, with only the members that ReplyAndMove and
// the Add-in Express stand-in call. Outlook.cs implements them over a mail store kept as a folder on disk.
namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        string Version { get; }
        NameSpace Session { get; }
        NameSpace GetNamespace(string Type);
    }

    public delegate void ApplicationEvents_11_OptionsPagesAddEventHandler(PropertyPages Pages);

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_OptionsPagesAddEventHandler OptionsPagesAdd;
    }

    public interface NameSpace
    {
        string CurrentProfileName { get; }
        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null);
        MAPIFolder PickFolder();
    }

    public interface MAPIFolder
    {
        string EntryID { get; }
        string StoreID { get; }
        string FolderPath { get; }
        Items Items { get; }
    }

    public interface Folder : MAPIFolder
    {
    }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    public interface Items
    {
        object Find(string Filter);
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    public interface MailItem
    {
        string Subject { get; set; }
        PropertyAccessor PropertyAccessor { get; }
        object Move(MAPIFolder DestFldr);
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
    }

    public interface PropertyPages
    {
        void Add(object Page, string Title);
    }

    public interface PropertyPage
    {
        bool Dirty { get; }
        void Apply();
    }

    public interface PropertyPageSite
    {
        void OnStatusChange();
    }
}
