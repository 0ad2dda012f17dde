/*
 * Tests view models and commands without windows. They cover settings persisted in
 * Settings.Default, parameter expressions, ObservableCommand reporting to the static observer, the
 * printer list read from that observer, the link version manager relinking through an
 * ILinkReloader, and the item browser's rules for what can be selected. The Observer and Reloader
 * classes record what the code under test hands them. ObservableCommand.Observer and
 * Settings.Default are shared by the whole process, so the command test resets the observer in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PwdiProject;
using PwdiProjectPresentation.Browsers;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.Links;
using PwdiProjectPresentation.ObservableCommands;
using PwdiProjectPresentation.Parameters;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentation.Properties;
using Xunit;

namespace PwdiProjectPresentation.Tests
{
    public class PresentationTests
    {
        [Fact]
        public void SettingsPanelStoresWhatIsChosenAndCloses()
        {
            var vm = new SettingsViewModel { SettingsShown = true };
            // Choosing a source writes its number into Settings.Default at once, and new instances
            // read it back from there.
            vm.SelectedSource = vm.AllowedSources.Single(s => s.SourceType == SourceType.Connect);
            vm.SelectedRecentListSize = 12;

            Assert.Equal((int)SourceType.Connect, Settings.Default.DefaultProjectSource);
            Assert.Equal(SourceType.Connect, new SettingsViewModel().SelectedSource.SourceType);
            Assert.Equal(12, new SettingsViewModel().SelectedRecentListSize);
            // Closing hides the panel.
            vm.CloseCmd.Execute(null);
            Assert.False(vm.SettingsShown);
            // A stored number that names no source selects none.
            Settings.Default.DefaultProjectSource = 99;
            Assert.Null(vm.SelectedSource);
        }

        [Fact]
        public void ParameterExpressionEnclosesTheName()
        {
            Assert.Equal("$Width$", new ParameterBase { Name = "Width" }.Expression);
        }

        private class Observer : ICommandObserver
        {
            /// <summary>
            /// The printers that ProjectSettingsSources offers are read from this list.
            /// </summary>
            public List<string> SupportedPrinters { get; } = new List<string> { "Plotter" };
            public List<Tuple<CommandId, object>> Executed { get; } = new List<Tuple<CommandId, object>>();
            public void AddCustomItemsToMenu(object obj, List<ContextMenuItem> items) { }
            public void CommandExecuted(CommandId id, object parameter) { Executed.Add(Tuple.Create(id, parameter)); }
        }

        [Fact]
        public void CommandsTellTheHostAndItsPrintersAreOffered()
        {
            var observer = new Observer();
            ObservableCommand.Observer = null;
            // With no observer, no printers are offered.
            Assert.Empty(ProjectSettingsSources.Printers);
            ObservableCommand.Observer = observer;
            try
            {
                var item = new ProjectItem();
                object ran = null;
                // The action receives the item the command was built with, not the null passed to
                // Execute, and the observer is then told the command id and that item.
                new ObservableCommand(p => true, p => ran = p, item, CommandId.OpenReadOnly).Execute(null);

                Assert.Same(item, ran);
                Assert.Equal(Tuple.Create(CommandId.OpenReadOnly, (object)item), observer.Executed.Single());
                Assert.Equal(new[] { "Plotter" }, ProjectSettingsSources.Printers);
            }
            finally
            {
                ObservableCommand.Observer = null;
            }
        }

        private class Reloader : ILinkReloader
        {
            public List<Attachment> Reloaded { get; } = new List<Attachment>();
            /// <summary>
            /// Reports no unsaved masters and no usages.
            /// </summary>
            public List<NamedObject> GetMastersWithNotSaveLinksTo(List<ProjectItem> items) { return new List<NamedObject>(); }
            public int GetUsagesInActiveDocumentsCount(ProjectItem item) { return 0; }
            public void ReloadLinks(List<Attachment> attachments) { Reloaded.AddRange(attachments); }
        }

        [Fact]
        public void LinkVersionManagerRelinksTheChangedLinks()
        {
            var project = ModelTests.Sample(out var v1, out var v2, out var master);
            var reloader = new Reloader();
            // The file name ends in .xml after a random temporary name, so that file does not
            // exist.
            var holder = new ProjectPresentationDocument(new ProjectDocument(Path.GetTempFileName() + ".xml"), reloader);
            var vm = new ManageLinksVm(master);
            // One row, for master's only attachment.
            var link = vm.LinkVersions.Single();
            // The row lists every version of the linked file: v1 and v2.
            Assert.Equal(new[] { v1, v2 }, link.Versions);

            // Nothing chosen: nothing to apply.
            Assert.False(vm.ApplyChanges(holder));
            vm.SelectedLinkVersions = vm.LinkVersions;
            link.SelectedVersion = v2;
            // Reset returns the selection to the version linked now, v1.
            vm.ResetChangesCmd.Execute(null);
            Assert.Same(v1, link.SelectedVersion);
            link.SelectedVersion = v2;
            Assert.True(vm.SwitchToActiveCmd.CanExecute(null));

            // Applying relinks the attachment to v2 and passes the changed attachments to the
            // reloader.
            Assert.True(vm.ApplyChanges(holder));
            Assert.Same(v2, master.Attachments[0].ProjectItem);
            Assert.Equal(master.Attachments, reloader.Reloaded);
            // The affected location is the Update folder holding the versions; the affected master
            // is master.
            Assert.Equal(new[] { v1.ParentFolder }, vm.AffectedLocations);
            Assert.Equal(new[] { master }, vm.AffectedMasters);
        }
    
        [Fact]
        public void ItemBrowserOffersOnlyMappedItemsForChoosing()
        {
            var project = ModelTests.Sample(out _, out _, out var master);
            // An item with no repository document, so it is not mapped.
            master.ParentFolder.Add(new ProjectItem { Name = "unmapped" });
            var vm = new BrowserVm { Project = project, ShowProjectItems = true, OnlyMappedAllowed = true, OnlyItemsSelectable = true };

            // Nodes[0] is the Main folder, the first folder in the sample.
            var main = vm.Nodes[0];
            // A folder cannot be chosen when only items are selectable.
            Assert.False(main.IsSelectable);
            Assert.Same(master, main.Children.Single().Object);
            Assert.True(main.Children.Single().IsSelectable);
            // Without ShowProjectItems, folder nodes have no item children.
            Assert.Empty(new BrowserVm { Project = project }.Nodes[0].Children);
        }
    }
}
