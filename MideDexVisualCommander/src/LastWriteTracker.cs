using System;
using System.IO;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Remembers a file's last write time, so a later write by someone else can be noticed.
    /// </summary>
    class LastWriteTracker
    {
        string file;
        DateTime lastWriteTime;

        public LastWriteTracker(string file_)
        {
            file = file_;
            Update();
        }

        public void Update()
        {
            lastWriteTime = File.GetLastWriteTimeUtc(file);
        }

        public bool IsChanged()
        {
            return File.GetLastWriteTimeUtc(file) != lastWriteTime;
        }
    }
}
