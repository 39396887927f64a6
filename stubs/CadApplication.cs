// Stand-in for the CAD application that loads the add-in (IAppConnector), which this machine cannot have.
// Its documents are text files; a line "ref NAME" references the file NAME in the document's folder.
// It keeps the open documents in memory, saved or not; the last opened is the active one. It has no window.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Stubs
{
    public class CadApplication : IAppConnector
    {
        private class Document
        {
            public string Path { get; set; }
            public string Content { get; set; }
            public bool Saved { get; set; }
        }

        private readonly List<Document> _open = new List<Document>();

        /// <summary>
        /// Appends a line to the active document and leaves it unsaved.
        /// </summary>
        public void Edit(string text)
        {
            Document active = _open.Last();
            active.Content += text + "\n";
            active.Saved = false;
        }

        public IFile GetActiveHost()
        {
            return _open.Count > 0 ? new Autodesk.DataManagement.Addin.Framework.Services.File(_open.Last().Path) : null;
        }

        public IList<IFile> GetDirectChildren(IFile file)
        {
            return References(file)
                .Select(name => (IFile)new Autodesk.DataManagement.Addin.Framework.Services.File(Path.Combine(file.Path, name)))
                .ToList();
        }

        public IList<string> GetRefIds(IFile host, IList<IFile> children)
        {
            return children.Select(child => "ref " + child.Name).ToList();
        }

        public void OpenFile(string path)
        {
            Document document = Find(path);
            if (document == null)
            {
                document = new Document { Path = Path.GetFullPath(path), Content = File.ReadAllText(path), Saved = true };
            }
            _open.Remove(document);
            _open.Add(document);
        }

        public bool IsFileSaved(IFile file)
        {
            Document document = Find(file.FullPathName);
            return document == null || document.Saved;
        }

        public string SaveFile(IFile file)
        {
            Document document = Find(file.FullPathName);
            File.WriteAllText(document.Path, document.Content);
            document.Saved = true;
            return null;
        }

        public bool CloseFile(IFile file)
        {
            Document document = Find(file.FullPathName);
            if (document != null && !document.Saved)
            {
                return false;
            }
            _open.Remove(document);
            return true;
        }

        public void ReopenFile(IFile file, string path)
        {
            _open.Remove(Find(file.FullPathName));
            OpenFile(path);
        }

        public IFile RelocateFile(IFile file, string path)
        {
            Document document = Find(file.FullPathName);
            if (document == null)
            {
                return null;
            }
            document.Path = Path.GetFullPath(path);
            IFile relocated = new Autodesk.DataManagement.Addin.Framework.Services.File(document.Path);
            SaveFile(relocated);
            return relocated;
        }

        /// <summary>
        /// Writes the document's viewable beside it.
        /// </summary>
        public IFile PublishVisualization(IFile file)
        {
            // The viewable written here is plain text naming the document and copying its content
            // under a .dwf name, not a published drawing.
            string path = file.FullPathName + ".dwf";
            File.WriteAllText(path, "viewable of " + file.Name + "\n" + File.ReadAllText(file.FullPathName));
            return new Autodesk.DataManagement.Addin.Framework.Services.File(path);
        }

        /// <summary>
        /// Empty body here, so no title ever changes, since these documents have no window to show
        /// one in.
        /// </summary>
        public void UpdateDocumentTitle(IFile file = null)
        {
        }

        private Document Find(string path)
        {
            return _open.FirstOrDefault(document => document.Path == Path.GetFullPath(path));
        }

        private IEnumerable<string> References(IFile file)
        {
            Document document = Find(file.FullPathName);
            string content = document != null ? document.Content : File.ReadAllText(file.FullPathName);
            return content.Split('\n')
                .Where(line => line.StartsWith("ref "))
                .Select(line => line.Substring(4).Trim());
        }
    }
}
