/*
 * Prepares a mail and hands it to the system's Simple MAPI mail program. The message object
 * collects the subject, body, recipients and attachment paths. ShowDialog then starts a background
 * thread in a single-threaded apartment, and that thread converts the recipients and files into
 * native blocks, calls MAPISendMail and frees the blocks afterwards. Recipient turns one address
 * into the native recipient record. The outcome is stored in LastError on that thread rather than
 * returned, so it only means something once the thread has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZennoLix.Sign.Utility
{
    /// <summary>
    /// A mail handed to the system mail program through Simple MAPI (MAPISendMail in MAPI32.DLL):
    /// ShowDialog opens that program's compose window with the subject, body, recipients and
    /// attached files filled in. Where no MAPI is installed the call fails and LastError says why.
    /// </summary>
    internal class MapiMailMessage
    {
        /// <summary>
        /// The MAPI recipient classes.
        /// </summary>
        public enum RecipientType : int
        {
            To = 1
        }

        /// <summary>
        /// Both collections start empty and cannot be replaced, because their setters are private;
        /// callers fill them after construction.
        /// </summary>
        public MapiMailMessage()
        {
            Recipients = new RecipientCollection();
            Files = new List<string>();
        }

        public MapiMailMessage(string subject)
            : this()
        {
            Subject = subject;
        }

        public MapiMailMessage(string subject, string body)
            : this(subject)
        {
            Body = body;
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public RecipientCollection Recipients { get; private set; }

        /// <summary>
        /// Full paths of the files to attach.
        /// </summary>
        public List<string> Files { get; private set; }

        /// <summary>
        /// Why the last ShowDialog failed, or null.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Opens the compose window without waiting for it; MAPI wants a single-threaded apartment,
        /// so the call runs on a thread of its own.
        /// </summary>
        public void ShowDialog()
        {
            // A background thread does not keep the process alive. ShowDialog returns before
            // MAPISendMail runs, so LastError keeps its previous value until this thread sets it.
            var thread = new Thread(_show_mail) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void _show_mail()
        {
            var message = new MAPIHelperInterop.MapiMessage()
            {
                Subject = Subject,
                NoteText = Body
            };

            IntPtr files = IntPtr.Zero;
            try
            {
                // The using block keeps the native recipient array alive until MAPISendMail has
                // returned, and disposes it only after the inner finally has freed the attachment
                // block.
                using (RecipientCollection.InteropRecipientCollection recipients = Recipients.GetInteropRepresentation())
                {
                    try
                    {
                        message.Recipients = recipients.Handle;
                        message.RecipientCount = Recipients.Count;
                        // FileCount is written through the out parameter before any memory is
                        // allocated, so the finally below sees the right count. With no files it
                        // stays 0 and Files is a null pointer.
                        files = _allocate_attachments(out message.FileCount);
                        message.Files = files;

                        // MAPI_LOGON_UI lets MAPI ask for a profile logon, and MAPI_DIALOG shows
                        // the compose window instead of sending the mail silently.
                        int error = MAPIHelperInterop.MAPISendMail(IntPtr.Zero, IntPtr.Zero, message,
                            MAPIHelperInterop.MAPI_LOGON_UI | MAPIHelperInterop.MAPI_DIALOG, 0);
                        // A user who cancels the window gets MAPI_USER_ABORT, which is treated
                        // like success and leaves LastError null. Any other code, such as 2, gives
                        // the text "MAPISendMail failed with code 2".
                        LastError = (error == MAPIHelperInterop.SUCCESS_SUCCESS || error == MAPIHelperInterop.MAPI_USER_ABORT) ?
                            null : string.Format("MAPISendMail failed with code {0}", error);
                    }
                    finally
                    {
                        // Runs even when MAPISendMail throws, so the marshaled paths and the block
                        // are always freed. While files is still IntPtr.Zero it does nothing.
                        _deallocate_attachments(files, message.FileCount);
                    }
                }
            }
            catch (Exception e)
            {
                // DllNotFoundException where the system has no MAPI32.DLL.
                LastError = e.Message;
            }

            // Failures are only written to the trace; nothing is raised on the caller's thread.
            if (LastError != null)
                System.Diagnostics.Trace.WriteLine("MapiMailMessage: " + LastError);
        }

        private IntPtr _allocate_attachments(out int count)
        {
            count = Files.Count;
            if (count == 0)
                return IntPtr.Zero;

            // Entries are packed back to back in one unmanaged block. For 3 files of size s the
            // block is 3*s bytes and entry i starts at offset i*s, which is the array layout
            // behind the Files pointer.
            int size = Marshal.SizeOf(typeof(MAPIHelperInterop.MapiFileDesc));
            IntPtr block = Marshal.AllocHGlobal(count * size);
            for (int i = 0; i < count; i++)
            {
                // Position -1 tells MAPI not to place the attachment at a character position in
                // the body. PathName is the file to read and FileName is only the name shown, so
                // C:\temp\a.pdf gives a.pdf.
                var file = new MAPIHelperInterop.MapiFileDesc()
                {
                    Position = -1,
                    PathName = Files[i],
                    FileName = Path.GetFileName(Files[i])
                };
                // fDeleteOld is false because the memory comes fresh from AllocHGlobal and holds
                // no earlier structure whose strings could be freed.
                Marshal.StructureToPtr(file, new IntPtr(block.ToInt64() + i * size), false);
            }
            return block;
        }

        private static void _deallocate_attachments(IntPtr block, int count)
        {
            if (block == IntPtr.Zero)
                return;

            int size = Marshal.SizeOf(typeof(MAPIHelperInterop.MapiFileDesc));
            for (int i = 0; i < count; i++)
            {
                // DestroyStructure frees the ANSI string copies that StructureToPtr made for
                // PathName and FileName in each entry; FreeHGlobal alone would leave them
                // allocated.
                Marshal.DestroyStructure(new IntPtr(block.ToInt64() + i * size), typeof(MAPIHelperInterop.MapiFileDesc));
            }
            Marshal.FreeHGlobal(block);
        }

        /// <summary>
        /// The Simple MAPI declarations (mapi.h).
        /// </summary>
        internal static class MAPIHelperInterop
        {
            public const int SUCCESS_SUCCESS = 0;
            public const int MAPI_USER_ABORT = 1;
            public const int MAPI_LOGON_UI = 0x00000001;
            public const int MAPI_DIALOG = 0x00000008;

            /// <summary>
            /// MapiMessage is a class, so passing it by value to MAPISendMail marshals a pointer to
            /// the structure, which is the form the native function takes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public class MapiMessage
            {
                public int Reserved;
                public string Subject;
                public string NoteText;
                public string MessageType;
                public string DateReceived;
                public string ConversationID;
                public int Flags;
                public IntPtr Originator;
                public int RecipientCount;
                public IntPtr Recipients;
                public int FileCount;
                public IntPtr Files;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public struct MapiRecipDesc
            {
                public int Reserved;
                public int RecipientClass;
                public string Name;
                public string Address;
                public int EIDSize;
                public IntPtr EntryID;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public struct MapiFileDesc
            {
                public int Reserved;
                public int Flags;
                public int Position;
                public string PathName;
                public string FileName;
                public IntPtr FileType;
            }

            [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
            public static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);
        }
    }

    /// <summary>
    /// One recipient of a MapiMailMessage. Without a display name the address is shown as the
    /// name, which is how MAPI resolves a bare address.
    /// </summary>
    internal class Recipient
    {
        public string Address { get; set; }

        public string DisplayName { get; set; }

        public MapiMailMessage.RecipientType RecipientType { get; set; }

        public Recipient(string address)
            : this(address, null, MapiMailMessage.RecipientType.To)
        {
        }

        public Recipient(string address, string displayName)
            : this(address, displayName, MapiMailMessage.RecipientType.To)
        {
        }

        public Recipient(string address, MapiMailMessage.RecipientType recipientType)
            : this(address, null, recipientType)
        {
        }

        public Recipient(string address, string displayName, MapiMailMessage.RecipientType recipientType)
        {
            Address = address;
            DisplayName = displayName;
            RecipientType = recipientType;
        }

        /// <summary>
        /// Without a display name only Name is filled, holding the address, and Address stays null.
        /// With a display name both fields are set.
        /// </summary>
        internal MapiMailMessage.MAPIHelperInterop.MapiRecipDesc GetInteropRepresentation()
        {
            var interop = new MapiMailMessage.MAPIHelperInterop.MapiRecipDesc()
            {
                RecipientClass = (int)RecipientType
            };

            if (string.IsNullOrEmpty(DisplayName))
            {
                interop.Name = Address;
            }
            else
            {
                interop.Name = DisplayName;
                interop.Address = Address;
            }
            return interop;
        }
    }
}
