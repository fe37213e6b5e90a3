/*
 * Prepares presentations for a render engine and tracks their loading. A prepare copies the
 * presentation into a temporary edit directory and writes the script library tags into its index
 * HTML. It then counts a shared per-presentation LoadInfo, asks RenderEngineWrapper to open the
 * file, and polls until the entry is marked complete. A background thread drains the shared notify
 * queue. A load-completed message fills in element, theme, text and image data on first load, then
 * runs a single BackgroundWorker that renders static-content and background images and marks the
 * entry complete. Screenshot messages refresh thumbnails and raise ThumbnailUpdated on every
 * registered parser. Startup must run before any prepare, and Close tears down the handlers, the
 * notify thread and the engine.
 */
using ZennoLix.Sign.Manager.Render;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace ZennoLix.Sign.Manager 
{
	public class PresentationParser : IDisposable
	{
		/// <summary>
		/// Raised on the notify thread from _wrapper_screenshotUpdated, which invokes it on every
		/// parser in s_object, not just the one that prepared the presentation.
		/// </summary>
		public event ThumbnailUpdatedHandler ThumbnailUpdated;

		/// <summary>
		/// Seconds PreparePresentation polls for load completion; with 12, a load still incomplete
		/// after 12 s makes the prepare return false.
		/// </summary>
		private static double TIMEOUT_FOR_PREPARE_PRESENTATION = 12;
		/// <summary>
		/// Filled by Startup in a fixed order; _insertJavascriptLibToFile emits one script tag per
		/// entry in that same order, so jquery.js comes before the other three.
		/// </summary>
		private static List<Uri> s_listJSLib = new List<Uri>();

		/// <summary>
		/// Keyed by presentation UUID and shared by all parsers; Count rises once per
		/// PreparePresentation and falls once per _release_parseInfo, each pairing with one
		/// Init/Uninit on the engine.
		/// </summary>
		private static ConcurrentDictionary<Guid, LoadInfo> s_mapLoadInfo = new ConcurrentDictionary<Guid, LoadInfo>();
		/// <summary>
		/// Registry of live parsers, filled by the constructor and emptied by Dispose, used only to
		/// broadcast thumbnail updates.
		/// </summary>
		private static ConcurrentDictionary<Guid, PresentationParser> s_object = new ConcurrentDictionary<Guid, PresentationParser>();

		/// <summary>
		/// Keeps one entry per successful call past the index check, duplicates included, so
		/// Dispose releases exactly as many counts as were added.
		/// </summary>
		private List<Guid> _parsedPresentationID = new List<Guid>();

		/// <summary>
		/// The id that DoTask routes to; each PreparePresentation overwrites it, so it is the most
		/// recently prepared presentation.
		/// </summary>
		public Guid LastPresentationID { get { return _lastPresentationID; } private set { _lastPresentationID = value; } }
		private Guid _lastPresentationID = Guid.Empty;

		/// <summary>
		/// The non-atomic creation and setup logic of a presentation parser. 
		/// This id is used to find its corresponding LoadInfo* in wrapper notify handler.
		/// </summary>
		/// <remarks>
		/// (1)PlayerController_Base.SetPresentation() will:
		/// (i)First, decide to create a PrestentationParser* with specific creation logic
		/// (ii)Then call the function to prepare (tell C++ to parse) the presentation
		/// (2)A presentation may be loaded multiple times. Therfore, C# Presentation* can hold multiple C++ PresentationThreadInfo*
		/// </remarks>
		private Guid _parserid = Guid.NewGuid();

		/// <remarks>
		/// the initialize of c# thread and C++ thread are splitted
		/// </remarks>
		public static void Startup(string dirSignLibData)
		{
			// setup background thread
			{
				// Handlers are attached once per Startup call and detached with equal delegates in
				// Close.
				s_bgw_generateScreenShotTopBg.DoWork += new DoWorkEventHandler(bgw_generateScreenShotTopBg_DoWork);
				s_bgw_generateScreenShotTopBg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_generateScreenShotTopBg_RunWorkerCompleted);
			}

			// base Javascript Library
			{
				// Each relative path is combined with the data directory and turned into a file
				// URI, whose AbsoluteUri later becomes a script src.
				s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\jquery.js")));
				s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\fontdetect.js")));
				s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\rgbcolor.js")));
				s_listJSLib.Add(new Uri(Path.Combine(dirSignLibData, @"javascript\iatemplatelib.js")));
			}

			// wrapper notify thread
			{
				// _wrapper_notify never returns; making the thread background lets the process
				// exit without it.
				s_threadWrapperNotify = new Thread(new ThreadStart(_wrapper_notify));
				s_threadWrapperNotify.Name = "PresentationParser.WrapperNotify";
				s_threadWrapperNotify.IsBackground = true;
				s_threadWrapperNotify.Start();

				// encapsulate everything -> do wait here
				while (!s_threadWrapperNotify.IsAlive)
				{ }
			}

			//renderengine main thread and notify queue
			RenderEngineWrapper.NotifyQueue = s_queueWrapperNotify;
			// The notify queue was handed to the wrapper just above, before the engine starts, so
			// the engine has somewhere to post notifications.
			RenderEngineWrapper.Startup();
		}


		/// <summary>
		/// Clearing all loaded presentation in b.g. threads.
		/// </summary>
		public static void Close()
		{
			// background thread: terminate first.
			{
				// Removing works with new delegate instances because delegate equality compares
				// target and method.
				s_bgw_generateScreenShotTopBg.DoWork -= new DoWorkEventHandler(bgw_generateScreenShotTopBg_DoWork);
				s_bgw_generateScreenShotTopBg.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(bgw_generateScreenShotTopBg_RunWorkerCompleted);
			}

			// wrapper thread : terminate second
			if (s_threadWrapperNotify != null)
			{
				// Abort only requests termination, so the loop repeats it every 50 ms until the
				// thread is no longer alive.
				while (s_threadWrapperNotify.IsAlive)
				{
					if (s_threadWrapperNotify.IsAlive)
					{
						s_threadWrapperNotify.Abort();
					}
					Thread.Sleep(50);
				}
			}
			s_threadWrapperNotify = null;

			// Runs after the notify thread has stopped; each presentation is uninitialised Count
			// times to balance the Init calls of prepares that were never released.
			foreach (var pair in s_mapLoadInfo)
			{
				Guid key = pair.Key;
				LoadInfo value = pair.Value;

				for (int i = 0; i < value.Count; i++)
				{
					RenderEngineWrapper.Uninit(key);
				}
			}

			// The engine closes only after every per-presentation Uninit has been issued.
			RenderEngineWrapper.Close();

			// After these clears, surviving parsers get no thumbnail events and their Dispose
			// finds nothing to release or remove.
			s_mapLoadInfo.Clear();
			s_object.Clear();
		}

		/// <summary>
		/// Clearing all loaded presentation that is not yet active (Count==0 -> no parser is using it)
		/// </summary>
		public static void ReleaseCache()
		{
			// ConcurrentDictionary allows TryRemove during enumeration; only entries whose Count
			// is zero or below are dropped before the engine releases its own cache.
			foreach(var pair in s_mapLoadInfo)
			{
				Guid presentationID = pair.Key;
				if (pair.Value.Count <= 0)
				{
					LoadInfo outInfo = null;
					s_mapLoadInfo.TryRemove(presentationID, out outInfo);
				}
			}


			RenderEngineWrapper.ReleaseCache();
		}

		/// <summary>
		/// Load the client-side JSlibrary, attempt to load the thumbnail and basic information of a Presentation
		/// </summary>
		/// <returns></returns>
		private readonly static object preparelock = new object();
		/// <summary>
		/// The static lock serialises prepares across all parsers, so one prepare that is waiting
		/// on a load blocks the others for up to the timeout; returns true once the load is
		/// complete or was already complete.
		/// </summary>
		public bool PreparePresentation(ref Model.Presentation p)
		{
			lock (PresentationParser.preparelock)
			{
				// Yields TmpPath\ToEdit\<UUID>, and is empty only when p is null.
				string sDirEdit = PresentationParser.GetEditDir(p);

				if (String.IsNullOrEmpty(sDirEdit))
				{
					System.Diagnostics.Debug.Assert(false);
					return false;
				}

				DirectoryInfo dirEdit = new DirectoryInfo(sDirEdit);

				// File copying
				if (!System.IO.Directory.Exists(sDirEdit))
				{
					// When opening presentation, copy current presentation dir into temperary path, for C++ to parse.
					DirectoryIO.Copy(p.FullPath, sDirEdit, true);
				}

				// Only top-level files are searched, by exact name; a missing index or an I/O
				// failure makes the prepare fail before any count is taken.
				FileInfo fileIndex = null;
				try
				{
					fileIndex = dirEdit.GetFiles().FirstOrDefault(f => f.Name == Presentation.STR_INDEX_HTML);
					if (fileIndex == null)
					{
						return false;
					}
				}
				catch
				{
					return false;
				}

				// Replace leaves the file unchanged when TEMPLATE_LIB_KEY is absent, so rewriting
				// an edit directory that was already injected adds no second set of tags.
				Uri uriTemplateLocal = new Uri(fileIndex.FullName);

				// inject Javascript template
				// Javascript-C# connection fails on some situation due to Javascript not being loaded
				_insertJavascriptLibToFile(uriTemplateLocal);

				// The id is recorded before the count is taken, and no return lies between them,
				// which keeps Dispose balanced with AddOrUpdate.
				_parsedPresentationID.Add(p.UUID);
				LastPresentationID = p.UUID;

				Debug.Print("PresentationParser.PreparePresentation() Load: id:{0} ", p.UUID.ToString());


				// C# thread : get results from Wrapper thread, which is notified by another thread
				LoadInfo newInfo = s_mapLoadInfo.AddOrUpdate(LastPresentationID, new LoadInfo(p) { Count = 1 },
																   (key, oldValue) => { ++oldValue.Count; return oldValue; });

				// AddOrUpdate either creates the entry with Count 1 or increments the existing
				// count; Presentation is then replaced so the notify thread works on this caller's
				// object.
				newInfo.Presentation = p;

				// One Init per prepare, matched later by one Uninit in _release_parseInfo or
				// Close.
				RenderEngineWrapper.Init(LastPresentationID);

				// The assignment stores the already-loaded state into IsLoadComplete; only when it
				// is false is a Task_Open queued and completion polled roughly every millisecond.
				if (false == (newInfo.IsLoadComplete = p.IsLoaded && RenderEngineWrapper.IsLoadedComplete(LastPresentationID)))
				{
					TimeSpan timeoutForLoadExternalResource = TimeSpan.FromSeconds(TIMEOUT_FOR_PREPARE_PRESENTATION);
					Stopwatch timer = Stopwatch.StartNew();

					RenderEngineWrapper.DoTask(p.UUID, new Task_Open() { Filepath = uriTemplateLocal });
					while (newInfo.IsLoadComplete == false)
					{
						// Leaving early on removal or timeout still keeps the recorded id, count
						// and Init, which Dispose later releases.
						if (!s_mapLoadInfo.ContainsKey(LastPresentationID))
							return false;

						if (timer.Elapsed > timeoutForLoadExternalResource)
						{
							return false;
						}

						Thread.Sleep(1);
					}

					// 此時前端已經載入
					TemplateManager.SleepForLoadingPlayItemPreview(p);
				}

				return true;
			}
		}

		/// <summary>
		/// Drops the entry without calling Uninit; a prepare polling this id returns false, and a
		/// later _release_parseInfo for it does nothing.
		/// </summary>
		public static bool RemovePresentation(Guid presentationID)
		{
			LoadInfo outValue;
			return s_mapLoadInfo.TryRemove(presentationID, out outValue);
		}


		public PresentationParser()
		{
			while (!s_object.TryAdd(_parserid, this))
			{ }
		}

		/// <summary>
		/// Dispose calls GC.SuppressFinalize, so this runs only for parsers that were never
		/// disposed.
		/// </summary>
		~PresentationParser()
		{
			Dispose();
		}

		public void Dispose()
		{
			// Releases once per recorded prepare, so an id prepared twice gives back both counts
			// and both engine inits.
			foreach (Guid id in _parsedPresentationID)
			{
				_release_parseInfo(id);

			}
			_parsedPresentationID.Clear();


			GC.SuppressFinalize(this);

			s_object.TryRemove(_parserid, out _);
		}

		/// <summary>
		/// Simplified task doing interface.
		/// </summary>
		/// <param name="task"></param>
		/// <returns></returns>
		public bool DoTask(ProcessingTask task)
		{
			// Opening is reserved for PreparePresentation, which also sets up the count and waits
			// for completion.
			if (task is Task_Open)
			{
				System.Diagnostics.Debug.Assert(false);
				return false;
			}

			LoadInfo info;
			// Fails when the last prepared presentation has no entry or is still loading;
			// otherwise the engine's result is returned as is.
			if (!s_mapLoadInfo.TryGetValue(LastPresentationID, out info))
				return false;

			if (info.IsLoadComplete == false)
				return false;

			return RenderEngineWrapper.DoTask(LastPresentationID, task);
		}



		/// <summary>
		/// - To Edit = present packaet temperarily generated
		///             用到這個路徑今天(讓 C++ 來 Parse)，自然是因為這個路徑已經堆出一個完整的 Presentation。
		/// </summary>
		private static readonly string STR_TO_EDIT = "ToEdit";

		/// <summary>
		/// For example, a TmpPath of T and UUID U give T\ToEdit\U; the directory is not created
		/// here.
		/// </summary>
		public static string GetEditDir(Model.Presentation p)
		{
			if (p == null)
				return String.Empty;

			return Path.Combine(Settings.GetInstance().TmpPath, STR_TO_EDIT, p.UUID.ToString());
		}

		public static string GetEditUserResourceImg(Model.Presentation p)
		{
			string dirEdit = PresentationParser.GetEditDir(p);
			if (String.IsNullOrEmpty(dirEdit))
				return String.Empty;

			return Path.Combine(dirEdit, Model.Presentation.STR_USER_RESOURCE, Model.Presentation.STR_IMAGE);
		}


		/// <summary>
		/// Notifications are handled one at a time; a null from Get only leads to the 10 ms sleep,
		/// unknown types are ignored, and each notify is disposed after handling.
		/// </summary>
		private static void _wrapper_notify()
		{
			while (true)
			{
				using (MsgNotify notify = s_queueWrapperNotify.Get())
				{
					if (notify != null)
					{
						switch (notify.Type)
						{
							case MsgNotify.WrapperNotify.LoadCompleted:
								{
									_wrapper_loadCompleted(notify.UUID);
								}
								break;

							case MsgNotify.WrapperNotify.ScreenshotUpdated:
								{
									// Param is cast to Image; the handler below works on a clone
									// of it.
									_wrapper_screenshotUpdated(notify.UUID, (Image)notify.Param);
								}
								break;
						}
					}
				}
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Unknown ids are ignored. The setup block runs only on first load, pushing theme, element
		/// positions and visibility, text and preview images to the engine; the thumbnail worker
		/// runs in every case.
		/// </summary>
		private static void _wrapper_loadCompleted(Guid idPresentation)
		{
			LoadInfo info;
			if (!s_mapLoadInfo.TryGetValue(idPresentation, out info))
				return;

			// 當前景件尚未 Parse 時就會執行這邊
			if (info.Presentation.IsLoaded == false)
			{
				_initElementBaseInfo(ref info);
				_initTheme(ref info);

				info.Presentation.Load();

				RenderEngineWrapper.DoTask(info.Presentation.UUID, new Task_Set_Theme(info.Presentation.CurrentTheme));

				// 設定 Text。
				Dictionary<string, string> mapText = new Dictionary<string, string>();

				Dictionary<string, Tuple<Uri, Color>> mapImage = new Dictionary<string, Tuple<Uri, Color>>();

				foreach (var itemId in info.Presentation.ElementIDs)
				{
					ElementBaseInfo eleContent;
					if (false == info.Presentation.GetElementBaseInfo(itemId, out eleContent))
						continue;

					// Only dynamic elements get layout pushed; an empty rectangle is skipped so
					// the engine keeps its own position for it.
					if (eleContent.PositionType == ElementBaseInfo.POSITION_TYPE.Dynamic)
					{
						if (eleContent.Rect != Rectangle.Empty)
						{
							RenderEngineWrapper.DoTask(info.Presentation.UUID, new Task_Set_ElementRectangle(itemId, eleContent.Rect));
						}

						RenderEngineWrapper.DoTask(info.Presentation.UUID, new Task_Set_Display(itemId, eleContent.Display == ElementBaseInfo.Visibility.display ? Task_Set_Display.DisplayType.inline : Task_Set_Display.DisplayType.none));
					}

					// Text without a value and playloops without a preview are skipped; a logo
					// always gets its visibility from IsLogoEnabled but an image only when a
					// preview exists; other types get nothing here.
					switch (eleContent.ElementType)
					{
						case Model.ELEMENT_TYPE.Text:
							{
								string str = info.Presentation.GetText(itemId);
								if (str == null)
									continue;

								mapText.Add(itemId, str);
							}
							break;
						case Model.ELEMENT_TYPE.Playloop:
							{
								Playitem item = null;
								Uri image = null;
								Color colorbackground = Color.Transparent;
								// Only the first playloop item, index 0, supplies the preview.
								if (info.Presentation.GetPlayloopItem(out item, itemId, 0))
								{
									TemplateManager.GetPreviewImage(item, eleContent.Rect, out colorbackground, out image);
								}

								if (image == null)
									continue;

								mapImage.Add(itemId, Tuple.Create(image, colorbackground));
							}
							break;
						case Model.ELEMENT_TYPE.Logo:
							{
								RenderEngineWrapper.DoTask(info.Presentation.UUID, new Task_Set_Display(itemId, info.Presentation.IsLogoEnabled ? Task_Set_Display.DisplayType.inline : Task_Set_Display.DisplayType.none));

								Uri image = null;
								Color colorbackground;

								TemplateManager.GetPreviewImage(info.Presentation.GetLogo(itemId).Item, eleContent.Rect, out colorbackground, out image);
								if (image != null)
								{
									mapImage.Add(itemId, Tuple.Create(image, colorbackground));
								}
							}
							break;
					}
				}

				// Text and images each go in one batched JS task, sent only when non-empty.
				if (mapText.Count > 0)
				{
					RenderEngineWrapper.DoTask(info.Presentation.UUID, new Render.JSTask.JSTask_Set_Text(mapText));
				}

				if (mapImage.Count > 0)
				{
					RenderEngineWrapper.DoTask(info.Presentation.UUID, new Render.JSTask.JSTask_Set_Image(mapImage));
				}
			}

			// generate and save the thumbnail
			s_bgw_generateScreenShotTopBg.RunWorkerAsync(info);

			// Blocks the notify thread until RunWorkerCompleted sets the event; this keeps the
			// single worker idle before the next RunWorkerAsync call, which a busy worker would
			// reject.
			s_bgw_generateScreenShotTopBg_doneEvent.WaitOne();
		}


		/// <summary>
		/// One worker shared by every presentation; the event starts unsignalled and resets itself
		/// after each release.
		/// </summary>
		private static BackgroundWorker s_bgw_generateScreenShotTopBg = new BackgroundWorker();
		private static AutoResetEvent s_bgw_generateScreenShotTopBg_doneEvent = new AutoResetEvent(false);

		/// <summary>
		/// Load snapshot from disk or generate one and save.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void bgw_generateScreenShotTopBg_DoWork(object sender, DoWorkEventArgs e)
		{
			// The argument is the LoadInfo passed by _wrapper_loadCompleted; anything else ends
			// the run with no result.
			LoadInfo info = e.Argument as LoadInfo;

			if (info == null)
				return;

			// Returning without a result leaves IsLoadComplete false, which ends the waiting
			// prepare through its map check.
			if (!s_mapLoadInfo.TryGetValue(info.Presentation.UUID, out _))
				return;

			// static content
			if (false == File.Exists(info.Presentation.ImgStaticContentPath.LocalPath))
			{
				// Static content is rendered only when its file is missing, from Text and Playloop
				// ids only; a failed save asserts and leaves ImgStaticContent unset, and the load
				// still completes.
				List<string> listIdPlayloop = new List<string>();
				List<string> listIdText = new List<string>();
				foreach (var key in info.Presentation.ElementIDs)
				{
					switch (info.Presentation.GetElementType(key))
					{
						case Model.ELEMENT_TYPE.Text:
							listIdText.Add(key);
							break;
						case Model.ELEMENT_TYPE.Playloop:
							listIdPlayloop.Add(key);
							break;
					}

				}

				using (var taskStaticContent = new Task_Generate_StaticContent(listIdPlayloop.ToArray(), listIdText.ToArray()))
				{
					if (RenderEngineWrapper.DoTask(info.Presentation.UUID, taskStaticContent) && taskStaticContent.Result)
					{
						try
						{
							taskStaticContent.imgStaticContent.Save(info.Presentation.ImgStaticContentPath.LocalPath);
							info.Presentation.ImgStaticContent = taskStaticContent.imgStaticContent;
						}
						catch (Exception)
						{
							System.Diagnostics.Debug.Assert(false);
						}
					}
				}
			}

			// background
			if (false == File.Exists(info.Presentation.ImgBackgroundPath.LocalPath))
			{
				// The background is rendered from every element id, again only when its file is
				// missing.
				using (var taskBackgoundImage = new Task_Generate_BackgoundImage(info.Presentation.ElementIDs.ToArray()))
				{
					if (RenderEngineWrapper.DoTask(info.Presentation.UUID, taskBackgoundImage) && taskBackgoundImage.Result)
					{
						try
						{
							taskBackgoundImage.BackgroundImage.Save(info.Presentation.ImgBackgroundPath.LocalPath);
							info.Presentation.BackgoundImage = taskBackgoundImage.BackgroundImage;
						}
						catch (Exception)
						{
							System.Diagnostics.Debug.Assert(false);
						}
					}
				}
			}

			// A non-null Result is what lets the completed handler mark the entry loaded.
			e.Result = info;
		}

		/// <summary>
		/// Load snapshot from disk or generate one and save. - Completed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void bgw_generateScreenShotTopBg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// On error or a missing result the entry stays incomplete, but the event is still set
			// so the notify thread can continue.
			LoadInfo info = e.Error == null ? e.Result as LoadInfo : null;
			if (info != null)
			{
				info.IsLoadComplete = true;
			}

			s_bgw_generateScreenShotTopBg_doneEvent.Set();
		}

		/// <summary>
		/// Proceeds only for a complete entry whose rectangles refresh; the clone handed to
		/// UpdateThumbnail is disposed as soon as that call returns.
		/// </summary>
		private static void _wrapper_screenshotUpdated(Guid id, Image img)
		{
			LoadInfo info;
			if (!_wrapper_Updated(id, out info))
				return;

			using (Image clone = (Image)img.Clone())
			{
				info.Presentation.UpdateThumbnail(clone);
			}

			// Every registered parser is notified with the presentation id, whichever one prepared
			// it.
			foreach (var pair in s_object)
			{
				if (pair.Value.ThumbnailUpdated != null)
				{
					pair.Value.ThumbnailUpdated(id);
				}
			}
		}


		/// <summary>
		/// Get Info that to be set
		/// </summary>
		/// <param name="id"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		private static bool _wrapper_Updated(Guid id, out LoadInfo info)
		{
			// Short-circuit order means the rectangle refresh, which updates element positions,
			// runs only for existing, complete entries.
			return s_mapLoadInfo.TryGetValue(id, out info) && info.IsLoadComplete && _updateElementRect(ref info);
		}

		/// <summary>
		/// For example, an element of type "playloop" with an empty contentFilter gets Media;
		/// ["text","media"] gives Text|Media; unrecognised filter strings are ignored;
		/// enableChangePos true gives Dynamic.
		/// </summary>
		private static void _initElementBaseInfo(ref LoadInfo info)
		{
			Task_Get_AllElementStaticInfo taskBaseInfo = new Task_Get_AllElementStaticInfo();
			if (RenderEngineWrapper.DoTask(info.Presentation.UUID, taskBaseInfo))
			{
				foreach (var element in taskBaseInfo.listElement)
				{
					string id = element.id;

					// example JSON: [{ "positiontype": "dynamic", "elementtype": "playloop", "groupname": "layerA13","contentfilter": ["text", "media"]},, ... ]




					ElementBaseInfo info_new = new ElementBaseInfo()
					{
						GroupName = element.groupname,
						ZIndex = element.ZIndex,
						PositionType = element.enableChangePos ? ElementBaseInfo.POSITION_TYPE.Dynamic : ElementBaseInfo.POSITION_TYPE.Static,
						ContentFilter = CONTENT_FILTER.None,
					};

					switch (element.elementtype)
					{
						case "text": info_new.ElementType = ELEMENT_TYPE.Text; break;
						case "playloop":
							{
								info_new.ElementType = ELEMENT_TYPE.Playloop;

								if (element.contentFilter.Count <= 0)
								{
									info_new.ContentFilter |= CONTENT_FILTER.Media;
								}
								else
								{
									foreach (var filter in element.contentFilter)
									{
										switch (filter)
										{
											case "text": info_new.ContentFilter |= CONTENT_FILTER.Text; break;
											case "media": info_new.ContentFilter |= CONTENT_FILTER.Media; break;
										}
									}
								}
							}
							break;
						case "logo": info_new.ElementType = ELEMENT_TYPE.Logo; break;
						default: info_new.ElementType = ELEMENT_TYPE.Unknown; break;
					}

					info.Presentation.AddElement(id, info_new);
				}
			}
			// Positions are refreshed even when the static-info task failed, using whatever
			// element ids the presentation already holds.
			_updateElementRect(ref info);
		}

		/// <summary>
		/// Returns false only when the engine task fails; rectangles for ids the presentation does
		/// not hold are ignored.
		/// </summary>
		private static bool _updateElementRect(ref LoadInfo info)
		{
			var task = new Task_Get_MultiElementRectangle(info.Presentation.ElementIDs);
			if (!RenderEngineWrapper.DoTask(info.Presentation.UUID, task))
			{
				System.Diagnostics.Debug.Assert(false);
				return false;
			}

			foreach (var info1 in task.RectInfos)
			{
				if (info.Presentation.ElementIDs.Contains(info1.ID))
				{
					info.Presentation.SetElementPosition(info1.ID, info1.Rect);
				}
			}
			return true;
		}

		private static void _initTheme(ref LoadInfo info)
		{
			var taskTheme = new Task_Init_Theme();

			// On failure the presentation keeps its previous theme names and current theme.
			if (RenderEngineWrapper.DoTask(info.Presentation.UUID, taskTheme))
			{
				info.Presentation.ThemeNames = taskTheme.AllTheme;
				info.Presentation.CurrentTheme = taskTheme.CurrTheme;
			}
		}





		/// <summary>
		/// Insert javascript library into "index.html"
		/// The operation should be done only after Presentation is ready.
		/// </summary>
		/// <param name="uriTemplateLocal"></param>
		private static void _insertJavascriptLibToFile(Uri uriTemplateLocal)
		{
			// The whole file is read and rewritten; the tags are joined with newlines in
			// s_listJSLib order.
			string textIndexHtml = File.ReadAllText(uriTemplateLocal.LocalPath);

			var lib = string.Join("\n", (from m in s_listJSLib select "<script language=\"javascript\" type=\"text/javascript\" src=\"" + m.AbsoluteUri + "\"></script>").ToArray());
			textIndexHtml = textIndexHtml.Replace(Model.Presentation.TEMPLATE_LIB_KEY, lib);

			File.WriteAllText(uriTemplateLocal.LocalPath, textIndexHtml);
		}
		/// <summary>
		/// Does nothing once the entry is gone; otherwise it uninitialises once and lowers the
		/// count, which at zero makes the entry removable by ReleaseCache.
		/// </summary>
		private void _release_parseInfo(Guid id)
		{
			LoadInfo info;
			if (s_mapLoadInfo.TryGetValue(id, out info))
			{
				RenderEngineWrapper.Uninit(id);
				--info.Count;
			}
		}




		/// <summary>
		/// The main logical thread that Presentation parser is talking to
		/// </summary>
		private static Thread s_threadWrapperNotify = null;

		/// <summary>
		/// Notify queue
		/// </summary>
		private static NotifyQueue s_queueWrapperNotify = new NotifyQueue();

		/// <summary>
		/// Store the loaded presentation 
		/// </summary>
		private class LoadInfo
		{
			private Model.Presentation _presentation;
			/// <summary>
			/// Written by the worker's completed handler and by PreparePresentation, and polled by
			/// a prepare waiting on another thread.
			/// </summary>
			private bool _loadComplete;
			/// <summary>
			/// Number of prepares not yet released for this presentation; Close uses it as the
			/// number of Uninit calls to make.
			/// </summary>
			private int _count = 0;

			public LoadInfo(Model.Presentation p)
			{
				_presentation = p;
			}

			public bool IsLoadComplete { get { return _loadComplete; } set { _loadComplete = value; } }
			public Model.Presentation Presentation { get { return _presentation; } set { _presentation = value; } }
			public int Count { get { return _count; } set { _count = value; } }
		}

	}
}
