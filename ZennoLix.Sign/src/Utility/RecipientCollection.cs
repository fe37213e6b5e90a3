/*
 * Holds Recipient objects in a non-generic CollectionBase and builds from them an unmanaged array
 * of MapiRecipDesc structures for MAPI interop. Every Add overload creates a Recipient and funnels
 * into Add(Recipient). GetInteropRepresentation returns an InteropRecipientCollection that owns
 * the unmanaged block until Dispose, which releases each marshalled structure and then frees the
 * block. Its Handle must not be used after that.
 */
using System;
using System.Collections;

namespace ZennoLix.Sign.Utility
{

    internal class RecipientCollection : CollectionBase
    {
        public void Add(Recipient value)
        {
            List.Add((object)value);
        }

        public void Add(string address)
        {
            Add(new Recipient(address));
        }

        public void Add(string address, string displayName)
        {
            Add(new Recipient(address, displayName));
        }

        public void Add(string address, MapiMailMessage.RecipientType recipientType)
        {
            Add(new Recipient(address, recipientType));
        }

        public void Add(string address, string displayName,
            MapiMailMessage.RecipientType recipientType)
        {
            Add(new Recipient(address, displayName, recipientType));
        }

        public Recipient this[int index]
        {
            get { return (Recipient)List[index]; }
        }

        internal InteropRecipientCollection GetInteropRepresentation()
        {
            return new InteropRecipientCollection(this);
        }

        internal struct InteropRecipientCollection : IDisposable
        {
            private IntPtr _handle;
            private int _count;

            public InteropRecipientCollection(RecipientCollection outer)
            {
                _count = outer.Count;

                // An empty collection yields a zero Handle, and Dispose then does nothing.
                if (_count == 0)
                {
                    _handle = IntPtr.Zero;
                    return;
                }

                int size = System.Runtime.InteropServices.Marshal.SizeOf(
                    typeof(MapiMailMessage.MAPIHelperInterop.MapiRecipDesc));

                // Recipients are laid out back to back in one block, so if the structure marshals
                // to N bytes, three recipients take 3N bytes and the second starts at offset N.
                _handle = System.Runtime.InteropServices.Marshal.AllocHGlobal(_count * size);

                long pos = _handle.ToInt64();
                foreach (Recipient recipient in outer)
                {
                    // fDeleteOld is false because the newly allocated memory holds no earlier
                    // structure whose fields would need releasing.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(
                        recipient.GetInteropRepresentation(), (IntPtr)pos, false);
                    pos += size;
                }
            }

            public IntPtr Handle
            {
                get { return _handle; }
            }

            public void Dispose()
            {
                if (_handle != IntPtr.Zero)
                {
                    Type recipDescType = typeof(MapiMailMessage.MAPIHelperInterop.MapiRecipDesc);
                    int size = System.Runtime.InteropServices.Marshal.SizeOf(recipDescType);
                    long pos = _handle.ToInt64();
                    for (int i = 0; i < _count; i++)
                    {
                        // DestroyStructure frees memory that marshalling allocated for each
                        // structure's reference fields, such as strings, before the block itself
                        // is released.
                        System.Runtime.InteropServices.Marshal.DestroyStructure((IntPtr)pos, recipDescType);
                        pos += size;
                    }
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(_handle);
                    // Clearing the handle and count makes a repeated Dispose on this instance a
                    // no-op.
                    _handle = IntPtr.Zero;
                    _count = 0;
                }
            }

        }

    }

}
