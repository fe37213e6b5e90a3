/*
 * Translates the sign playlist in Source into a SMIL script and writes it to the export path.
 * _translate writes the header and then walks the ordered time slots. For each slide it builds a
 * seq holding an exclusive container of four priority classes. The lowest class receives the
 * default presentation, and interactivity content is attached to the other classes.
 * _generate_presentation_smil adds the background, static-content and per-element playloop
 * regions, then places z-indexes around the playloop range. Media files, header state, prefetch
 * entries and counters build up in the shared SMIL and TransResult objects until SMIL.Root is
 * serialized at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;

using System.Windows.Media;
using System.Security.Cryptography;

using ZennoLix.Utility;

using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;

using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.API;

using ZennoLix.Sign.RS232;

namespace ZennoLix.Sign.Translator
{
	/// <summary>
	/// Overrides only _translate. It relies on state and helpers from PlaylistBaseTranslator,
	/// including Source, SMIL, TransResult, ExportPath, _dicGPIOElement and _activeGPIO.
	/// </summary>
	public class PlaylistTranslator : PlaylistBaseTranslator
	{
		public PlaylistTranslator(TranslateParams parameters)
			: base(parameters)
		{ }

		/// <summary>
		/// Returns true only after SMIL.Root has been serialized. It returns false when the header
		/// fails, when the RS232 protocol lacks a ScreenPower command, or when any exception is
		/// caught, and errorMessage is filled only in that last case.
		/// </summary>
		protected override bool _translate(out string errorMessage)
		{
			errorMessage = string.Empty;

			try
			{
				// Media paths written into the SMIL further down use the same MEDIA_DIR_NAME that
				// is recorded here as the content directory.
				TransResult.RootDir = PlaylistTranslatorConstant.EXPORT_PLAYLIST_ROOT_DIR_NAME;
				TransResult.ContentDir = PlaylistTranslatorConstant.MEDIA_DIR_NAME;

				// Stops with false and an empty errorMessage when the header cannot be written.
				if (!_write_smil_header())
					return false;

				_append_audience_element();
				_append_led_playlist();

				// The volume is read once, so every region in every presentation gets this same
				// sound level.
				int sound_level = Source.Volume;

				#region RS.232 ScreenOff
				// Becomes true once any RS232 screen-off is emitted and is never reset. Every
				// slide generated after that point, in this or later time slots, therefore gets an
				// RS232 screen-on seq unless its own presentation is screen-off.
				bool isAddScreenOff = false;

				ZennoLix.Sign.RS232.RS232Protocol p = null;
				ZennoLix.Sign.RS232.RS232Command c = null;

				if (Source.IsRS232Enable)
				{
					// When the protocol has no ScreenPower command, translation fails. An
					// unknown protocol name gives the "New" template (GetProtocol), so c is
					// set for every screen-off under RS232 below.
					p = ZennoLix.Sign.RS232.RS232Manager.GetInstance().GetProtocol(Source.SelectedRS232ProtcolName);
					if (p != null)
						if (!p.Commands.TryGetValue(RS232_CommandCategory.ScreenPower, out c))
						    return false;
				}

				#endregion

				//total setting must be not null.
				foreach (TimeSlotSetting ts in _get_order_timeslot())
				{
					//transfer timeslot to smil element.
					Smil_TimeContainer_Base element_timeslot = _create_smil_element_by_timeslot(ts);
					// A slot with no slides only gets content when it is the default slot named
					// STR_DEFAULT. Other empty slots receive no screen command.
					var slides = _get_slidesetting(ts.Content);
					if (slides.Count == 0)
					{
						// The default slot with nothing to play turns the screen off with no
						// repeat and an indefinite duration.
						if (ts.IsDefault && ts.Name == TimeSlotSetting.STR_DEFAULT)
						{
							if (Source.IsRS232Enable)
							{
								element_timeslot.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(c.ID_Off));
								isAddScreenOff = true;
							}
							else
							{
								element_timeslot.Add(Smil_API_ScreenPowerControl.CreateDefaultScreenOff(Smil_DurationType.Indefinite));
							}

							element_timeslot.RepeatCount = Smil_RepeatCountType.None;
							element_timeslot.Duration = Smil_DurationType.Indefinite;

						}
					}
					else
					{
						foreach (SlideSetting ss in slides)
						{
							#region ScreenOff

							// A slide whose default presentation is marked screen-off adds only
							// the screen-off command and sets the slot's repeat and duration. The
							// continue then skips its slide containers and all of its
							// interactivity.
							DefaultActivitySetting da_setting = ss.DefaultActivity;
							if (da_setting != null)
							{
								Presentation pres = da_setting.Content as Presentation;
								if (pres != null)
									if (pres.IsScreenOff)
									{
										if (Source.IsRS232Enable)
										{
											element_timeslot.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(c.ID_Off));
											isAddScreenOff = true;
										}
										else
										{
											element_timeslot.Add(Smil_API_ScreenPowerControl.CreateDefaultScreenOff(Smil_DurationType.Indefinite));
										}

										element_timeslot.RepeatCount = Smil_RepeatCountType.None;

										//time slot is in the last slide, and duration is zero.
										if (ss.Duration == -1)
										{
											element_timeslot.Duration = Smil_DurationType.Indefinite;
										}
										else
										{
											// Any duration other than -1 is cast directly to a
											// SMIL duration.
											element_timeslot.Duration = (Smil_Attr_Duration)ss.Duration;
										}

										continue;
									}
							}

							#endregion

							#region Slide

							Smil_TimeContainer_Base ele_default_root;
							Smil_TimeContainer_Base ele_default_content;

							Smil_TimeContainer_Base ele_priority_audience;
							Smil_TimeContainer_Base ele_priority_gpi_interruptable;
							Smil_TimeContainer_Base ele_priority_gpi;

							// Builds the slide's container tree. The out values are the inner
							// containers that default content, screen-on commands and
							// interactivity are attached to.
							Smil_TimeContainer_Base element_slide_default =
								_create_smil_element_by_slide(ss,
								out ele_default_root,
								out ele_default_content,
								out ele_priority_audience,
								out ele_priority_gpi_interruptable,
								out ele_priority_gpi);


							//No content
							if (da_setting == null)
								continue;
							// Without a default Presentation, the continue also skips the slide's
							// interactivity, because _get_activity is only reached further down.
							Presentation presentation = da_setting.Content as Presentation;
							if (presentation == null)
								continue;

							// The presentation is passed by ref, so the call can replace the local
							// reference that generation then uses.
							_prepare_presentation(ref presentation);

							int play_time = 0;
							// The slide container is added to the time slot only when generation
							// succeeds. play_time is not computed here because the default content
							// loops indefinitely inside ele_default_content.
							if (_generate_presentation_smil(presentation, ele_default_content, sound_level,
								false, out play_time))
							{
								element_timeslot.Add(element_slide_default);
							}

							//Add rs232 screen on command
							if (isAddScreenOff && !presentation.IsScreenOff)
							{
								// The screen-on seq sits in the default root par beside the
								// default content, so it starts whenever that par begins.
								Smil_TimeContainer_Base ele_interaction_rs232_screen_on_command = new Smil_TimeContainer_Seq();
								ele_interaction_rs232_screen_on_command.Add(Smil_API_ScreenPowerControl.CreateRS232ScreenCommand(c.ID_On));
								ele_default_root.Add(ele_interaction_rs232_screen_on_command);
							}
							#endregion

							// The activity list is scanned twice. This first pass only finds out
							// whether any audience interactivity exists, which decides where
							// button lights are placed.
							IEnumerable<Decorator> interactivity_items = _get_activity(ss.Content);
							bool hasAudience = false;
							foreach (Decorator dec in interactivity_items)
							{
								InteractivitySetting act = dec as InteractivitySetting;
								if (act != null)
								{
									if (act.Mode == InteractivityMode.AUDIENCE)
									{
										hasAudience = true;
										break;
									}
								}
							}

							//interaction content.
							Smil_TimeContainer_Base element_interaction = new Smil_TimeContainer_Par();

							// Items that are not InteractivitySetting, have no Presentation, get
							// no trigger container or fail to generate are skipped without
							// affecting the others.
							foreach (Decorator dec in interactivity_items)
							{
								InteractivitySetting act = dec as InteractivitySetting;
								if (act == null)
									continue;

								presentation = act.Content as Presentation;
								if (presentation == null)
									continue;

								Smil_TimeContainer_Base ele_act_content;
								// element_interaction is one par per slide and is passed as the
								// audience trigger. Every audience item of the slide therefore
								// uses this same container.
								var tmp_ele_interaction = _create_smile_element_by_interactivity(out ele_act_content, ref element_interaction, ref ele_default_root, ref ele_priority_audience, ref ele_priority_gpi_interruptable, ref ele_priority_gpi, act, hasAudience);
								if (tmp_ele_interaction == null)
									continue;

								_prepare_presentation(ref presentation);
								play_time = 0;
								// calc_play_time is true here, so play_time returns the longest
								// playloop pass, which is used below as the content length.
								if (!_generate_presentation_smil(presentation, ele_act_content, sound_level, true, out play_time))
								{
									continue;
								}

								tmp_ele_interaction.Add(ele_act_content);

								// The trigger container's End event points at ele_act_content, so
								// when this duration runs out the trigger container ends as well.
								ele_act_content.Duration = play_time;
							}
						}
					}
				}

				// These steps run after every slot has been processed, so state collected above,
				// such as _activeGPIO, is complete when they are called.
				_adjust_smil_by_content();

				_append_gpio_element();
				_append_lightoff_element();

				if (Source.IsSyncronizePlaybackEnable)
				{
					_append_synchronize_playback_attribute();
				}

				// The script is registered on the result under SCRIPT_FILENAME, and SMIL.Root is
				// then serialized to that same path.
				string path = System.IO.Path.Combine(ExportPath, PlaylistTranslatorConstant.SCRIPT_FILENAME);
				//export file
				TransResult.AddScriptFile(path, PlaylistTranslatorConstant.SCRIPT_FILENAME);

				Xml.SerializeToXml(SMIL.Root, path);

				return true;
			}
			catch (Exception e)
			{
				// Only the message is kept; the exception object and its stack trace are dropped.
				errorMessage = e.Message;
				return false;
			}
		}

		private void _append_synchronize_playback_attribute()
		{
			// Each synchronize-playback meta element is added to the root header, and the
			// exclusive root's Sync is set to "#".
			var metaElements = Smil_Meta.CreateSynchronizePlayback();
			foreach (var element in metaElements)
				SMIL.Root.Header.Add(element);

			SMIL.ExclRoot.Sync = "#";
		}

		/// <summary>
		/// Create smil by interactivity item. There are two mode: Button & Audience.
		/// There are 5 parameters to relate the parent element, parallel root and event trigger list.
		/// </summary>
		private Smil_TimeContainer_Base _create_smile_element_by_interactivity(
			out Smil_TimeContainer_Base element_act_content,
			ref Smil_TimeContainer_Base element_audience_trigger,
			ref Smil_TimeContainer_Base element_default_root,
			ref Smil_TimeContainer_Base element_audience,
			ref Smil_TimeContainer_Base element_gpi_interruptable,
			ref Smil_TimeContainer_Base element_gpi,
			InteractivitySetting act,
			bool hasAudience)
		{
			// Only BUTTON and AUDIENCE are handled. With any other mode tmp_element stays null, so
			// the method returns null after still assigning the out content seq.
			Smil_TimeContainer_Base tmp_element = null;

			switch (act.Mode)
			{
				case InteractivityMode.BUTTON:

					tmp_element = new Smil_TimeContainer_Par();

					Smil_TimingItem_Event begin_event_trigger = null;
					// GPIO keys are zero-based: InteractivityIndex 1 looks up GPIO_ID_HEAD
					// followed by "0". When that key is absent, the button container gets no begin
					// event.
					string key = PlaylistTranslatorConstant.GPIO_ID_HEAD + (act.InteractivityIndex - 1).ToString();
					if (_dicGPIOElement.ContainsKey(key))
					{
						begin_event_trigger = new Smil_TimingItem_Event(
							_dicGPIOElement[key],
							Smil_TimingItem_Event.Smil_TimingItem_EventType.End);

						// Each used GPIO key is recorded once, however many buttons share it.
						if (!_activeGPIO.Contains(key))
							_activeGPIO.Add(key);
					}

					if (begin_event_trigger != null)
						tmp_element.Begin.Add(begin_event_trigger);

					// Interruptable buttons go into the class whose peers stop each other. Other
					// buttons go into the highest class, where peers never interrupt one another.
					if (act.Interruptable)
						element_gpi_interruptable.Add(tmp_element);
					else
						element_gpi.Add(tmp_element);

					// When an audience item exists, the light seq goes only into the audience
					// trigger par. Otherwise the same seq object is added both to the default root
					// and to that par.
					if (act.ButtonEffect != ButtonEffect.AlwaysOff)
					{
						Smil_TimeContainer_Base ele_btn_light_seq = 
							_light_blink_seq(act.InteractivityIndex,
							act.ButtonEffect == ButtonEffect.AlwaysOn,
							act.ButtonEffectBlinkInterval);

						if (ele_btn_light_seq != null)
						{
							//Add to default parllel element.
							if (!hasAudience)
								element_default_root.Add(ele_btn_light_seq);

							//Add to audience trigger element
							//Because when audience active, button light will turn off.
							element_audience_trigger.Add(ele_btn_light_seq);
						}
					}

					break;

				case InteractivityMode.AUDIENCE:
					//use tmp_element as event trigger for content(next smil of this switch block).
					tmp_element = element_audience_trigger;

					tmp_element.Begin.Add(new Smil_TimingItem_Event(PlaylistTranslatorConstant.ID_AUDIENCE, Smil_TimingItem_Event.Smil_TimingItem_EventType.End));
					element_audience.Add(tmp_element);

					break;
			}

			element_act_content = new Smil_TimeContainer_Seq()
			{
				Id = SmilEventId.New().ToString()
			};

			// The default PlaybackBehavior plays the content once; any other behavior repeats it
			// indefinitely until the trigger container ends.
			if (act.Behavior == default(PlaybackBehavior))
			{
				element_act_content.RepeatCount = 1;
			}
			else
			{
				element_act_content.RepeatCount = Smil_RepeatCountType.Indefinite;
			}

			if (tmp_element == null)
				return null;

			// The trigger ends when its content seq ends. With WhenNotActive, a new trigger event
			// can start it again only after it has finished, not while it is running.
			tmp_element.End.Add(new Smil_TimingItem_Event(element_act_content, Smil_TimingItem_Event.Smil_TimingItem_EventType.End));
			tmp_element.Restart = Smil_RestartType.WhenNotActive;

			return tmp_element;
		}

		/// <summary>
		/// Create smil element base on the slide. There are 5 out parameters to relate the parent element,
		/// parallel root and event trigger list.
		/// </summary>
		/// <param name="slide"></param>
		/// <param name="ele_default_root"></param>
		/// <param name="ele_default_content"></param>
		/// <param name="ele_priority_audience"></param>
		/// <param name="ele_priority_gpi_interruptable"></param>
		/// <param name="ele_priority_gpi"></param>
		/// <returns></returns>
		private Smil_TimeContainer_Base _create_smil_element_by_slide(
			SlideSetting slide,
			out Smil_TimeContainer_Base ele_default_root,
			out Smil_TimeContainer_Base ele_default_content,
			out Smil_TimeContainer_Base ele_priority_audience,
			out Smil_TimeContainer_Base ele_priority_gpi_interruptable,
			out Smil_TimeContainer_Base ele_priority_gpi)
		{
			Smil_TimeContainer_Base ele_slide_default = new Smil_TimeContainer_Seq();

			// A slide duration of -1 means indefinite; any other value is cast to a SMIL duration.
			if (slide.Duration == -1)
			{
				ele_slide_default.Duration = Smil_DurationType.Indefinite;
			}
			else
			{
				ele_slide_default.Duration = (Smil_Attr_Duration)slide.Duration;
			}

			Smil_TimeContainer_Base ele_all_priority_excl = new Smil_TimeContainer_Excl()
			{
				//NOTE: In order to clear ptp from RAM cache.
				RepeatCount = Smil_RepeatCountType.Indefinite
			};

			// Begin 0 starts the exclusive container together with the slide, so one of its
			// priority classes is always active.
			ele_all_priority_excl.Begin.Add(0);
			ele_slide_default.Add(ele_all_priority_excl);

			//highest priority .
			ele_priority_gpi = new Smil_TimeContainer_PriorityClass(
					Smil_PriorityHigherType.Stop,
					Smil_PriorityLowerType.Never,
					Smil_PriorityPeerType.Never);

			//2rd prioiry: interruptable gpi
			ele_priority_gpi_interruptable = new Smil_TimeContainer_PriorityClass(
					Smil_PriorityHigherType.Stop,
					Smil_PriorityLowerType.Never,
					Smil_PriorityPeerType.Stop);

			//3rd: audience
			ele_priority_audience = new Smil_TimeContainer_PriorityClass(
					Smil_PriorityHigherType.Stop,
					Smil_PriorityLowerType.Never,
					Smil_PriorityPeerType.Stop);

			//lowest priority: default.
			Smil_TimeContainer_Base ele_priority_default = new Smil_TimeContainer_PriorityClass(
					Smil_PriorityHigherType.Stop,
					Smil_PriorityLowerType.Never,
					Smil_PriorityPeerType.Stop);

			// Priority classes in an excl rank by document order, so this add order makes gpi the
			// highest and default the lowest. Reordering these calls changes which content
			// pre-empts which.
			ele_all_priority_excl.Add(ele_priority_gpi);
			ele_all_priority_excl.Add(ele_priority_gpi_interruptable);
			ele_all_priority_excl.Add(ele_priority_audience);
			ele_all_priority_excl.Add(ele_priority_default);

			//Create default	
			ele_default_root = new Smil_TimeContainer_Par();
			// The default root begins at 0. Because higher="stop", it is stopped whenever an
			// element in a higher class starts.
			ele_default_root.Begin.Add(0);

			//add par and default content into default priority element.
			ele_priority_default.Add(ele_default_root);

			// The default content seq repeats indefinitely, so the default presentation loops
			// until the slide duration ends or a higher class takes over.
			ele_default_content = new Smil_TimeContainer_Seq()
			{
				RepeatCount = Smil_RepeatCountType.Indefinite
			};

			ele_default_root.Add(ele_default_content);

			return ele_slide_default;
		}

		/// <summary>
		///  Generate the presentation smil into the given root element.
		/// </summary>
		/// <param name="presentation"></param>
		/// <param name="default_slide_root"></param>
		/// <param name="soundLevel"></param>
		/// <param name="calc_play_time"></param>
		/// <param name="play_time"></param>
		/// <returns></returns>
		private bool _generate_presentation_smil(Presentation presentation, Smil_TimeContainer_Base default_slide_root,
			int soundLevel, bool calc_play_time, out int play_time)
		{
			play_time = 0;
			try
			{
				// A zero or negative size returns false before anything is added. This also keeps
				// PixelWidth from being a zero divisor when the scale factor is computed.
				if (presentation.PixelWidth <= 0 || presentation.PixelHeight <= 0)
					return false;

				//Create
				Smil_TimeContainer_Base par_presentation = new Smil_TimeContainer_Par()
				{
					RepeatCount = Smil_RepeatCountType.Indefinite
				};
				default_slide_root.Add(par_presentation);

				Smil_Region smil_region_background = null;
				if (!_append_presentation_fullscreen_background(ref par_presentation, ref presentation, out smil_region_background))
					return false;

				Smil_Region smil_region_fullscreen_static_content = null;
				//touch panel slide does not support static content.
				if (!(presentation.SupportTouch))
				{
					if (!_append_presentation_fullscreen_static_content(ref par_presentation, ref presentation, out smil_region_fullscreen_static_content))
						return false;
				}

				// The music region is created before the playloops so that a background-music
				// element can reuse it and rename its Id.
				Smil_Region smil_region_background_music = _append_presentation_background_music_region();
				int minzindex, maxzindex;
				_append_presentation_playloop(out minzindex, out maxzindex, out play_time, ref par_presentation, ref smil_region_background_music, ref presentation, soundLevel, calc_play_time);

				//NOTE: on some players an audio element's zindex hides regions with a smaller zindex,
				//so the background music and background regions are placed below the playloop regions
				//and the static content region above them.
				smil_region_background_music.ZIndex = int.MaxValue == minzindex ?
					0 : minzindex - 2;

				if (smil_region_background != null)
					smil_region_background.ZIndex = int.MaxValue == minzindex ?
						0 : minzindex - 1;

				if (smil_region_fullscreen_static_content != null && !(presentation.SupportTouch))
					smil_region_fullscreen_static_content.ZIndex = int.MinValue == maxzindex ?
						2 : maxzindex + 1;

				return true;
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void _append_presentation_playloop(
			out int minzindex,
			out int maxzindex,
			out int play_time,
			ref Smil_TimeContainer_Base par_presentation,
			ref Smil_Region smil_region_background_music,
			ref Presentation presentation,
			int soundLevel,
			bool calc_play_time)
		{
			// The extreme values are sentinels that the code above checks to detect that no
			// playloop region was created.
			minzindex = int.MaxValue;
			maxzindex = int.MinValue;

			play_time = 0;
			// An element only gets content when it yields a region. Playloops with an empty
			// rectangle, hidden playloops and disabled background music are skipped.
			foreach (string element_id in presentation.ElementIDs)
			{
				Rectangle elementPos;
				ElementBaseInfo t_ElementBaseInfo;
				string region_playloop_id;
				if (presentation.GetElementBaseInfo(element_id, out t_ElementBaseInfo))
				{
					elementPos = t_ElementBaseInfo.Rect;
					// Region ids take the form UUID.element_id, which keeps them unique across
					// presentations.
					region_playloop_id = string.Format("{0}.{1}", presentation.UUID, element_id);

					Smil_Region ele_region_playloop = null;
					switch (t_ElementBaseInfo.ElementType)
					{
						case ELEMENT_TYPE.Playloop:
							#region Playloop
							if (elementPos != Rectangle.Empty)
							{
								if (t_ElementBaseInfo.Display != ElementBaseInfo.Visibility.hidden)
								{
									// The scale factor is fractional, so a 1920-wide root layout
									// with a 1280-wide presentation gives 1.5, and a presentation
									// wider than the root layout scales down.
									double scaleFactor = (double)SMIL.Root.Header.Layout.RootLayout.Width / presentation.PixelWidth;
									// Example: with a factor of 1.5, a rectangle at 100,50 of size
									// 640x360 becomes a region of 960x540 at 150,75.
									ele_region_playloop = new Smil_Region(
											(Smil_Attr_Position)(int)Math.Round(elementPos.Width * scaleFactor),
											(Smil_Attr_Position)(int)Math.Round(elementPos.Height * scaleFactor),
											(Smil_Attr_Position)(int)Math.Round(elementPos.Left * scaleFactor),
											(Smil_Attr_Position)(int)Math.Round(elementPos.Top * scaleFactor))
									{
										Id = region_playloop_id,
										BackgroundColor = (Smil_Attr_Color)Colors.Black,
										MediaAlign = Smil_MediaAlignType.Center,
										Fit = Smil_FitType.Meet,
										ZIndex = t_ElementBaseInfo.ZIndex
									};
									SMIL.Root.Header.Layout.Add(ele_region_playloop);
									maxzindex = Math.Max(t_ElementBaseInfo.ZIndex, maxzindex);
									minzindex = Math.Min(t_ElementBaseInfo.ZIndex, minzindex);
								}
							}
							#endregion
							break;

						case ELEMENT_TYPE.BackgroundMusic:
							if (presentation.IsBGMEnable)
							{
								// Every background-music element reuses the single music region,
								// so with several such elements the last one's id remains.
								ele_region_playloop = smil_region_background_music;
								ele_region_playloop.Id = (string)region_playloop_id;
							}
							break;
					}

					if (ele_region_playloop != null)
					{
						ele_region_playloop.SoundLevel = (Smil_Attr_SoundLevel)soundLevel;

						ReadonlyPlayloop playloop = presentation.GetPlayloop(element_id);
						if (playloop != null)
						{
							Smil_TimeContainer_Seq smil_seq_playloopContent = new Smil_TimeContainer_Seq()
							{
								RepeatCount = Smil_RepeatCountType.Indefinite
							};

							int play_time_playitem = 0;

							bool bNeedBlackBg = false;
							bool bNeedEmptySmilSeqAtPlayloop = false;

							// The lightbar follows this playloop only when the feature is
							// supported, LEDs are enabled in ByContent mode, and this element is
							// the presentation's LED control zone (compared case-insensitively).
							bool bLight = (Manager.Settings.GetInstance().SupportFeature.Lightbar == Manager.Setting.FeatureSupportFlag.Support) &&
								Source.IsLEDEnable &&
								Source.LEDMode == LEDMode.ByContent &&
								element_id.Equals(presentation.LEDControlZoneID, StringComparison.OrdinalIgnoreCase);

							// ToArray runs the translation once per playitem. The where clause
							// stays deferred, so Count() below re-filters the array without
							// translating again.
							var playitemTranslateResults =
								from kvp in playloop.Items.Select(playitem =>
									new KeyValuePair<Playitem, PlayitemTranslateResult>(playitem,
										PlayitemTranslatorManager.Translate(playitem,
										elementPos, region_playloop_id, GetFileWellName, playloop.Items.Count,
										TemplateSpecialType.None, calc_play_time))).ToArray()
								where kvp.Value != null
								select kvp;
							foreach (var kvp in playitemTranslateResults)
							{
								Playitem playitem = kvp.Key;
								PlayitemTranslateResult transResult = kvp.Value;

								// A single playitem that yields a single media item plays
								// indefinitely instead of for its own duration.
								bool need_assign_duration = playitemTranslateResults.Count() == 1 &&
									transResult.MediaItems.Count() == 1;

								foreach (PlayitemTranslateContent media_list in transResult.MediaItems)
								{
									if (need_assign_duration)
									{
										media_list.MediaSmil.Duration = Smil_DurationType.Indefinite;
									}

									#region LED
									if (bLight)
									{
										Smil_TimeContainer_Par par = new Smil_TimeContainer_Par()
										{
											Duration = media_list.MediaSmil.Duration
										};
										// An indefinite par would never end by itself, so it is
										// ended by the media's end event and the light stops with
										// the media.
										if (media_list.MediaSmil.Duration == Smil_DurationType.Indefinite)
											par.End.Add(new Smil_TimingItem_Event(media_list.MediaSmil.ID,
												Smil_TimingItem_Event.Smil_TimingItem_EventType.End));

										par.Add(media_list.MediaSmil);

										if (presentation.LEDBlinkEnable)
											par.Add(Smil_API_LightControl.CreateBlinkLightbar(playitem.LEDColorText,
												presentation.LEDBlinkInterval));
										else
											par.Add(Smil_API_LightControl.CreateStaticLightbar(playitem.LEDColorText, true));

										smil_seq_playloopContent.Add(par);
									}
									else
                                    {
										smil_seq_playloopContent.Add(media_list.MediaSmil);
                                    }
									#endregion

									// Only items with both a source path and a translated name are
									// copied as media files and get state data and a prefetch
									// entry.
									if (!string.IsNullOrEmpty(media_list.SourcePath)
										&& !string.IsNullOrEmpty(media_list.TranslateName))
									{
										Smil_Media_Base media_base = media_list.MediaSmil;
										PlayitemTranslatorManager.ModifySmilMediaSrc(playitem, SMIL.MediaUsageID, ref media_base);

										TransResult.AddMediaFile(media_list.SourcePath, media_list.TranslateName);

										string relativePathInSmil = string.Empty;
                                        bool isUrl = false;
										// new Uri throws on a relative name, for example
										// "clip.mp4". The catch still treats http and https
										// prefixes as URLs, and any other name becomes
										// MEDIA_DIR_NAME followed by "/clip.mp4".
										try
										{
											Uri uri = new Uri(media_list.TranslateName);
											if (uri.IsAbsoluteUri)
											{
                                                relativePathInSmil = media_list.TranslateName;
                                                isUrl = true;
											}
										}
										catch (Exception)
										{
											// maybe invalid from absolute url
											if (media_list.TranslateName.StartsWith("http://") || media_list.TranslateName.StartsWith("https://"))
											{
                                                relativePathInSmil = media_list.TranslateName;
                                                isUrl = true;
											}
										}

										if (!isUrl)
										{
                                            relativePathInSmil = string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, media_list.TranslateName);
										}

										// ModifySmilMediaSrc, this state entry and the prefetch
										// all read SMIL.MediaID or SMIL.MediaUsageID before
										// MediaCount is incremented.
										SMIL.Root.Header.State.Data.Add(SMIL.MediaID, relativePathInSmil);

										SMIL.Prefetch.Add(
											new Smil_Prefetch()
											{
												Source = SMIL.MediaUsageID,
												Condition = SmilHelper.CreateSmilCacheCondition(
												false,
												SmilCacheConditionType.All,
												new string[] { SMIL.MediaUsageID })
											});

										SMIL.MediaCount++;
									}

								}
								// play_time_playitem sums every playitem of this playloop.
								// play_time keeps the maximum over the playloops, so loops of 5+10
								// and 20 seconds give 20.
								play_time_playitem += transResult.Duration;

								bNeedBlackBg |= transResult.NeedBlackBg;
								bNeedEmptySmilSeqAtPlayloop |= transResult.NeedEmptySmilSeqAtPlayloop;
							}

							if (t_ElementBaseInfo.ElementType == ELEMENT_TYPE.Playloop & calc_play_time)
							{
								play_time = Math.Max(play_time, play_time_playitem);
							}

							if (bNeedEmptySmilSeqAtPlayloop)
							{
								// A 0.01 clock-value seq is appended after all playitems when any
								// translation result requests it.
								smil_seq_playloopContent.Add(new Smil_TimeContainer_Seq()
								{
									Duration = new Smil_Attr_Duration(Smil_DurationType.ClockValue, 0.01)
								});
							}


							if (bNeedBlackBg)
							{
								// The image comes from the sign library data directory, and a
								// missing file throws.
								Uri img_uri = new Uri(
									System.IO.Path.Combine(Manager.Settings.GetInstance().SignLibDataDir, "images", "blackbox.jpg"));

								FileInfo fi = new FileInfo(img_uri.LocalPath);
								if (!fi.Exists)
								{
									// A missing blackbox.jpg aborts the translation. The exception
									// passes through _generate_presentation_smil to the catch in
									// _translate, which returns false.
									throw new Exception("blackbox.jpg is not exist");
								}

								string strimg_name = GetFileWellName(img_uri.LocalPath);

								TransResult.AddMediaFile(img_uri.LocalPath, strimg_name);

								Smil_TimeContainer_Base ele_par = new Smil_TimeContainer_Par();
								// The black image shares the playloop's region one z-index below
								// it and runs in a par beside the playloop content, filling the
								// region behind the media.
								Smil_Media_Image ele_img = new Smil_Media_Image()
								{
									//set explicit region for special usecase: image will overlap on preceding playlooop element.
									Region = region_playloop_id,
									Source = "media/" + strimg_name,
									Fit = Smil_FitType.Fill,
									//zIndex shoud less than player.
									ZIndex = ele_region_playloop.ZIndex - 1
								};
								minzindex = Math.Min(ele_img.ZIndex.Value, minzindex);
								ele_par.Add(ele_img);
								ele_par.Add(smil_seq_playloopContent);
								par_presentation.Add(ele_par);
							}
							else
							{
								par_presentation.Add(smil_seq_playloopContent);
							}
						}
					}

				}
			}
		}
	}
}
