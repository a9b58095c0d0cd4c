using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Text;

namespace RoslynWorkspace
{
    /// <summary>
    /// A Roslyn workspace holding the snippet being edited: one project with the snippet's
    /// references and one document opened on the editor buffer's text, kept in step with the
    /// buffer, so the IDE's language services (taken from its MEF catalog) can serve it.
    /// </summary>
    public class Workspace
    {
        SnippetWorkspace workspace;
        BufferTextContainer container;

        public Workspace(IComponentModel componentModel, ITextBuffer textBuffer, List<string> references)
        {
            workspace = new SnippetWorkspace(GetHostServices(componentModel));
            bool vb = textBuffer.ContentType.IsOfType("Basic");
            ProjectInfo project = ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Create(), "Snippet", "Snippet",
                vb ? LanguageNames.VisualBasic : LanguageNames.CSharp,
                metadataReferences: references.Select(r => MetadataReference.CreateFromFile(r)));
            workspace.AddProject(project);

            container = new BufferTextContainer(textBuffer);
            DocumentId document = DocumentId.CreateNewId(project.Id);
            workspace.AddDocument(DocumentInfo.Create(document, vb ? "Snippet.vb" : "Snippet.cs",
                loader: TextLoader.From(TextAndVersion.Create(container.CurrentText, VersionStamp.Create()))));
            workspace.OpenDocument(document, container);
        }

        public void Close()
        {
            container.Close();
            workspace.Dispose();
        }

        /// <summary>
        /// The host services of the IDE's own workspace, which its MEF catalog exports under this
        /// contract name; Roslyn's default ones where there is none.
        /// </summary>
        static HostServices GetHostServices(IComponentModel componentModel)
        {
            const string contract = "Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace";
            Export export = componentModel.DefaultExportProvider.GetExports(
                new ContractBasedImportDefinition(contract, contract, null, ImportCardinality.ZeroOrMore, false, false, System.ComponentModel.Composition.CreationPolicy.Any)).FirstOrDefault();
            Microsoft.CodeAnalysis.Workspace ideWorkspace = export != null ? export.Value as Microsoft.CodeAnalysis.Workspace : null;
            return ideWorkspace != null ? ideWorkspace.Services.HostServices : MefHostServices.DefaultHost;
        }

        class SnippetWorkspace : Microsoft.CodeAnalysis.Workspace
        {
            public SnippetWorkspace(HostServices host) : base(host, "VisualCommander")
            {
            }

            public override bool CanOpenDocuments
            {
                get { return true; }
            }

            public void AddProject(ProjectInfo project)
            {
                OnProjectAdded(project);
            }

            public void AddDocument(DocumentInfo document)
            {
                OnDocumentAdded(document);
            }

            public void OpenDocument(DocumentId document, SourceTextContainer textContainer)
            {
                OnDocumentOpened(document, textContainer);
            }
        }

        /// <summary>
        /// The buffer's text as Roslyn sees it; each buffer change is passed on as TextChanged.
        /// </summary>
        class BufferTextContainer : SourceTextContainer
        {
            ITextBuffer buffer;
            SourceText current;

            public BufferTextContainer(ITextBuffer buffer_)
            {
                buffer = buffer_;
                current = SourceText.From(buffer.CurrentSnapshot.GetText());
                buffer.Changed += OnBufferChanged;
            }

            public override SourceText CurrentText
            {
                get { return current; }
            }

            public override event EventHandler<TextChangeEventArgs> TextChanged;

            public void Close()
            {
                buffer.Changed -= OnBufferChanged;
            }

            void OnBufferChanged(object sender, TextContentChangedEventArgs e)
            {
                SourceText old = current;
                current = SourceText.From(e.After.GetText());
                if (TextChanged != null)
                    TextChanged(this, new TextChangeEventArgs(old, current, current.GetChangeRanges(old)));
            }
        }
    }
}
