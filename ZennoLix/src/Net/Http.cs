/*
 * Wraps HttpWebRequest to send GET, POST, PUT and multipart POST requests and return the status
 * code, the response body and the server's Date header. Every public static entry point builds a
 * stream from its string or file and hands it to a new HttpClient, which sets up the request,
 * uploads the body on an asynchronous callback while the calling thread waits, and then reads the
 * response synchronously. A separate watchdog thread aborts the request when the upload stalls.
 * Network failures are retried inside Send. The Try* and Upload* entry points turn a failed send
 * into BadRequest instead of letting HttpException reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;

namespace ZennoLix.Net
{
	/// <summary>
	/// Send raises this around WebException, IOException and ArgumentException. Get, Post and Put
	/// pass it on to the caller, while _try_send catches it and returns BadRequest.
	/// </summary>
	public class HttpException : Exception
	{
	  public HttpException (string message, Exception innerException) : base(message, innerException)
	  {
	  }
	}

	public class Http
	{
		/// <summary>
		/// MultipartPost goes out with the HTTP verb POST, but the file body is wrapped in a
		/// multipart/form-data envelope.
		/// </summary>
		private enum Method
		{
			Get,
			Post,
			MultipartPost,
			Put,
		};

		/// <summary>
		/// Used as the ReadWriteTimeout and WriteTimeout for uploads, and as the whole request
		/// timeout by UploadByPut.
		/// </summary>
		const int g_BufferWriteTimeout = 10000;
		const int g_DefaultRetryInterval = 1500;
		/// <summary>
		/// Used by _watchdog_service: a request whose upload has not been touched for this many
		/// milliseconds is aborted.
		/// </summary>
		const int g_WatchdogBufferWriteTimeout = 30000;

		/// <summary>
		/// Only static members are exposed, so the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private Http()
		{
		}

		/// <summary>
		/// server_time receives the parsed Date response header, or DateTime.MinValue when the
		/// header is missing or cannot be parsed.
		/// </summary>
		public static HttpStatusCode Get(Uri url, string post_string,
			int timeout, int retry, ref string response_body, ref DateTime server_time)
		{
			// A single empty element means there are no extra form fields. Only the multipart
			// branch of Send reads this array, and it needs at least two elements to emit a field.
			string[] contentDisposition = new string[] { string.Empty };
			return new HttpClient().Send(Method.Get, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		// 自行檢查回應中的本機時間
		public static HttpStatusCode Get(Uri url, string post_string,
			Dictionary<string, string> headers, int timeout, int retry, ref string response_body)
		{
			string[] contentDisposition = new string[] { string.Empty };
			DateTime server_time = DateTime.MinValue;
			HttpClient httpClient = new HttpClient();
			// The headers are stored on the client and copied into the request after the
			// method-specific setup in Send.
			httpClient.setHeaders(headers);
			return httpClient.Send(Method.Get, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		// Post
		public static HttpStatusCode Post(Uri url, string post_string,
			Dictionary<string, string> headers, int timeout, int retry, ref string response_body)
		{
			string[] contentDisposition = new string[] { string.Empty };
			DateTime server_time = DateTime.MinValue;
			HttpClient httpClient = new HttpClient();
			httpClient.setHeaders(headers);
			return httpClient.Send(Method.Post, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		public static HttpStatusCode Put(Uri url, string post_string,
			Dictionary<string, string> headers, int timeout, int retry, ref string response_body)
		{
			string[] contentDisposition = new string[] { string.Empty };
			DateTime server_time = DateTime.MinValue;
			HttpClient httpClient = new HttpClient();
			httpClient.setHeaders(headers);
			return httpClient.Send(Method.Put, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		public static HttpStatusCode Get(Uri url, string post_string,
			int timeout, int retry, ref string response_body)
		{
			string[] contentDisposition = new string[] { string.Empty };
			DateTime server_time = DateTime.MinValue;
			return new HttpClient().Send(Method.Get, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		/// <summary>
		/// Retries go through Send's own loop, with the default 1500 ms pause between attempts.
		/// </summary>
		public static HttpStatusCode Post(Uri url, string post_string,
			int timeout, int retry, ref string response_body)
		{
			return Post(url, post_string, timeout, retry, g_DefaultRetryInterval, ref response_body);
		}

		public static HttpStatusCode Post(Uri url, string post_string,
			int timeout, int retry, int retry_interval, ref string response_body)
		{
			string[] contentDisposition = new string[] { string.Empty };
			DateTime server_time = DateTime.MinValue;
			// retry_interval is the sleep in milliseconds before each repeated attempt.
			return new HttpClient().Send(Method.Post, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, retry_interval, ref response_body, ref server_time);
		}

		public static HttpStatusCode Put(Uri url, string post_string,
			int timeout, int retry, ref string response_body)
		{
			string[] contentDisposition = new string[] { string.Empty };
			DateTime server_time = DateTime.MinValue;
			return new HttpClient().Send(Method.Put, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		public static bool UploadByMultipart(FileInfo file, Uri url, string targetFileName, long offset, int timeout, CheckAbortDelegate isAborted)
		{
			string response_body = string.Empty;
			return UploadByMultipart(file, url, targetFileName, offset, timeout, ref response_body, isAborted);
		}

		public static bool UploadByMultipart(FileInfo file, Uri url, string targetFileName, long offset, int timeout, ref string response_body, CheckAbortDelegate isAborted)
		{
			string[] contentDisposition = new string[] { string.Empty };
			return UploadByMultipart(file, contentDisposition, url, targetFileName, offset, timeout, ref response_body, isAborted);
		}

		// Support StorageV5 API.
		public static bool UploadByMultipart(FileInfo file, string[] contentDisposition, Uri url, string targetFileName, long offset, int timeout, ref string response_body, CheckAbortDelegate isAborted)
		{

			// The FileStream stays open until Send has returned, because the upload callback reads
			// from it while Send waits.
			using (FileStream fs = file.OpenRead())
			{
				DateTime server_time = DateTime.MinValue;
				// With retry 0, any WebException becomes an HttpException, so a failed upload
				// returns false without a second attempt. Only 200 OK counts as success.
				HttpStatusCode status = _try_send(Method.MultipartPost, url, fs, contentDisposition, offset, targetFileName, timeout, 0, null, isAborted, 0, ref response_body, ref server_time);
				return status == HttpStatusCode.OK;
			}
		}

		public static bool UploadByPut(FileInfo file, Uri url, CookieContainer cookie, long offset, int speedLimit, CheckAbortDelegate isAborted)
		{
			using (FileStream fs = file.OpenRead())
			{
				string[] contentDisposition = new string[] { string.Empty };
				string response_body = string.Empty;
				DateTime server_time = DateTime.MinValue;
				// The file is sent as a PUT with up to 3 retries. The 10 s buffer timeout doubles
				// as the request timeout, and speedLimit is in bytes per second, where 0 means no
				// throttle.
				HttpStatusCode status = _try_send(Method.Put, url, fs, contentDisposition, offset, string.Empty, Http.g_BufferWriteTimeout, speedLimit, cookie, isAborted, 3, ref response_body, ref server_time);

				return status == HttpStatusCode.OK;
			}
		}

		// Http.Post 的 retry 屬於 Http.HttpClient.Send 內的 overload 10.0.2.X 重試。
		// 本函式屬於 end user 重試。
		public static HttpStatusCode TryGet(Uri url, string post_string,
			int timeout, int retry, ref string response_body)
		{
			DateTime server_time = DateTime.MinValue;
			return TryGet(url, post_string, timeout, retry, ref response_body, ref server_time);
		}

		public static HttpStatusCode TryGet(Uri url, string post_string,
			int timeout, int retry, ref string response_body, ref DateTime server_time)
		{
			string[] contentDisposition = new string[] { string.Empty };
			// Unlike Get, an HttpException from Send is converted to BadRequest here instead of
			// being thrown.
			return _try_send(Method.Get, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		public static HttpStatusCode TryPost(Uri url, string post_string,
			int timeout, int retry, ref string response_body)
		{
			string[] contentDisposition = new string[] { string.Empty };
			DateTime server_time = DateTime.MinValue;
			return _try_send(Method.Post, url,
				new MemoryStream(Encoding.UTF8.GetBytes(post_string)), contentDisposition,
				0, string.Empty, timeout, 0, null, null, retry, ref response_body, ref server_time);
		}

		// Http.Post 的 retry 屬於 Http.HttpClient.Send 內的 overload 10.0.2.X 重試。
		// 本函式屬於 end user 重試。
		private static HttpStatusCode _try_send(Method method, Uri url, Stream upstream, string[] contentDisposition, long offset, string multipartFileName, int timeout, int speedLimit, CookieContainer cookie, CheckAbortDelegate isAbort, int retry, ref string response_body, ref DateTime server_time)
		{
			try
			{
				return new HttpClient().Send(method, url, upstream,
					contentDisposition, offset, multipartFileName, timeout, speedLimit,
					cookie, isAbort, retry, ref response_body, ref server_time);
			}
			catch (HttpException)
			{
				// Only HttpException is mapped. Any other exception type escapes to the caller.
				return HttpStatusCode.BadRequest;
			}
		}

		// The abort procedure of request-in-processing is unreliable when using BeginGetRequestStream to make any GET/POST request.
		// Here we adopt a watchdog strategy if upload stream hang up more than 30 seconds.
		private static void _watchdog_service(object obj)
		{
			// The loop polls once per second. The abort below makes the pending request fail,
			// which in turn lets the blocked upload callback and Send continue.
			HttpWebRequest req = ((WatchResource)obj).Req;
			DateTime now;
			DateTime updateTime;
			do
			{
				Thread.Sleep(1000);
				updateTime = ((WatchResource)obj).Time;
				now = DateTime.Now;
			} while ((now - updateTime) < new TimeSpan(0, 0, 0, 0, g_WatchdogBufferWriteTimeout));

			// Force close timeout connections.
			req.Abort();
		}

		/// <summary>
		/// Holds the per-request state that Send and _upload_callback share across threads. Send
		/// resets it at the start of each attempt, so one instance handles one request and its
		/// retries at a time.
		/// </summary>
		class HttpClient
		{
			/// <summary>
			/// Send waits on this event, and _upload_callback sets it once the upload has finished
			/// or failed.
			/// </summary>
			ManualResetEvent m_Done;
			Stream m_UploadStream;
			Method m_Method;
			CheckAbortDelegate m_IsAbort;
			Dictionary<string, string> m_Headers;
			/// <summary>
			/// The multipart preamble and closing boundary are built in Send and written by the
			/// callback before and after the file bytes.
			/// </summary>
			byte[] m_PostHead;
			byte[] m_PostEnd;
			/// <summary>
			/// Starts as RequestCanceled. It becomes Success only when the callback writes the
			/// whole body without an exception.
			/// </summary>
			WebExceptionStatus m_Result;
			WatchResource m_WatchResource;
			int m_SpeedLimit;

			public void setHeaders (Dictionary<string, string> headers) {
				m_Headers = headers;
			}

			public HttpStatusCode Send(Method method, Uri url, Stream upstream, string[] contentDisposition, long offset, string multipartFileName, int timeout, int speedLimit, CookieContainer cookie, CheckAbortDelegate isAbort, int retry, ref string response_body, ref DateTime server_time)
			{
				return Send(method, url, upstream, contentDisposition, offset, multipartFileName, timeout, speedLimit, cookie, isAbort, retry, g_DefaultRetryInterval, ref response_body, ref server_time);
			}

			public HttpStatusCode Send(Method method, Uri url, Stream upstream, string[] contentDisposition, long offset, string multipartFileName, int timeout, int speedLimit, CookieContainer cookie, CheckAbortDelegate isAbort, int retry, int retry_interva, ref string response_body, ref DateTime server_time)
			{
				// A fresh event and fresh watch state for every attempt, including the recursive
				// retries.
				m_Done = new ManualResetEvent(false);
				m_UploadStream = upstream;
				m_Method = method;
				m_IsAbort = isAbort;
				m_Result = WebExceptionStatus.RequestCanceled;
				m_SpeedLimit = speedLimit;
				HttpStatusCode status = HttpStatusCode.BadRequest;
				HttpWebRequest req = _create_request_common(url);
				HttpWebResponse res = null;
				m_WatchResource = new WatchResource(req);

				if (offset < 0L)
				{
					// A negative offset is treated as 0, so the upload starts from the beginning
					// of the stream.
					offset = 0L;
				}
				bool network_error = false;

				long posEof = upstream.Length;
				long remainSize = upstream.Length - offset;
				// An offset at or past the end of a non-empty stream yields BadRequest before any
				// request is made. For example, length 100 with offset 100 gives remainSize 0. An
				// empty stream passes this check.
				if (remainSize < 1L && posEof > 0L)
				{
					return HttpStatusCode.BadRequest;
				}
				switch (method)
				{
					// ContentLength is never set for GET, so it keeps HttpWebRequest's default of
					// -1. The upload branch below is then skipped and post_string is not sent.
					case Method.Get:
						req.Timeout = timeout;
						req.Method = "GET";
						break;
					case Method.Post:
						req.Timeout = timeout;
						req.Method = "POST";
						req.ContentLength = upstream.Length;

						//Upstream/Request 是 json 格式嗎？
						upstream.Position = 0;
						// Reading the whole stream to test for JSON moves Position to the end.
						// Send sets Position back to offset just before the upload starts.
						string jsonCandidate = new StreamReader(upstream, Encoding.UTF8).ReadToEnd();
						try
						{
							// Any text that Json.NET parses is sent as application/json. Text it
							// rejects, such as f29=a&f30=b, falls back to form encoding.
							Newtonsoft.Json.JsonConvert.DeserializeObject(jsonCandidate);
							req.ContentType = "application/json";
						}
						catch (Newtonsoft.Json.JsonReaderException)
						{
							//Control /api/v2/events
							//f29=req.126f3f&f30=Hello%20World!
							req.ContentType = "application/x-www-form-urlencoded";
						}
						break;
					case Method.MultipartPost:
						// The boundary comes from the current tick count in hex, so each attempt
						// uses a different boundary.
						string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
						string boundaryHead = "--" + boundary + "\r\n";
						string boundaryEnd = "\r\n--" + boundary + "--";
						string propertyHead = string.Empty;
						// The array is read as name/value pairs, and each pair becomes one form
						// field ahead of the file part. An odd trailing element is ignored.
						for (int i = 0; i + 1 < contentDisposition.Length; i = i + 2)
						{
							propertyHead += "Content-Disposition: form-data; name=\"" + contentDisposition[i] + "\"\r\n\r\n" + contentDisposition[i + 1] + "\r\n--" + boundary + "\r\n";
						}
						// The field text is later used as a string.Format template, so literal
						// braces in field values are doubled to keep them from being read as
						// placeholders.
						propertyHead = propertyHead.Replace("{", "{{").Replace("}", "}}");
						propertyHead += "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
						// {0} and {1} become the part name "data" and the file name given by the
						// caller.
						string postHead = string.Format(propertyHead, "data", multipartFileName);
						m_PostHead = Encoding.UTF8.GetBytes(boundaryHead + postHead);
						m_PostEnd = Encoding.UTF8.GetBytes(boundaryEnd);
						req.Timeout = timeout;
						req.ReadWriteTimeout = g_BufferWriteTimeout;
						req.ContentType = "multipart/form-data; boundary=" + boundary;
						req.Method = "POST";
						// The declared length must match the bytes written exactly, because write
						// buffering is off. It covers the rest of the file after offset plus the
						// multipart head and tail.
						req.ContentLength = remainSize + m_PostHead.Length + m_PostEnd.Length;
						break;
					case Method.Put:
						req.Timeout = timeout;
						req.ReadWriteTimeout = g_BufferWriteTimeout;
						req.Method = "PUT";
						req.ContentType = string.Empty;
						// The length is the whole stream length, and cookies are attached only for
						// PUT.
						req.ContentLength = upstream.Length;
						req.CookieContainer = cookie;
						break;
					default:
						throw new WebException("Method \"" + method.ToString() + "\" not support.");
				}

				// Headers are added outside the try block below, so an exception from Headers.Add
				// reaches the caller unwrapped.
				if (m_Headers != null) {
					foreach (KeyValuePair<string, string> header in m_Headers) {
						req.Headers.Add (header.Key, header.Value);
					}
				}

				try
				{
					Thread watchProcess = new Thread(_watchdog_service);
					// A body is uploaded only when ContentLength is positive. GET and empty bodies
					// go straight to GetResponse.
					if (req.ContentLength > 0)
					{
						// Positioning happens here because the JSON check above may have moved the
						// stream. Retries also restart from offset.
						upstream.Position = offset;
						watchProcess.Start(m_WatchResource);
						req.BeginGetRequestStream(_upload_callback, req);
						// Blocks until the callback sets m_Done, which it does after writing or
						// after catching a write error.
						m_Done.WaitOne();
						if (watchProcess.IsAlive)
						{
							watchProcess.Abort();
						}
						// A write that ended with anything other than Success becomes a
						// WebException, so it goes through the retry logic below.
						if (m_Result != WebExceptionStatus.Success)
						{
							throw new WebException("HttpClient asynchronous writing error.", m_Result);
						}
					}

					// The abort check runs again after the upload, because the callback only stops
					// writing and does not fail the request.
					if (m_IsAbort != null && m_IsAbort())
					{
						throw new WebException("Aborted by player manager.", WebExceptionStatus.RequestCanceled);
					}

					res = (HttpWebResponse)req.GetResponse();
					status = res.StatusCode;
					// The Date header is parsed with the invariant culture. Missing or unparseable
					// values leave server_time as MinValue.
					string[] date = res.Headers.GetValues("Date");
					if (date == null || date.Length == 0
						|| DateTime.TryParse(date[0], System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out server_time) == false)
					{
						server_time = DateTime.MinValue;
					}
					using (Stream stream = res.GetResponseStream())
					{
						using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
						{
							response_body = reader.ReadToEnd();
						}
					}
				}
				catch (WebException web) //When response is not 200 OK, WebException is thrown.
				{
					// For token URLs, an error response is treated as a normal result: its status
					// and body are returned without retrying or throwing.
					if (url.AbsoluteUri.IndexOf("oauth2/token") >= 0 && web.Response != null)
					{//Wrong username or password
						status = ((HttpWebResponse)web.Response).StatusCode;
						using (Stream stream = web.Response.GetResponseStream())
						{
							using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
							{
								response_body = reader.ReadToEnd();
							}
						}
					}
					else
					{
						// Only failures that are neither timeouts nor 401 count as network errors
						// and qualify for retry.
						if (web.Status != WebExceptionStatus.Timeout && status != HttpStatusCode.Unauthorized)
						{
							// Timeout or 401 is not an network error. remove retry.
							network_error = true;
						}
						// Without a retryable error, or with no retries left, the WebException is
						// wrapped and thrown.
						if (!network_error || retry == 0)
						{
							throw new HttpException("WebException", web);
						}
					}
				}
				catch (IOException io)
				{
					throw new HttpException("IOException", io);
				}
				catch (ArgumentException arg)
				{
					throw new HttpException("ArgumentException", arg);
				}
				catch (System.Threading.ThreadStateException)
				{
				}
				finally
				{
					// The cleanup runs before any retry, so each attempt's response and request
					// are closed before the next one starts.
					if (res != null)
					{
						res.Close();
						res = null;
					}
					if (req != null)
					{
						req.Abort();
						req = null;
					}
				}
				if (network_error && retry > 0)
				{
					Thread.Sleep(retry_interva);
					// The same stream and offset are reused with retry reduced by one. For
					// example, retry 3 allows up to 4 attempts, each after a 1500 ms pause by
					// default.
					return Send(method, url, upstream, contentDisposition, offset, multipartFileName, timeout, speedLimit, cookie, isAbort, retry - 1, retry_interva, ref response_body, ref server_time);
				}
				return status;
			}

			/// <summary>
			/// Runs on a thread-pool thread once the request stream is available. It writes the
			/// multipart head if any, the stream from its current position in 8 KB blocks, and then
			/// the tail.
			/// </summary>
			private void _upload_callback(IAsyncResult asynchronousResult)
			{
				HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
				try
				{
					DateTime sendTime = DateTime.Now;
					DateTime baseTime = DateTime.Now;
					int sleepTime = 1;
					const int samples = 16;
					double ticks;
					double ticksCap = 0.0;
					int ticksCount = 0;
					byte[] buffer = new byte[8192];
					using (Stream requestStream = req.EndGetRequestStream(asynchronousResult))
					{
						requestStream.WriteTimeout = g_BufferWriteTimeout;
						if (m_Method == Method.MultipartPost)
						{
							requestStream.Write(m_PostHead, 0, m_PostHead.Length);
						}
						if (m_SpeedLimit != 0)
						{//Bytes/Sec
							// With the limit in bytes/s, this gives about the milliseconds needed
							// per 8 KB buffer. For example, a limit of 716800 gives 8192000 / 716800
							// + 1 = 12 ms.
							const int bufferInByte = 8192 * 1000;
							sleepTime = bufferInByte / m_SpeedLimit + 1;
							// This is the target time in seconds for 16 buffers of 8 KB. At 716800
							// bytes/s it is 8 / 716800 * 16 * 1024 ≈ 0.18 s; a faster batch makes
							// the sleep grow by 1 ms.
							ticksCap = (double)8 / m_SpeedLimit * samples * 1024;
						}
						int len;
						while (0 < (len = m_UploadStream.Read(buffer, 0, buffer.Length)))
						{
							// An abort stops the copy loop early. m_Result can still end up as
							// Success, and Send then reports the abort through the check after the
							// upload.
							if (m_IsAbort != null && m_IsAbort())
							{
								//Break if abort flags is triggered;
								break;
							}
							// Marks progress for the watchdog before each write, so only a write
							// that stalls for the whole watchdog period gets the request aborted.
							m_WatchResource.Touch();
							requestStream.Write(buffer, 0, len);
							sendTime = DateTime.Now;
							if (ticksCap != 0)
							{
								// Every 16th write, the time since the last sample is compared
								// with ticksCap: finishing faster adds 1 ms to the sleep, and
								// finishing slower removes 1 ms, down to a minimum of 1.
								if (ticksCount % samples == 0)
								{
									ticks = (sendTime - baseTime).TotalSeconds;
									baseTime = sendTime;
									if (ticks < ticksCap)
									{
										//Slow down
										sleepTime = sleepTime + 1;
									}
									else
									{
										if (sleepTime > 1)
										{
											//Speed up
											sleepTime = sleepTime - 1;
										}
									}
								}
								ticksCount = ticksCount + 1;
								Thread.Sleep(sleepTime);
							}
						}
						if (m_Method == Method.MultipartPost)
						{
							// The closing boundary is skipped after an abort, so the multipart
							// body stays incomplete.
							if (m_IsAbort == null || !m_IsAbort())
							{
								requestStream.Write(m_PostEnd, 0, m_PostEnd.Length);
							}
						}
						requestStream.Flush();
						requestStream.Close();
					}
					m_Result = WebExceptionStatus.Success;
				}
#pragma warning disable
				catch (IOException io)
				{
					// These catches record the failure kind for Send instead of letting it escape
					// on the callback thread.
					m_Result = WebExceptionStatus.SendFailure;
				}
				catch (TimeoutException timeout)
				{
					m_Result = WebExceptionStatus.Timeout;
				}
				catch (WebException web)
				{
					m_Result = web.Status;
				}
#pragma warning restore
				// Reached after success or any of the caught exceptions, which releases Send from
				// WaitOne.
				m_Done.Set();
			}

			private static HttpWebRequest _create_request_common(Uri url)
			{
				// Every request is made without a proxy, without keep-alive and over HTTP/1.0.
				// With write buffering off, the body is streamed and must match ContentLength.
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				req.Proxy = null;
				req.AllowWriteStreamBuffering = false;
				req.KeepAlive = false;
				req.ProtocolVersion = HttpVersion.Version10;
				return req;
			}
		}
	}
}
