/*
 * Installs, replaces and removes extension objects built from compiled snippet assemblies, keyed
 * by snippet id. Install first deletes any entry with the same id, then creates the extension,
 * registers its references with the resolver and calls SetSite. An entry is stored only when
 * SetSite succeeds. Delete and Close call the extension's Close and then take its references out
 * of the resolver, even when Close throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using VisualCommanderExt;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Tracks installed extensions by snippet id. Each extension's references are added to the
    /// resolver before SetSite and removed when it is closed or SetSite fails.
    /// </summary>
    class ExtensionsRunner
    {
        /// <summary>
        /// Passed in by the caller; this class only adds and removes ranges of reference names in
        /// it.
        /// </summary>
        UserAssembliesResolver resolver;
        Dictionary<uint, ExtInfo> extensions;

        public ExtensionsRunner(UserAssembliesResolver resolver_)
        {
            resolver = resolver_;
            extensions = new Dictionary<uint, ExtInfo>();
        }

        public void Install(Assembly assemblyToRun, Snippet extension, DTE2 DTE, Package package, List<string> commonCodeAssemblies)
        {
            // Removing the old entry first lets a snippet be reinstalled and keeps Dictionary.Add
            // from throwing on a duplicate id.
            Delete(extension.id);

            IExtension ext = Activator.CreateExtension(assemblyToRun);
            if (ext == null)
            {
                // No extension could be created from the assembly, so the user is told and nothing
                // is stored.
                DialogHelper.ShowNoSnippetFound(extension);
            }
            else
            {
                ExtInfo info = new ExtInfo(ext, extension.name, CommonCodeManager.GetAllReferences(extension, commonCodeAssemblies));
                if (SetSiteWithReferences(DTE, package, info))
                {
                    extensions.Add(extension.id, info);
                }
            }
        }

        /// <summary>
        /// An id that is not installed is ignored.
        /// </summary>
        public void Delete(uint id)
        {
            if (extensions.ContainsKey(id))
            {
                CloseWithReferences(extensions[id]);
                extensions.Remove(id);
            }
        }

        public void Close()
        {
            // Nothing is removed inside the loop; the dictionary is cleared afterwards, so the
            // enumeration is not disturbed.
            foreach (var p in extensions)
            {
                CloseWithReferences(p.Value);
            }
            extensions.Clear();
        }

        private bool SetSiteWithReferences(DTE2 dte, Package package, ExtInfo info)
        {
            // References are added before SetSite so the resolver can find them if SetSite causes
            // them to load.
            resolver.AddRange(info.referencedAssemblies);
            try
            {
                info.ext.SetSite(dte, package);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "[Visual Commander] Extension \"" + info.name + "\" SetSite exception", MessageBoxButton.OK, MessageBoxImage.Error);
                // It is not stored, so nothing would remove them later.
                resolver.RemoveRange(info.referencedAssemblies);
                return false;
            }
            return true;
        }

        private void CloseWithReferences(ExtInfo info)
        {
            try
            {
                info.ext.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "[Visual Commander] Extension \"" + info.name + "\" Close exception", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Placed in finally so the references are removed whether or not the extension's
                // Close threw.
                resolver.RemoveRange(info.referencedAssemblies);
            }
        }

        class ExtInfo
        {
            public IExtension ext;
            public string name;
            public List<string> referencedAssemblies;

            public ExtInfo(IExtension ext_, string name_, List<string> referencedAssemblies_)
            {
                ext = ext_;
                name = name_;
                // Copies the list, so later changes to the caller's list cannot alter what is
                // removed from the resolver.
                referencedAssemblies = new List<string>(referencedAssemblies_);
            }
        }
    }
}
