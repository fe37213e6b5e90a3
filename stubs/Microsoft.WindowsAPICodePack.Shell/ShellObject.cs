// Stand-in for the Windows API Code Pack shell library, written from this program's callers:
// a file seen through the shell. Its properties and thumbnail are read from the file itself.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private PropertySystem.ShellProperties _properties;
        private ShellThumbnail _thumbnail;

        internal ShellObject(string path)
        {
            if (!global::System.IO.File.Exists(path) && !global::System.IO.Directory.Exists(path))
                throw new global::System.IO.FileNotFoundException("The shell object does not exist.", path);
            ParsingName = path;
        }

        public string ParsingName { get; private set; }

        public PropertySystem.ShellProperties Properties
        {
            get { return _properties ?? (_properties = new PropertySystem.ShellProperties(ParsingName)); }
        }

        public ShellThumbnail Thumbnail
        {
            get { return _thumbnail ?? (_thumbnail = new ShellThumbnail(ParsingName)); }
        }

        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject(parsingName);
        }

        public void Dispose()
        {
        }
    }

    public class ShellFile : ShellObject
    {
        private ShellFile(string path) : base(path)
        {
        }

        public string Path
        {
            get { return ParsingName; }
        }

        public static ShellFile FromFilePath(string path)
        {
            return new ShellFile(global::System.IO.Path.GetFullPath(path));
        }
    }
}
