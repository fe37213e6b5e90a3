/*
 * Keeps an ordered list of playitems and a map of string meta values for a playlist owned by a
 * PlaylistPool, whose schedule supplies the ContentInfo store used by file-backed items. Items are
 * created through the AddPlayitem overloads. A file path picks the item kind from its extension
 * and registers the file as content, while a PlayitemType creates an empty item. Copying an
 * existing item goes through one of those two overloads and then transfers its settings. Removal
 * hands any file content back to the same store, so items should be added and removed only through
 * these methods to keep content registration balanced.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZennoLix.Panda.Task
{
    public class Playlist
    {
        /// <summary>
        /// May be null, but adding by path and removing a file item both dereference
        /// Owner.Owner.ContentInfo, so those calls throw a NullReferenceException on an ownerless
        /// playlist.
        /// </summary>
        private PlaylistPool m_Owner;
        public PlaylistPool Owner { get { return m_Owner; } }
        /// <summary>
        /// Stays Guid.Empty only when the first constructor receives a null owner.
        /// </summary>
        private Guid mGuid = Guid.Empty;
        public Guid UUID { get { return mGuid; } }
        /// <summary>
        /// Meta names use the default case-sensitive string comparison, so "Name" and "name" are
        /// separate entries.
        /// </summary>
        private Dictionary<string, string> mMetas = new Dictionary<string, string>();
        private List<Playitem> mPlayitems = new List<Playitem>();
        /// <summary>
        /// A shallow copy: callers may reorder or clear the returned list without touching the
        /// playlist, but the playitem objects themselves are shared.
        /// </summary>
        public List<Playitem> PlayitemsCopy { get { return new List<Playitem>(mPlayitems); } }
        /// <summary>
        /// Constructor. Creates empty playlist.
        /// </summary>
        public Playlist(PlaylistPool owner)
        {
            m_Owner = owner;
            // A playlist with no owner gets the empty id; an owned one gets a fresh random id.
            mGuid = (m_Owner == null) ? Guid.Empty : Guid.NewGuid();
        }
        /// <summary>
        /// Constructor. Creates empty playlist with specific UUID.
        /// </summary>
        public Playlist(PlaylistPool owner, string uuid)
        {
            m_Owner = owner;
            // If the string does not parse as a GUID, including null or empty, the constructor
            // throws, the catch swallows it, and a random GUID replaces the requested id without
            // any signal to the caller.
            try { mGuid = new Guid(uuid); }
            catch { mGuid = Guid.NewGuid(); }
        }
        /// <summary>
        /// Sets a meta value by name.
        /// </summary>
        public void SetMetaValue(string name, string value)
        {
            try
            {
                // Indexer assignment both adds a new name and overwrites an existing one.
                mMetas[name] = value;
            }
            catch
            {
                mMetas.Add(name, value);
            }
        }
        /// <summary>
        /// Gets a meta value by name.
        /// </summary>
        public string GetMetaValue(string name)
        {
            try
            {
                // A missing name raises KeyNotFoundException, which is caught, so an absent meta
                // and one explicitly set to the empty string read the same.
                return mMetas[name];
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets all meta names and values.
        /// </summary>
        public Dictionary<string, string> GetMetas()
        {
            // Returns the live dictionary rather than a copy, so callers that edit it change this
            // playlist's metas directly.
            return mMetas;
        }
        /// <summary>
        /// Gets the name of the playlist.
        /// </summary>
        public string GetName()
        {
            // The name lives under the "name" meta key and is empty when unset.
            return GetMetaValue("name");
        }
        /// <summary>
        /// Add a playitem to this playlist by an existing playitem with file.
        /// </summary>
        public Playitem AddPlayitem(Playitem playitem)
        {
            if (playitem.IsFilePlayitem)
            {
                // File-backed items are rebuilt from the source's file path, which registers the
                // content again under an empty content id instead of sharing the source's Content
                // object.
                Playitem new_playitem = AddPlayitem(((FilePlayitem)playitem).Content.FilePath);
                // Null here means the extension matched no filter or the content store returned
                // null, and the copy is abandoned before any meta is set.
                if (new_playitem == null)
                    return null;
                foreach (KeyValuePair<string, string> e in playitem.GetMetas())
                    new_playitem.SetMetaValue(e.Key, e.Value);
                // Only the properties listed per type are copied. For images only the transition's
                // Type is carried over, and a file-based text item does not copy Text because its
                // content comes from the file.
                switch (playitem.Type)
                {
                    case PlayitemType.Image:
                        ((ImagePlayitem)new_playitem).DisplayMode = ((ImagePlayitem)playitem).DisplayMode;
                        ((ImagePlayitem)new_playitem).Duration = ((ImagePlayitem)playitem).Duration;
                        ((ImagePlayitem)new_playitem).Transition.Type = ((ImagePlayitem)playitem).Transition.Type;
                        break;
                    case PlayitemType.Video:
                        ((VideoPlayitem)new_playitem).DisplayMode = ((VideoPlayitem)playitem).DisplayMode;
                        ((VideoPlayitem)new_playitem).Duration = ((VideoPlayitem)playitem).Duration;
                        break;
                    case PlayitemType.PPT:
                        ((PPTPlayitem)new_playitem).DisplayMode = ((PPTPlayitem)playitem).DisplayMode;
                        ((PPTPlayitem)new_playitem).SlideClickDuration = ((PPTPlayitem)playitem).SlideClickDuration;
                        break;
                    case PlayitemType.Text:
                        ((TextPlayitem)new_playitem).Effect = ((TextPlayitem)playitem).Effect;
                        ((TextPlayitem)new_playitem).FontFamily = ((TextPlayitem)playitem).FontFamily;
                        ((TextPlayitem)new_playitem).Foreground = ((TextPlayitem)playitem).Foreground;
                        ((TextPlayitem)new_playitem).Background = ((TextPlayitem)playitem).Background;
                        ((TextPlayitem)new_playitem).Speed = ((TextPlayitem)playitem).Speed;
                        ((TextPlayitem)new_playitem).Duration = ((TextPlayitem)playitem).Duration;
                        break;
                    case PlayitemType.Audio:
                        ((AudioPlayitem)new_playitem).Duration = ((AudioPlayitem)playitem).Duration;
                        break;
                }
                return new_playitem;
            }
            else
            {
                // Non-file items are created empty by type, then the settings are transferred;
                // unlike the file branch, the Text case here also copies the Text property.
                Playitem new_playitem = AddPlayitem(playitem.Type);
                if (new_playitem == null)
                    return null;
                foreach (KeyValuePair<string, string> e in playitem.GetMetas())
                    new_playitem.SetMetaValue(e.Key, e.Value);
                switch (playitem.Type)
                {
                    case PlayitemType.Text:
                        ((TextPlayitem)new_playitem).Effect = ((TextPlayitem)playitem).Effect;
                        ((TextPlayitem)new_playitem).FontFamily = ((TextPlayitem)playitem).FontFamily;
                        ((TextPlayitem)new_playitem).Foreground = ((TextPlayitem)playitem).Foreground;
                        ((TextPlayitem)new_playitem).Background = ((TextPlayitem)playitem).Background;
                        ((TextPlayitem)new_playitem).Speed = ((TextPlayitem)playitem).Speed;
                        ((TextPlayitem)new_playitem).Text = ((TextPlayitem)playitem).Text;
                        ((TextPlayitem)new_playitem).Duration = ((TextPlayitem)playitem).Duration;
                        break;
                    case PlayitemType.Internal:
                        ((InternalPlayitem)new_playitem).InternalPlayitemType = ((InternalPlayitem)playitem).InternalPlayitemType;
                        ((InternalPlayitem)new_playitem).TypeId = ((InternalPlayitem)playitem).TypeId;
                        ((InternalPlayitem)new_playitem).Duration = ((InternalPlayitem)playitem).Duration;
                        break;
					case PlayitemType.VideoInput:
						((VideoInputPlayitem)new_playitem).DisplayMode = ((VideoInputPlayitem)playitem).DisplayMode;
						((VideoInputPlayitem)new_playitem).Duration = ((VideoInputPlayitem)playitem).Duration;
						break;
                }
                return new_playitem;
            }
        }
        /// <summary>
        /// Add a playitem to this playlist by a file path.
        /// </summary>
        /// <param name="path">File path of the playitem to add</param>
        public Playitem AddPlayitem(string path)
        {
            return AddPlayitem(path, string.Empty);
        }
        /// <summary>
        /// Add a playitem to this playlist by a file path and content id.
        /// </summary>
        /// <param name="path">File path of the playitem to add</param>
        /// <param name="contentId">The content id of the content to import</param>
        public Playitem AddPlayitem(string path, string contentId)
        {
            Playitem playitem = null;
            // The extension is upper-cased, e.g. "clip.mp4" becomes ".MP4", and tested as a
            // substring of each upper-cased filter string. The first filter in this order that
            // contains it decides the item kind.
            string content_ext = Path.GetExtension(path).ToUpperInvariant();
            // A path with no extension adds nothing and returns null.
            if (content_ext.Length > 0)
            {
                if (VideoPlayitem.OpenFileFilter.ToUpperInvariant().Contains(content_ext))
                {
                    playitem = new VideoPlayitem(this);
                    // The assignment inside the condition stores the returned content and tests it
                    // at once. A null result discards the new item so it never reaches the list.
                    if ((((VideoPlayitem)playitem).Content = Owner.Owner.ContentInfo.AddContent(contentId, path)) == null)
                        playitem = null;
                }
                else if (ImagePlayitem.OpenFileFilter.ToUpperInvariant().Contains(content_ext))
                {
                    playitem = new ImagePlayitem(this);
                    if ((((ImagePlayitem)playitem).Content = Owner.Owner.ContentInfo.AddContent(contentId, path)) == null)
                        playitem = null;
                }
                else if (TextPlayitem.OpenFileFilter.ToUpperInvariant().Contains(content_ext))
                {
                    playitem = new TextPlayitem(this);
                    if ((((TextPlayitem)playitem).Content = Owner.Owner.ContentInfo.AddContent(contentId, path)) == null)
                        playitem = null;
                }
                else if (PPTPlayitem.OpenFileFilter(true).ToUpperInvariant().Contains(content_ext))
                {
                    playitem = new PPTPlayitem(this);
                    if ((((PPTPlayitem)playitem).Content = Owner.Owner.ContentInfo.AddContent(contentId, path)) == null)
                        playitem = null;
                }
                else if (AudioPlayitem.OpenFileFilter.ToUpperInvariant().Contains(content_ext))
                {
                    playitem = new AudioPlayitem(this);
                    if ((((AudioPlayitem)playitem).Content = Owner.Owner.ContentInfo.AddContent(contentId, path)) == null)
                        playitem = null;
                }
                // Only items whose content was registered are appended, always at the end of the
                // list.
                if (playitem != null)
                    mPlayitems.Add(playitem);
            }
            return playitem;
        }
        /// <summary>
        /// Add an empty playitem.
        /// </summary>
        public Playitem AddPlayitem(PlayitemType type)
        {
            Playitem playitem = null;
            // A type without a case below leaves playitem null, so nothing is added and null is
            // returned.
            switch (type)
            {
                case PlayitemType.VideoInput:
                    playitem = new VideoInputPlayitem(this);
                    break;
                case PlayitemType.Audio:
                    playitem = new AudioPlayitem(this);
                    break;
                case PlayitemType.Video:
                    playitem = new VideoPlayitem(this);
                    break;
                case PlayitemType.Image:
                    playitem = new ImagePlayitem(this);
                    break;
                case PlayitemType.PPT:
                    playitem = new PPTPlayitem(this);
                    break;
                case PlayitemType.Text:
                    playitem = new TextPlayitem(this);
                    break;
                case PlayitemType.Internal:
                    playitem = new InternalPlayitem(this);
                    break;
            }
            if (playitem != null)
                mPlayitems.Add(playitem);
            return playitem;
        }
        /// <summary>
        /// Remove playitem at.
        /// </summary>
        public void RemovePlayitemAt(int index)
        {
            // An index past the end is ignored. A negative index is not checked here and makes the
            // list indexer throw ArgumentOutOfRangeException.
            if (index >= mPlayitems.Count)
                return;
            // The content is captured before removal so that it can be released to the store once
            // the item has left the list.
            FilePlayitem fp = mPlayitems[index] as FilePlayitem;
            Content content = null;
            if (fp != null)
                content = fp.Content;
            mPlayitems.RemoveAt(index);
            if (content != null)
                m_Owner.Owner.ContentInfo.RemoveContent(content);
        }
        /// <summary>
        /// Remove all playitems.
        /// </summary>
        public void RemoveAllPlayitem()
        {
            // Repeatedly removing index 0 routes every item through RemovePlayitemAt, so each file
            // item's content is released before the list ends empty.
            while (mPlayitems.Count > 0)
                RemovePlayitemAt(0);
        }
        /// <summary>
        /// Gets playitem at.
        /// </summary>
        public Playitem PlayitemAt(int index)
        {
            // Out-of-range indexes, negative ones included, return null instead of throwing.
            if (index < 0 || index >= mPlayitems.Count) return null;
            return mPlayitems[index];
        }
        /// <summary>
        /// Moves the source playitem at to the target one.
        /// </summary>
        public void MovePlayitemOrder(int sourceIndex, int targetIndex)
        {
            // No bounds check: a bad sourceIndex throws from the indexer. targetIndex applies to
            // the list after the removal, e.g. [A,B,C] with source 0 and target 2 becomes [B,C]
            // and then [B,C,A]. A target equal to the shortened count is accepted by Insert.
            Playitem temp = mPlayitems[sourceIndex];
            mPlayitems.Remove(temp);
            mPlayitems.Insert(targetIndex, temp);
        }
    }
}
