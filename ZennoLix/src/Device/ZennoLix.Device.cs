/*
 * Describes files on a device by a normalized directory and name, and parses and orders dotted
 * version strings. DeviceFile sends every constructor through _init, which cleans the directory
 * into a single leading-slash form and rejects names holding path separators; FullName,
 * RelativePath and ResolveBaseUri all build on that stored form. DeviceVersion is created only
 * through Parse, which turns the private constructor's ArgumentException into null. The
 * constructor splits the text with regular expressions and hands the build and revision parts to
 * _separate and _separate2 for their numbers and release-quality tags. Equality, hashing and the
 * ordering operators work on the parsed fields, never on the original text.
 */
using System;
using System.Security.Permissions;
using System.Globalization;

namespace ZennoLix.Device
{
	/// <summary>
	/// Holds one file entry; directory, name, type, sizes and time are fixed after construction,
	/// while Id can still change through setUpload.
	/// </summary>
	public class DeviceFile
	{
		private FileType m_Type;
		private long m_Size;
		private long m_TransferedSize;
		private string m_Uri = string.Empty;
		/// <summary>
		/// After _init this always starts with one slash and has no trailing slash, e.g. "/" for
		/// the root or "/a/b".
		/// </summary>
		private string m_Dictionary = string.Empty;
		private string m_Name = string.Empty;
		private string m_Id = string.Empty;
		private DateTime m_ModifiedTime = DateTime.MinValue;

		public string Directory { get { return m_Dictionary; } }
		public string Name { get { return m_Name; } }
		/// <summary>
		/// The root directory "/" has length 1, so no second slash is added: "/" with "f" gives
		/// "/f", while "/a/b" gives "/a/b/f".
		/// </summary>
		public string FullName { get { return (m_Dictionary.Length == 1 ? m_Dictionary : m_Dictionary + "/") + m_Name; } }
		/// <summary>
		/// Strips the leading slash so the path can serve as a relative URI, e.g. "/a/b/f" becomes
		/// "a/b/f".
		/// </summary>
		public string RelativePath { get { return System.Text.RegularExpressions.Regex.Replace(FullName, @"^/*", string.Empty); } }
		public long Size { get { return m_Size; } }
		public long TransferedSize { get { return m_TransferedSize; } }
		public DateTime ModifiedTime { get { return m_ModifiedTime; } }
		public FileType FileType { get { return m_Type; } }

		/// <summary>
		/// Return id of file. If file not upload to server use, return string.Empty
		/// </summary>
		public string Id { get { return m_Id; } }

		/// <summary>
		/// Each constructor fills the values it lacks with zero sizes, DateTime.MinValue and an
		/// empty id before handing everything to _init.
		/// </summary>
		public DeviceFile(string dictionary, string name, FileType type)
		{
			_init(dictionary, name, type, 0, 0, DateTime.MinValue,string.Empty);
		}
		public DeviceFile(string dictionary, string name, FileType type, long size)
		{
			_init(dictionary, name, type, size, 0, DateTime.MinValue, string.Empty);
		}
		public DeviceFile(string dictionary, string name, FileType type, long size, DateTime lastModified)
		{
			_init( dictionary, name, type, size, 0, lastModified, string.Empty );
		}
		public DeviceFile(string dictionary, string name, FileType type, long size, long transferedSize, DateTime lastModified)
		{
			_init(dictionary, name, type, size, transferedSize, lastModified, string.Empty);
		}
		public DeviceFile(string dictionary, string name, FileType type, long size, long transferedSize, DateTime lastModified, string id)
		{
			_init(dictionary, name, type, size, transferedSize, lastModified, id);
		}

		public void setUpload(string id)
		{
			m_Id = id;
		}

		/// <summary>
		/// Goes through the full constructor, so the directory is normalized a second time; an
		/// already normalized value such as "/a" comes out unchanged.
		/// </summary>
		public DeviceFile Clone()
		{
			return new DeviceFile(Directory, Name, this.FileType, Size, TransferedSize, this.ModifiedTime, this.Id);
		}

