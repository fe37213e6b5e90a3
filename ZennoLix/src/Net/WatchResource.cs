using System;
using System.Net;

namespace ZennoLix.Net
{
	/// <summary>
	/// What the upload watchdog watches: the request it may abort and the time of the last
	/// progress the upload made.
	/// </summary>
	public class WatchResource
	{
		private long m_TimeTicks;

		public WatchResource(HttpWebRequest req)
		{
			Req = req;
			Touch();
		}

		public HttpWebRequest Req { get; private set; }

		public DateTime Time
		{
			get { return new DateTime(System.Threading.Interlocked.Read(ref m_TimeTicks)); }
		}

		/// <summary>
		/// Records progress now, so the watchdog's 30-second idle count starts again.
		/// </summary>
		public void Touch()
		{
			System.Threading.Interlocked.Exchange(ref m_TimeTicks, DateTime.Now.Ticks);
		}
	}
}
