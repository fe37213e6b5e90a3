using System;
using System.Collections.Generic;

namespace ZennoLix.Panda.Task
{
    /// <summary>
    /// Holds a schedule's playlists keyed by UUID; a playlist leaves the pool only when no time
    /// slot child refers to it.
    /// </summary>
    public class PlaylistPool
    {
        private Schedule m_Owner;
        /// <summary>
        /// The schedule hosting this playlist pool.
        /// </summary>
        public Schedule Owner { get { return m_Owner; } }
        /// <summary>
        /// Playlist map by playlist id.
        /// </summary>
        private Dictionary<Guid, Playlist> m_PlaylistMap = new Dictionary<Guid, Playlist>();
        /// <summary>
        /// Gets a list copy of playlist.
        /// </summary>
        public List<Playlist> PlaylistsCopy { get { return new List<Playlist>(m_PlaylistMap.Values); } }
        /// <summary>
        /// Constructor.
        /// </summary>
        public PlaylistPool(Schedule owner)
        {
            m_Owner = owner;
        }
        /// <summary>
        /// Creates a playlist with a new UUID.
        /// </summary>
        public Playlist NewPlaylist()
        {
            return NewPlaylist(Guid.NewGuid().ToString());
        }
        /// <summary>
        /// Create a playlist with specific UUID.
        /// </summary>
        public Playlist NewPlaylist(string uuid)
        {
            Playlist pl = new Playlist(this, uuid);
            // Dictionary.Add throws if the UUID is already in the pool, so a duplicate id is
            // rejected rather than replacing the existing playlist.
            m_PlaylistMap.Add(pl.UUID, pl);
            return pl;
        }
        /// <summary>
        /// Select the playlist instance by UUID.
        /// </summary>
        public Playlist SelectPlaylist(Guid UUID)
        {
            if (!m_PlaylistMap.ContainsKey(UUID))
                return null;
            return m_PlaylistMap[UUID];
        }
        /// <summary>
        /// Remove the playlist.
        /// </summary>
        public void RemovePlaylist(Playlist playlist)
        {
            bool used = false;
            // The break only leaves the inner loop; the outer loop keeps scanning, which changes
            // nothing once a use is found.
            foreach (TimeSlot ts in m_Owner.TimeslotPool.TimeslotList)
                foreach (TimeslotChild child in ts.ChildsCopy)
                    if (child.Playlist.UUID == playlist.UUID)
                    {
                        used = true;
                        break;
                    }
            // A playlist still used by any time slot is left in place silently, with no error
            // returned to the caller.
            if (!used)
            {
                m_PlaylistMap.Remove(playlist.UUID);
                // Runs after the map removal and deletes the stored content of every file playitem
                // in the playlist.
                playlist.RemoveAllPlayitem();//To remove associated content in the playlist.
            }
        }
        public void LoadFromXmlNode()
        {
        }
    }
}