		/// <summary>
		/// Validates and normalizes all constructor input. Throws ArgumentNullException for a null
		/// directory or name and ArgumentException for a name holding a separator. A negative size
		/// is stored as zero; transferedSize, mtime and id are stored as given.
		/// </summary>
		private void _init(string dictionary, string name, FileType type, long size, long transferedSize, DateTime mtime, string id)
		{
			if (dictionary == null)
				throw new ArgumentNullException("dictionary");
			if (name == null)
				throw new ArgumentNullException("name");
			if (size < 0)
				size = 0;

			dictionary = dictionary.Trim();
			// Trace for " \a\b\ ": trimming gives "\a\b\", backslashes become "/a/b/", leading and
			// trailing slashes are stripped to leave "a/b", and the prefix yields "/a/b"; an empty
			// or slash-only input ends as "/".
			dictionary = System.Text.RegularExpressions.Regex.Replace(dictionary, @"\\", "/");
			dictionary = System.Text.RegularExpressions.Regex.Replace(dictionary, @"^/*", string.Empty);
			dictionary = System.Text.RegularExpressions.Regex.Replace(dictionary, @"/*$", string.Empty);
			dictionary = "/" + dictionary;

			// The name is trimmed before the separator check, so " f.txt " is stored as "f.txt".
			name = name.Trim();
			if (name.Contains("/") || name.Contains("\\"))
			{
				throw new ArgumentException(@"File name contains ""\"" or ""/""", "name");
			}

			m_Dictionary = dictionary;
			m_Name = name;
			m_Type = type;
			m_Size = size;
			m_TransferedSize = transferedSize;
			m_ModifiedTime = mtime;
			m_Id = id;
		}

		public override string ToString()
		{
			return FullName;
		}

		public Uri ResolveBaseUri(Uri baseUri)
		{
			return new Uri(baseUri, new Uri(this.RelativePath, UriKind.Relative));
		}
	}

	/// <summary>
	/// A version of major, minor, build, revision and sub-revision numbers, where the last three
	/// can each carry a release-quality tag.
	/// </summary>
	public class DeviceVersion
	{
		/// <summary>
		/// The declaration order sets the numeric values the comparisons use: Alpha &lt; Beta &lt;
		/// ReleaseCandidate &lt; Release &lt; Hotfix.
		/// </summary>
		enum ReleaseQuality
		{
			Alpha,
			Beta,
			ReleaseCandidate,
			Release,
			Hotfix,
		}

		private uint m_Major = 0;
		private uint m_Minor = 0;
		private uint m_Build = 0;
		private uint m_Revision = 0;
		private uint m_SubRevision = 0;
		private string m_OriginalString = string.Empty;

		/// <summary>
		/// Untagged parts stay Release, so "1.2.3" and "1.2.3r" compare equal.
		/// </summary>
		private ReleaseQuality m_BuildQuality = ReleaseQuality.Release;
		private ReleaseQuality m_RevisionQuality = ReleaseQuality.Release;
		private ReleaseQuality m_SubRevisionQuality = ReleaseQuality.Release;

		/// <summary>
		/// All numbers are zero and all qualities Release, so this compares equal to Parse("0") or
		/// Parse("0.0").
		/// </summary>
		private static DeviceVersion c_Empty = Parse("0.0.0.0");
		public static DeviceVersion Empty { get { return c_Empty; } }

		public static bool operator ==(DeviceVersion v1, DeviceVersion v2)
		{
			if ((object)v1 == null) return (object)v2 == null;
			if ((object)v2 == null) return false;

			return v1.m_Major == v2.m_Major &&
				v1.m_Minor == v2.m_Minor &&
				v1.m_Build == v2.m_Build &&
				v1.m_Revision == v2.m_Revision &&
				v1.m_SubRevision == v2.m_SubRevision &&
				v1.m_BuildQuality == v2.m_BuildQuality &&
				v1.m_RevisionQuality == v2.m_RevisionQuality &&
				v1.m_SubRevisionQuality == v2.m_SubRevisionQuality;
		}
		public static bool operator !=(DeviceVersion v1, DeviceVersion v2)
		{
			return !(v1 == v2);
		}
		/// <summary>
		/// Compares part by part from major down; for build and revision a tie in the number is
		/// broken by quality, so "1.0.3b" &gt; "1.0.3a". Throws ArgumentException when either side
		/// is null.
		/// </summary>
		public static bool operator >(DeviceVersion v1, DeviceVersion v2)
		{
			if((object)v1 == null) throw new ArgumentException("DeviceVersion v1 is null");
			if((object)v2 == null) throw new ArgumentException("DeviceVersion v2 is null");

			if (v1.m_Major > v2.m_Major) return true;
			if (v1.m_Major < v2.m_Major) return false;

			if (v1.m_Minor > v2.m_Minor) return true;
			if (v1.m_Minor < v2.m_Minor) return false;

			if (v1.m_Build > v2.m_Build) return true;
			if (v1.m_Build < v2.m_Build) return false;
			if (v1.m_BuildQuality > v2.m_BuildQuality) return true;
			if (v1.m_BuildQuality < v2.m_BuildQuality) return false;

			if (v1.m_Revision > v2.m_Revision) return true;
			if (v1.m_Revision < v2.m_Revision) return false;
			if (v1.m_RevisionQuality > v2.m_RevisionQuality) return true;
			if (v1.m_RevisionQuality < v2.m_RevisionQuality) return false;

			// A sub-revision of zero ranks above any non-zero one, so "1.0.0.rc4" >
			// "1.0.0.rc4hf2".
			if (v1.m_SubRevision == 0 && v1.m_SubRevision < v2.m_SubRevision) return true;
			if (v2.m_SubRevision == 0 && v2.m_SubRevision < v1.m_SubRevision) return false;
			if (v1.m_SubRevision > v2.m_SubRevision) return true;
			if (v1.m_SubRevision < v2.m_SubRevision) return false;
			// With equal sub-revision numbers the quality decides; a lower or equal quality falls
			// through to false.
			if (v1.m_SubRevisionQuality > v2.m_SubRevisionQuality) return true;

			return false;
		}
		/// <summary>
		/// Defined as neither equal nor greater: two nulls give false without throwing, while a
		/// single null side reaches &gt; and throws.
		/// </summary>
		public static bool operator <(DeviceVersion v1, DeviceVersion v2)
		{
			return v1 != v2 && !(v1 > v2);
		}
		public static bool operator >=(DeviceVersion v1, DeviceVersion v2)
		{
			return v1 > v2 || v1 == v2;
		}
		public static bool operator <=(DeviceVersion v1, DeviceVersion v2)
		{
			return v1 < v2 || v1 == v2;
		}

		/// <summary>
		/// Returns null when the text does not fit the format, and also for null input, because the
		/// ArgumentNullException from Regex.Match is an ArgumentException. A number too large for
		/// uint raises OverflowException from uint.Parse, which is not caught here.
		/// </summary>
		public static DeviceVersion Parse(string version)
		{
			try
			{
				return new DeviceVersion(version);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		private DeviceVersion(string version)
		{
			System.Text.RegularExpressions.Match m;

			// Accepts one to four dot-separated parts: major and minor are digits only, while
			// build and revision may mix digits and letters, e.g. "2", "2.1", "2.1.3b" or
			// "2.1.3b.rc4hf2".
			m = System.Text.RegularExpressions.Regex.Match(version, @"^([0-9]+)(\.([0-9]+)(\.([0-9a-zA-Z]+)(\.([0-9a-zA-Z]+))?)?)?$");
			if (!m.Success)
			{
				throw new ArgumentException("Version format is not correct");
			}

			this.m_Major = uint.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
			// With only a major part, every other field keeps its default of zero and Release.
			if (string.IsNullOrEmpty(m.Groups[3].Value))
				return;

			this.m_Minor = uint.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
			// A minor part with no build part leaves build, revision and sub-revision at zero and
			// Release.
			if (!string.IsNullOrEmpty(m.Groups[5].Value))
			{
				ReleaseQuality q1 = ReleaseQuality.Release;
				ReleaseQuality q2 = ReleaseQuality.Release;

				uint n1 = 0;
				uint n2 = 0;

				#region Build
				if (_separate(m.Groups[5].Value, ref n1, ref q1))
				{
					m_Build = n1;
					m_BuildQuality = q1;
				}
				else
				{
					throw new ArgumentException("Build number is not correct.");
				}
				#endregion Build

				#region Revision
				if (!string.IsNullOrEmpty(m.Groups[7].Value))
				{
					// The single tag-and-number form is tried first, then the two-pair form:
					// "rc4hf2" fails _separate, and _separate2 then gives revision 4
					// ReleaseCandidate and sub-revision 2 Hotfix.
					if (_separate(m.Groups[7].Value, ref n1, ref q1))
					{
						m_Revision = n1;
						m_RevisionQuality = q1;
					}
					else if (_separate2(m.Groups[7].Value, ref n1, ref q1, ref n2, ref q2))
					{
						m_Revision = n1;
						m_RevisionQuality = q1;
						m_SubRevision = n2;
						m_SubRevisionQuality = q2;
					}
					else
					{
						throw new ArgumentException("Revision number is not correct.");
					}
				}
				#endregion Revision
			}

			this.m_OriginalString = version;
		}

		public override string ToString()
		{
			return this.m_OriginalString;
		}

		public override bool Equals(object obj)
		{
			DeviceVersion v2 = obj as DeviceVersion;
			return this == v2;
		}

		/// <summary>
		/// Combines the same fields that == compares, so equal versions always produce the same
		/// hash.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)(m_Major ^ m_Minor ^ m_Build) ^
				((int)m_BuildQuality) ^
				((int)m_Revision) ^
				((int)m_RevisionQuality) ^
				((int)m_SubRevision) ^
				((int)m_SubRevisionQuality);
		}

		/// <summary>
		/// Splits one part into a number and a quality tag. It accepts digits alone, digits then
		/// letters ("3b") or letters then digits ("b3"), and the two tagged forms give the same
		/// result. Digits alone set only i and leave q as the caller passed it. Any other shape or
		/// an unknown tag returns false.
		/// </summary>
		private static bool _separate(string src, ref uint i, ref ReleaseQuality q)
		{
			bool numberFirst = false;
			System.Text.RegularExpressions.Match m;

			m = System.Text.RegularExpressions.Regex.Match(src, @"^([0-9]+)$");
			if (m.Success)
			{
				i = uint.Parse(m.Groups[1].Value,
					CultureInfo.InvariantCulture);
				return true;
			}

			m = System.Text.RegularExpressions.Regex.Match(src, @"^([0-9]+)([a-zA-Z]+)$");
			if (m.Success)
			{
				numberFirst = true;
			}
			else
			{
				m = System.Text.RegularExpressions.Regex.Match(src, @"^([a-zA-Z]+)([0-9]+)$");
				if (m.Success)
				{
					numberFirst = false;
				}
				else
				{
					return false;
				}
			}

			i = uint.Parse(m.Groups[numberFirst ? 1 : 2].Value,
				CultureInfo.InvariantCulture);
			string releaseQuality = m.Groups[numberFirst ? 2 : 1].Value;
			// Tags are matched case-insensitively; "hf" and "f" both mean Hotfix, and "r" means
			// Release.
			if (releaseQuality.Equals("a", StringComparison.OrdinalIgnoreCase))
			{
				q = ReleaseQuality.Alpha;
			}
			else if (releaseQuality.Equals("b", StringComparison.OrdinalIgnoreCase))
			{
				q = ReleaseQuality.Beta;
			}
			else if (releaseQuality.Equals("rc", StringComparison.OrdinalIgnoreCase))
			{
				q = ReleaseQuality.ReleaseCandidate;
			}
			else if (releaseQuality.Equals("r", StringComparison.OrdinalIgnoreCase))
			{
				q = ReleaseQuality.Release;
			}
			else if (releaseQuality.Equals("hf", StringComparison.OrdinalIgnoreCase))
			{
				q = ReleaseQuality.Hotfix;
			}
			else if (releaseQuality.Equals("f", StringComparison.OrdinalIgnoreCase))
			{
				q = ReleaseQuality.Hotfix;
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Handles a part made of two pairs, tag first in each, e.g. "b2rc1" gives 2 Beta and 1
		/// ReleaseCandidate. Digits alone set only i1. An unknown tag in either pair returns false.
		/// </summary>
		private static bool _separate2(string src, ref uint i1, ref ReleaseQuality q1, ref uint i2, ref ReleaseQuality q2)
		{
			System.Text.RegularExpressions.Match m;

			m = System.Text.RegularExpressions.Regex.Match(src, @"^([0-9]+)$");
			if (m.Success)
			{
				i1 = uint.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
				return true;
			}

			m = System.Text.RegularExpressions.Regex.Match(src, @"^([a-zA-Z]+)([0-9]+)([a-zA-Z]+)([0-9]+)$");
			if (m.Success)
			{
				i1 = uint.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
				string releaseQuality = m.Groups[1].Value;
				if (releaseQuality.Equals("a", StringComparison.OrdinalIgnoreCase))
				{
					q1 = ReleaseQuality.Alpha;
				}
				else if (releaseQuality.Equals("b", StringComparison.OrdinalIgnoreCase))
				{
					q1 = ReleaseQuality.Beta;
				}
				else if (releaseQuality.Equals("rc", StringComparison.OrdinalIgnoreCase))
				{
					q1 = ReleaseQuality.ReleaseCandidate;
				}
				else if (releaseQuality.Equals("r", StringComparison.OrdinalIgnoreCase))
				{
					q1 = ReleaseQuality.Release;
				}
				else if (releaseQuality.Equals("hf", StringComparison.OrdinalIgnoreCase))
				{
					q1 = ReleaseQuality.Hotfix;
				}
				else if (releaseQuality.Equals("f", StringComparison.OrdinalIgnoreCase))
				{
					q1 = ReleaseQuality.Hotfix;
				}
				else
				{
					return false;
				}

				i2 = uint.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
				releaseQuality = m.Groups[3].Value;
				if (releaseQuality.Equals("a", StringComparison.OrdinalIgnoreCase))
				{
					q2 = ReleaseQuality.Alpha;
				}
				else if (releaseQuality.Equals("b", StringComparison.OrdinalIgnoreCase))
				{
					q2 = ReleaseQuality.Beta;
				}
				else if (releaseQuality.Equals("rc", StringComparison.OrdinalIgnoreCase))
				{
					q2 = ReleaseQuality.ReleaseCandidate;
				}
				else if (releaseQuality.Equals("r", StringComparison.OrdinalIgnoreCase))
				{
					q2 = ReleaseQuality.Release;
				}
				else if (releaseQuality.Equals("hf", StringComparison.OrdinalIgnoreCase))
				{
					q2 = ReleaseQuality.Hotfix;
				}
				else if (releaseQuality.Equals("f", StringComparison.OrdinalIgnoreCase))
				{
					q2 = ReleaseQuality.Hotfix;
				}
				else
				{
					return false;
				}
				return true;
			}
			return false;
		}
	}

}
