/*
 * Persists snippets, registration data and global settings as indented XML files under the roaming
 * application-data folder, and reads the bundled examples from the assembly's folder. Snippets
 * pass through SerializableSnippets, because the XML serializer needs public fields. A static
 * LastWriteTracker on the snippets file detects writes made since this process last loaded or
 * saved it. Save then asks before overwriting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Public fields and a parameterless constructor let XmlSerializer read and write it. The lists
    /// start empty, so a snippet set with nothing in it still serializes, and macro stays null when
    /// no macro is set.
    /// </summary>
    public class SerializableSnippets
    {
        public List<Snippet> commands;
        public List<Snippet> extensions;
        public List<Snippet> commonCode;
        public Snippet macro;

        public SerializableSnippets()
        {
            commands = new List<Snippet>();
            extensions = new List<Snippet>();
            commonCode = new List<Snippet>();
        }
    }


    class Storage
    {
        /// <summary>
        /// Set up with the main snippets file path when Storage is first used. Load and Save update
        /// it, so IsChanged compares against this process's last read or write.
        /// </summary>
        static LastWriteTracker lastWriteTracker = new LastWriteTracker(GetStorageFile());


        public static void Save(Snippets snippets)
        {
            // When another writer changed the file, saving goes ahead only if the user answers
            // Yes. Any other answer returns without writing or updating the tracker.
            if (lastWriteTracker.IsChanged())
            {
                if (System.Windows.MessageBox.Show(
                    "The Visual Commander snippets file has been modified from another instance of Visual Studio. Do you want to overwrite it?",
                    "Save snippets", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes)
                    return;
            }

            SaveToFile(snippets, GetStorageFile());
            lastWriteTracker.Update();
        }

        public static Snippets Load()
        {
            string file = GetStorageFile();
            // A missing file returns null rather than an empty set, and the tracker is left
            // untouched.
            if (!File.Exists(file))
                return null;

            // The tracker is updated before reading. If deserialization then fails, later saves
            // treat the current file as already seen.
            lastWriteTracker.Update();
            return LoadFromFile(file);
        }

        public static Snippets LoadExamples()
        {
            return LoadFromFile(GetExamplesFile());
        }

        public static void Export(Snippets snippets, string file)
        {
            SaveToFile(snippets, file);
        }

        public static Snippets Import(string file)
        {
            return LoadFromFile(file);
        }

        public static void SaveToFile(Snippets snippets, string file)
        {
            CreateDirectoryForFile(file);
            XmlSerialize(file, ToSerializable(snippets));
        }

        public static Snippets LoadFromFile(string file)
        {
            return FromSerializable(XmlDeserialize<SerializableSnippets>(file));
        }

        public static void SaveRegistration(ProtectedRegistrationInformation info)
        {
            string file = GetRegistrationStorageFile();
            CreateDirectoryForFile(file);
            XmlSerialize(file, info);
        }

        public static ProtectedRegistrationInformation LoadRegistration()
        {
            string file = GetRegistrationStorageFile();
            if (!File.Exists(file))
                return null;

            return XmlDeserialize<ProtectedRegistrationInformation>(file);
        }

        public static void SaveGlobalSettings(Model model)
        {
            string file = GetGlobalSettingsFile();
            CreateDirectoryForFile(file);
            XmlSerialize(file, model.GetGlobalSettings());
        }

        public static bool LoadGlobalSettings(Model model)
        {
            string file = GetGlobalSettingsFile();
            if (!File.Exists(file))
                return false;

            model.SetGlobalSettings(XmlDeserialize<GlobalSettings>(file));
            return true;
        }


        static SerializableSnippets ToSerializable(Snippets snippets)
        {
            SerializableSnippets s = new SerializableSnippets();
            s.commands.AddRange(snippets.GetCommands());
            s.extensions.AddRange(snippets.GetExtensions());
            s.commonCode.AddRange(snippets.GetCommonCode());
            s.macro = snippets.GetMacro();
            return s;
        }

        /// <summary>
        /// Copies the lists into a new Snippets. SetMacro is called only when the file had a macro,
        /// so a missing macro leaves the Snippets default.
        /// </summary>
        static Snippets FromSerializable(SerializableSnippets snippets)
        {
            Snippets s = new Snippets();
            s.GetCommands().AddRange(snippets.commands);
            s.GetExtensions().AddRange(snippets.extensions);
            s.GetCommonCode().AddRange(snippets.commonCode);
            if (snippets.macro != null)
                s.SetMacro(snippets.macro);
            return s;
        }

        static void XmlSerialize<T>(string file, T o)
        {
            try
            {
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Indent = true;
                using (var writer = System.Xml.XmlWriter.Create(file, settings))
                {
                    XmlSerializer s = new XmlSerializer(typeof(T));
                    s.Serialize(writer, o);
                }
            }
            catch (Exception e)
            {
                // Any serializer or file error becomes an ApplicationException that carries only
                // the original message.
                throw new ApplicationException(e.Message);
            }
        }

        static T XmlDeserialize<T>(string file)
        {
            try
            {
                using (var reader = System.Xml.XmlReader.Create(file))
                {
                    XmlSerializer d = new XmlSerializer(typeof(T));
                    return (T)d.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException(e.Message);
            }
        }

        /// <summary>
        /// All per-user files share one versioned folder under roaming AppData. Save,
        /// SaveRegistration and SaveGlobalSettings create it before writing.
        /// </summary>
        static string GetStorageFile()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MideDex\\Visual Commander\\1.0\\snippets.vcmd");
        }

        static string GetExamplesFile()
        {
            // Examples sit next to the executing assembly, not in the per-user folder, and they
            // are only ever read.
            return Path.Combine(Utils.ExecutingAssemblyLocation(), "examples.vcmd");
        }

        static string GetRegistrationStorageFile()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MideDex\\Visual Commander\\1.0\\registration.xml");
        }

        static string GetGlobalSettingsFile()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MideDex\\Visual Commander\\1.0\\settings.xml");
        }

        public static void CreateDirectoryForFile(string file)
        {
            CreateDirectory(Path.GetDirectoryName(file));
        }

        public static void CreateDirectory(string directory)
        {
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
    }
}
