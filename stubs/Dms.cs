// Stand-in for the DMS (document management system) client: a working replacement over a folder on
// this machine. Its sub-folders are the DMS folders and its files the documents; a file "name#N" is
// version N of document "name". A ".workarea" file (key=value lines) makes its folder a work area
// with those properties, and a ".connect" file holds the id of the online project linked to it.
// Ids are paths relative to the root with '/'; monikers are "dms://<datasource>/<id>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DmsApi;
using DmsApi.Interfaces;

namespace PwdiProjectPresentationDms
{
    public class Dms
    {
        /// <summary>
        /// The client in use; the host points it at its DMS folder.
        /// </summary>
        public static Dms Provider { get; set; } = new Dms(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dms"));

        public Dms(string root, string workDir = null)
        {
            Root = Path.GetFullPath(root);
            Datasource = Path.GetFileName(Root.TrimEnd(Path.DirectorySeparatorChar));
            WorkDir = workDir ?? Path.Combine(Path.GetTempPath(), "dms-work", Datasource);
            UI = new DmsUi(this);
            Folder = new DmsFolders(this);
            DocumentInfo = new DmsDocuments(this);
        }

        public string Root { get; }
        public string Datasource { get; }
        /// <summary>
        /// Where documents are copied out to.
        /// </summary>
        public string WorkDir { get; }
        public DmsUi UI { get; }
        public DmsFolders Folder { get; }
        public DmsDocuments DocumentInfo { get; }

        public IConnection GetConnectionByDocument(string documentId)
        {
            return File.Exists(PathOf(documentId)) ? new Connection { User = Environment.UserName, Datasource = Datasource } : null;
        }

        internal string PathOf(string id)
        {
            return Path.Combine(Root, (id ?? "").Replace('/', Path.DirectorySeparatorChar));
        }

        internal string IdOf(string path)
        {
            return path.Substring(Root.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        internal string MonikerOf(string id)
        {
            return "dms://" + Datasource + "/" + id;
        }

        private class Connection : IConnection
        {
            public bool IsLoggedIn { get { return true; } }
            public string User { get; set; }
            public string Datasource { get; set; }
        }
    }

    public class DmsFolders
    {
        private readonly Dms _dms;
        internal DmsFolders(Dms dms) { _dms = dms; }

        public bool IsProject(string folderId)
        {
            return File.Exists(Path.Combine(_dms.PathOf(folderId), ".workarea"));
        }

        public string GetName(string folderId)
        {
            return string.IsNullOrEmpty(folderId) ? _dms.Datasource : folderId.Split('/').Last();
        }

        public string GetMoniker(string folderId)
        {
            return _dms.MonikerOf(folderId);
        }

        /// <summary>
        /// The work area's properties; empty when the folder is no work area.
        /// </summary>
        public Dictionary<string, string> GetProperties(string folderId)
        {
            var file = Path.Combine(_dms.PathOf(folderId), ".workarea");
            if (!File.Exists(file)) return new Dictionary<string, string>();
            return File.ReadAllLines(file).Where(l => l.Contains('='))
                .Select(l => l.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        }

        /// <summary>
        /// The online project linked to the folder, Guid.Empty when none.
        /// </summary>
        public Guid GetConnectedProject(string folderId)
        {
            var file = Path.Combine(_dms.PathOf(folderId), ".connect");
            Guid id;
            return File.Exists(file) && Guid.TryParse(File.ReadAllText(file).Trim(), out id) ? id : Guid.Empty;
        }

        /// <summary>
        /// Ids of the documents and their versions in the folder.
        /// </summary>
        public List<string> GetDocuments(string folderId)
        {
            var dir = _dms.PathOf(folderId);
            if (!Directory.Exists(dir)) return new List<string>();
            return Directory.GetFiles(dir).Where(f => !Path.GetFileName(f).StartsWith("."))
                .Select(_dms.IdOf).OrderBy(id => id, StringComparer.Ordinal).ToList();
        }
    }

    public class DmsDocuments
    {
        private readonly Dms _dms;
        internal DmsDocuments(Dms dms) { _dms = dms; }

        /// <summary>
        /// Null when the document does not exist.
        /// </summary>
        public string GetMoniker(string documentId)
        {
            return File.Exists(_dms.PathOf(documentId)) ? _dms.MonikerOf(documentId) : null;
        }

        public string GetName(string documentId)
        {
            return documentId.Split('/').Last().Split('#')[0];
        }

        /// <summary>
        /// The document's local copy; with fetch, copied out of the DMS first. Null when there is none.
        /// </summary>
        public string GetLocalPath(string documentId, bool fetch)
        {
            var source = _dms.PathOf(documentId);
            var local = Path.Combine(_dms.WorkDir, documentId.Replace('/', Path.DirectorySeparatorChar).Replace('#', '_'));
            if (fetch && File.Exists(source))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.Copy(source, local, true);
            }
            return File.Exists(local) ? local : null;
        }
    }

    /// <summary>
    /// The DMS client's dialogs, as plain Windows Forms dialogs over the local folder.
    /// </summary>
    public class DmsUi
    {
        private readonly Dms _dms;
        internal DmsUi(Dms dms) { _dms = dms; }

        public DmsDialogResult SelectFolder(string title, bool showRoot, bool allowCreate, ref string folderId, bool modal)
        {
            using (var dialog = new FolderBrowserDialog { Description = title, ShowNewFolderButton = allowCreate, SelectedPath = _dms.PathOf(folderId) })
            {
                if (dialog.ShowDialog() != DialogResult.OK || !dialog.SelectedPath.StartsWith(_dms.Root))
                    return DmsDialogResult.Cancel;
                folderId = _dms.IdOf(dialog.SelectedPath);
                return DmsDialogResult.Ok;
            }
        }

        public DmsDialogResult DocumentProperties(string documentId)
        {
            var file = new FileInfo(_dms.PathOf(documentId));
            if (!file.Exists) return DmsDialogResult.FILE_NOT_FOUND;
            MessageBox.Show(string.Format("{0}\n{1} bytes\n{2}", _dms.MonikerOf(documentId), file.Length, file.LastWriteTime), file.Name);
            return DmsDialogResult.Ok;
        }
    }
}
