using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using PwdiProject;
using PwdiProjectPresentation.NodeViewModels;
using PwdiProjectPresentation.ObservableCommands;

namespace PwdiProjectPresentation.Example
{
    /// <summary>
    /// The host's observer and link reloader: it opens documents with the shell and remembers them.
    /// </summary>
    public class Host : ICommandObserver, ILinkReloader
    {
        /// <summary>
        /// The documents opened, with the local copy each was opened from and its time then.
        /// </summary>
        private readonly Dictionary<ProjectItem, KeyValuePair<string, DateTime>> _opened = new Dictionary<ProjectItem, KeyValuePair<string, DateTime>>();

        public List<string> SupportedPrinters
        {
            get { return PrinterSettings.InstalledPrinters.Cast<string>().ToList(); }
        }

        public void AddCustomItemsToMenu(object obj, List<ContextMenuItem> items)
        {
        }

        public void CommandExecuted(CommandId id, object parameter)
        {
            if (id != CommandId.Open && id != CommandId.OpenReadOnly && id != CommandId.CreateLocalCopy) return;
            var item = parameter as ProjectItem ?? (parameter as AttachmentNodeVm)?.Attachment.ProjectItem;
            var path = item?.GetLocalPath(true);
            if (string.IsNullOrEmpty(path)) return;
            _opened[item] = new KeyValuePair<string, DateTime>(path, File.GetLastWriteTimeUtc(path));
            Process.Start(path);
        }

        private IEnumerable<ProjectItem> OpenedLinking(ProjectItem item)
        {
            return _opened.Keys.Where(o => o.Attachments.Any(a => a.ProjectItem == item));
        }

        /// <summary>
        /// The opened documents linking the items whose local copy changed since it was opened.
        /// </summary>
        public List<NamedObject> GetMastersWithNotSaveLinksTo(List<ProjectItem> items)
        {
            return items.SelectMany(OpenedLinking).Distinct()
                .Where(o => File.GetLastWriteTimeUtc(_opened[o].Key) != _opened[o].Value).ToList<NamedObject>();
        }

        public int GetUsagesInActiveDocumentsCount(ProjectItem item)
        {
            return OpenedLinking(item).Count();
        }

        /// <summary>
        /// Brings the newly linked versions next to the opened documents.
        /// </summary>
        public void ReloadLinks(List<Attachment> attachments)
        {
            foreach (var a in attachments.Where(a => a.ProjectItem != null && a.MasterObject is ProjectItem master && _opened.ContainsKey(master)))
                a.ProjectItem.GetLocalPath(true);
        }
    }
}
