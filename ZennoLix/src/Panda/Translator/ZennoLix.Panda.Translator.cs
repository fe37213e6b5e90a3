/*
 * Passes a schedule through a chain of registered translators for one device family, each step
 * building a new schedule from the previous step's result and receiving the same output directory.
 * TranslatorManager owns that directory and deletes it on Dispose, so translated output has to be
 * used or copied before disposal. WidgetTranslator is one such step: it picks a widget profile,
 * text direction and time format out of the loose argument array. It then drops widget playitems
 * the profile disables and tags the remaining ones with writing-direction and time-format
 * metadata.
 */
using System;
using System.IO;
using System.Collections.Generic;

using DeviceHardwareFamily = ZennoLix.Panda.DeviceHardwareFamily;
using Schedule = ZennoLix.Panda.Task.Schedule;
using Configuration = ZennoLix.Panda.Configuration;
using Utility = ZennoLix.Utility;
using AM = ZennoLix.Panda.Preference.AMSettings;

namespace ZennoLix.Panda.Translator
{
    /// <summary>
    /// Plain option fields with defaults; nothing in this file reads them.
    /// </summary>
    public class ScheduleTranslatorSettings
    {
        public string ApplicationMetadata = string.Empty;
        public bool FullscreenRootLayout720pTo1080p = false;
        public bool NoCacheContent = false;
        public bool WebpageUseRef = false;
        public bool PlayerRestartRegular = false;
    }

    public class TranslatorManager : IDisposable
    {
        private DirectoryInfo m_OutputDirectory;
        private List<ITranslator> m_Translators = new List<ITranslator>();

        /// <summary>
        /// Only records the path. The directory is not created or checked until Translate runs.
        /// </summary>
        public TranslatorManager(String output_dir)
        {
            m_OutputDirectory = new DirectoryInfo(output_dir);
        }

        /// <summary>
        /// Dispose deletes the whole output directory, recursively, including anything placed
        /// there that this manager did not create.
        /// </summary>
        public void Dispose()
        {
            // Only IOException is swallowed. Other failures, such as UnauthorizedAccessException,
            // propagate out of Dispose.
            try
            {
                // Refresh drops the cached state so that Exists reflects the directory as it is
                // now.
                m_OutputDirectory.Refresh();
                if (m_OutputDirectory.Exists)
                {
                    m_OutputDirectory.Delete(true);
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Returns null if the output directory is not writable, the family is Unknown, or any
        /// translator yields null. Translators run in registration order, each getting the previous
        /// result and a fresh TranslationArgu over the same argument array. With none registered,
        /// the input schedule object itself is returned.
        /// </summary>
        public Schedule Translate(Schedule sche, DeviceHardwareFamily family, object[] argu)
        {
            if (!Utility.File.IsWritableDir(m_OutputDirectory)) { return null; }
            if (family == DeviceHardwareFamily.Unknown) { return null; }

            Schedule temp_sche = sche;

            Schedule trans_sche = null;
            foreach (ITranslator translator in m_Translators)
            {
                translator.Translate(temp_sche, out trans_sche, new TranslationArgu(family, m_OutputDirectory, argu));
                if (trans_sche == null) { return null; }
                temp_sche = trans_sche;
                trans_sche = null;
            }
            return temp_sche;
        }

        public void Register(ITranslator translator)
        {
            // A translator already in the list by List.Contains equality is ignored, so it runs at
            // most once per Translate.
            if (!m_Translators.Contains(translator))
            {
                m_Translators.Add(translator);
            }
        }
    }

    public class TranslationArgu
    {
        private DirectoryInfo m_Dir;
        private Object[] m_Arguments;
        private DeviceHardwareFamily m_Family = DeviceHardwareFamily.Unknown;

        public DeviceHardwareFamily Family { get { return m_Family; } }
        public DirectoryInfo OutputDirectory { get { return m_Dir; } }
        public Object[] Arguments { get { return m_Arguments; } }

        public TranslationArgu (DeviceHardwareFamily family, DirectoryInfo output, Object[] objs)
        {
            m_Family = family;
            m_Dir = output;
            m_Arguments = objs;
        }
    }

    public class WidgetTranslator : ITranslator
    {
        /// <summary>
        /// Without a WidgetProfile argument, the result is a plain clone of the input. Arguments
        /// are matched by exact runtime type, so derived types are ignored and a later argument of
        /// the same type replaces an earlier one. Direction and time format stay Unknown when they
        /// are absent.
        /// </summary>
        void ITranslator.Translate(Schedule orig, out Schedule trans, TranslationArgu e)
        {
            trans = orig.Clone();

            Configuration.WidgetProfile profile = null;
            AM.TextDirectionType direction = AM.TextDirectionType.Unknown;
            AM.TimeFormatType timeFormat = AM.TimeFormatType.Unknown;

            foreach (Object o in e.Arguments)
            {
                if (o.GetType() == typeof(Configuration.WidgetProfile))
                {
                    profile = (Configuration.WidgetProfile)o;
                    continue;
                }
                if (o.GetType() == typeof(AM.TextDirectionType))
                {
                    direction = (AM.TextDirectionType)o;
                    continue;
                }
                if (o.GetType() == typeof(AM.TimeFormatType))
                {
                    timeFormat = (AM.TimeFormatType)o;
                    continue;
                }
            }

            if (profile != null)
            {
                // The clone made at the start is dropped here, because ScheduleTranslator clones
                // orig again.
                trans = ScheduleTranslator(orig, profile, direction, timeFormat);
            }
        }

        /// <summary>
        /// Works on a clone, so the source schedule keeps its playitems. Only exact
        /// InternalPlayitem instances of the Widget kind are touched: disabled ones are removed,
        /// and enabled ones get rtl or HH:mm metadata only when both the profile entry and the
        /// argument ask for it.
        /// </summary>
        public static Schedule ScheduleTranslator (Schedule source, Configuration.WidgetProfile profile, AM.TextDirectionType direction, AM.TimeFormatType timeFormat)
        {
            Schedule dest = source.Clone();
            foreach (Task.Playlist playlist in dest.PlaylistPool.PlaylistsCopy)
            {
                // Rereads PlayitemsCopy for Count and for each item instead of keeping a single
                // snapshot.
                for (int i = 0; i < playlist.PlayitemsCopy.Count; i++)
                {
                    Task.Playitem playitem = playlist.PlayitemsCopy[i];
                    if (playitem.GetType() == typeof(Task.InternalPlayitem))
                    {
                        Task.InternalPlayitem interPlayitem = playitem as Task.InternalPlayitem;
                        if (interPlayitem != null && interPlayitem.InternalPlayitemType == Task.InternalPlayitemType.Widget)
                        {
                            if (false == profile[interPlayitem.TypeId].Disabled)
                            {
                                if (profile[interPlayitem.TypeId].BidiText && direction == AM.TextDirectionType.RightToLeft)
                                {
                                    playitem.SetMetaValue ("WritingDirection", "rtl");
                                }
                                if (profile[interPlayitem.TypeId].TimeFormat && timeFormat == AM.TimeFormatType.Hour24)
                                {
                                    playitem.SetMetaValue ("timeFormat", "HH:mm");
                                }
                            }
                            else
                            {
                                playlist.RemovePlayitemAt(i);
                                // Stepping i back makes the next pass examine the same index again
                                // after RemovePlayitemAt.
                                i--;
                            }
                        }
                    }
                }
            }
            return dest;
        }
    }
}
