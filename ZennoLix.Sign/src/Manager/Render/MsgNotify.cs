/*
 * Carries render notifications from producers to a consumer. MsgNotify pairs a notification kind
 * and an id with a settable payload, and disposing a message disposes that payload when it is
 * IDisposable. NotifyQueue is a first-in, first-out list guarded by a single lock. Push appends to
 * the tail, but for ScreenshotUpdated it first removes and disposes any queued screenshot message
 * with the same UUID, so each id has at most one pending screenshot.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Sign.Manager.Render
{
	internal class MsgNotify : IDisposable
	{
		#region Enum
		public enum WrapperNotify
		{
			UnKnown = 0,
            /// <summary>
            /// 已讀完影片資訊
            /// </summary>
            LoadCompleted = 1,
            /// <summary>
            /// Updated ScreenShot
            /// </summary>
            ScreenshotUpdated = 2
		}
		#endregion

		#region Member - Attributes
		private MsgNotify.WrapperNotify _type;
		private object _param;
		#endregion

		#region Member - Properties
		private Guid _id = Guid.Empty;
		public Guid UUID { get { return _id; } }
		public MsgNotify.WrapperNotify Type { get { return _type; } }
		/// <summary>
		/// Param can be replaced after construction, and Dispose acts on whatever it holds at that
		/// moment.
		/// </summary>
		public object Param { get { return _param; } set { _param = value; } }
		#endregion

		#region Constructors
		public MsgNotify(Guid id, MsgNotify.WrapperNotify type)
		{
			_id = id;
			_type = type;
		}
		#endregion

		#region Member - Methods
        public void Dispose()
        {
            // A null Param fails the type test, so disposing a message without a payload does
            // nothing.
            if(Param is IDisposable)
            {
                ((IDisposable)Param).Dispose();
            }            
        }
		#endregion
	}

	/// <summary>
	/// Message Queue
	/// 1. Just keep one notify-screenshot in the message queue
	/// </summary>
	internal class NotifyQueue
	{
		#region Members
		private LinkedList<MsgNotify> _list = new LinkedList<MsgNotify>();
		private object queuelock = new object(); // sync lock
		#endregion
		#region Member - Methods
		public void Push(MsgNotify obj)
		{
			lock (queuelock)
			{
                MsgNotify.WrapperNotify type = obj.Type;
                if (type == MsgNotify.WrapperNotify.ScreenshotUpdated)
                {
                    // The next node is read before removal, because a node detached by Remove
                    // reports Next as null and the walk would stop early.
                    for (LinkedListNode<MsgNotify> node = _list.First; node != null; ) 
                    {                        
                        LinkedListNode<MsgNotify> next = node.Next;
                        MsgNotify msg = node.Value;
                        if(msg.Type == type && msg.UUID == obj.UUID)
                        {
                            // The superseded message's payload is disposed here, so whoever pushed
                            // it must not keep using that payload.
                            msg.Dispose();
                            _list.Remove(node);
                        }
                        node = next;
                    }
                }
                // The new screenshot goes to the tail, so it now sits behind messages that were
                // pushed after the one it replaced.
                _list.AddLast(obj);
            }
		}
        public MsgNotify Get()
        {
            lock (queuelock)
            {
                // An empty queue returns null rather than throwing, so callers must check the
                // result.
                if(_list.Count > 0)
                {
                    LinkedListNode<MsgNotify> node = _list.First;
                    _list.RemoveFirst();

                    return  node.Value;
                }
                return null;
            }
        }
        public void Clear()
        {
            lock (queuelock)
            {
                // Queued messages are dropped without calling Dispose on them.
                _list.Clear();
            }
        }
		#endregion
	}
}
