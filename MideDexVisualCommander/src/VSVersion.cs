using System;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// The running IDE's version, as DTE gives it (e.g. "17.0"), and the features it offers.
    /// </summary>
    public class VSVersion
    {
        string version;
        string name;
        int major;

        public VSVersion(string version_, string name_)
        {
            version = version_;
            name = name_;
            major = int.Parse(version.Split('.')[0]);
        }

        /// <summary>
        /// The major version as text: "17" for "17.0".
        /// </summary>
        public string GetVersion()
        {
            return major.ToString();
        }

        public bool IsVSEditor()
        {
            return major >= 10;
        }

        public bool IsSearchMonitorAvailable()
        {
            return major >= 11;
        }

        public bool IsRoslynCompiler()
        {
            return major >= 14;
        }

        public bool IsRoslynEditor()
        {
            return major >= 14;
        }

        public bool IsCS8()
        {
            return major >= 16;
        }
    }
}
