// The start: does Outlook's part for the ReplyAndMove add-in and no more.
//   register | unregister               as regasm does
//   options MAILBOX                      Outlook with the add-in loaded opens its Options dialog
//   add MAILBOX FOLDERPATH FILE.eml      an item lands in that folder, as a sent reply lands in Sent Items
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace ReplyAndMove.Example
{
    public static class Program
    {
        /// <summary>
        /// Outlook's COM objects and the WinForms dialogs the add-in shows run on a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : string.Empty;
            if ((command == "register" || command == "unregister") && args.Length == 1)
            {
                Register(command == "register");
            }
            else if (command == "options" && args.Length == 2)
            {
                Run(new Application(args[1], "Outlook"), app => app.ShowOptions());
            }
            else if (command == "add" && args.Length == 4)
            {
                Run(new Application(args[1], "Outlook"), app => ((MailSession)app.Session).GetFolderFromPath(args[2]).Deliver(args[3]));
            }
            else
            {
                Console.Error.WriteLine("usage: ReplyAndMove.Example.exe register | unregister | options MAILBOX | add MAILBOX FOLDERPATH FILE.eml");
                // The exit code is 2 for a bad command line and 0 otherwise.
                return 2;
            }
            return 0;
        }

        // As regasm does: each [ComRegisterFunction] (or [ComUnregisterFunction]) method is called with its type.
        public static void Register(bool register)
        {
            Type attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            foreach (Type t in typeof(AddinModule).Assembly.GetTypes())
            {
                // DeclaredOnly keeps a function inherited from a base class from running once more
                // for each derived type.
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(attribute, false))
                    {
                        method.Invoke(null, new object[] { t });
                    }
                }
            }
        }

        // As Outlook does: each add-in registered with LoadBehavior 3 is loaded and connected, the command runs,
        // then the add-ins are shut down.
        public static void Run(Application app, Action<Application> command)
        {
            List<ADXAddinModule> addins = new List<ADXAddinModule>();
            // CreateSubKey is used so that a missing Addins key gives an empty list rather than a
            // null key.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Outlook\Addins"))
            {
                foreach (string progId in key.GetSubKeyNames())
                {
                    // A subkey counts only if a public, concrete class with a parameterless
                    // constructor in the add-in's assembly has that ProgId, compared without case.
                    // Keys of other add-ins are skipped.
                    Type t = typeof(AddinModule).Assembly.GetTypes()
                        .Where(type => type.IsClass && type.IsVisible && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                        .FirstOrDefault(type => string.Compare(Marshal.GenerateProgIdForType(type), progId, true) == 0);
                    using (RegistryKey addin = key.OpenSubKey(progId))
                    {
                        // LoadBehavior must be a DWORD of 3. 3.Equals matches only a boxed int, so
                        // a string "3" or a missing value leaves the add-in unloaded.
                        if (t != null && 3.Equals(addin.GetValue("LoadBehavior")))
                        {
                            addins.Add((ADXAddinModule)Activator.CreateInstance(t));
                            addins[addins.Count - 1].OnConnection(app);
                        }
                    }
                }
            }
            command(app);
            // Add-ins are shut down in load order, after the command has returned.
            foreach (ADXAddinModule addin in addins)
            {
                addin.OnBeginShutdown();
                addin.Dispose();
            }
        }
    }
}
