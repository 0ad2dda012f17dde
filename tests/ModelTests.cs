/*
 * Unit tests of the project model. Sample builds a small in-memory project that the other test
 * classes also use. The tests check that making a version active moves the links of the old active
 * version onto it, and that GetMasterProjects lists each linking folder or item once. They also
 * check that removing an item leaves its links with only a moniker, and that versions come from
 * the "#n" suffix of repository monikers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PwdiProject;
using Xunit;

namespace PwdiProjectPresentation.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// A project with an Update folder holding versions 1 (active) and 2 of plan.dgn, and a
        /// Main folder whose master item links version 1.
        /// </summary>
        internal static Project Sample(out ProjectItem v1, out ProjectItem v2, out ProjectItem master, Project project = null)
        {
            // When a project is given, the sample is added to it, so a document's own project can
            // be filled and then saved.
            project = project ?? new Project();
            var update = new ProjectFolder { Name = "Update", FolderRole = FolderRole.Update, Project = project };
            var main = new ProjectFolder { Name = "Main", FolderRole = FolderRole.Main, Project = project };
            // Main is added first, so Folders[0] is the Main folder in the tests.
            project.Folders.AddRange(new[] { main, update });
            v1 = Item("plan.dgn#1");
            v1.IsActive = true;
            v2 = Item("plan.dgn#2");
            master = Item("site.dgn");
            update.Add(v1);
            update.Add(v2);
            main.Add(master);
            // The sample's only attachment: master links v1, the active version.
            master.Attachments.Add(new Attachment { Name = "plan", ProjectItem = v1, MasterObject = master });
            return project;
        }

        private static ProjectItem Item(string id)
        {
            return new ProjectItem
            {
                Name = id.Split('#')[0],
                Document = new RepositoryObjectRef
                {
                    Repository = new Repository { RepositoryType = RepositoryType.Dms },
                    RepositoryId = id,
                    RepositoryPath = "dms://ds/" + id
                }
            };
        }

        [Fact]
        public void SettingAnActiveVersionMovesTheLinksOfTheOldOne()
        {
            // A temporary path that is never written; the test needs only the document's project.
            var document = new ProjectDocument(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            Sample(out var v1, out var v2, out var master, document.Project);

            Assert.True(document.SetAsActiveVersionWithSwitch(v2, out var updated, true));

            Assert.True(v2.IsActive);
            Assert.False(v1.IsActive);
            // The one attachment that linked v1 is reported as updated, and it now carries v2 and
            // v2's path.
            Assert.Same(master.Attachments[0], updated.Single());
            Assert.Same(v2, master.Attachments[0].ProjectItem);
            Assert.Equal("dms://ds/plan.dgn#2", master.Attachments[0].RepositoryPath);
            // The active version can't be made active again.
            Assert.False(document.SetAsActiveVersionWithSwitch(v2, out updated, true));
            Assert.Empty(updated);
        }

        [Fact]
        public void MastersAreTheObjectsLinkingTheItemsEachOnce()
        {
            var project = Sample(out var v1, out var v2, out var master);
            var folder = project.Folders[0];
            // The Main folder now links v2, and master links v2 in addition to v1.
            folder.Attachments.Add(new Attachment { ProjectItem = v2, MasterObject = folder });
            master.Attachments.Add(new Attachment { ProjectItem = v2, MasterObject = master });

            // Main comes before master, and master appears once despite its two links.
            Assert.Equal(new NamedObject[] { folder, master }, project.GetMasterProjects(new List<ProjectItem> { v1, v2 }));
            // No attachment links master.
            Assert.Empty(project.GetMasterProjects(new List<ProjectItem> { master }));
        }

        [Fact]
        public void ExcludingAnItemLeavesItsLinksWithTheMonikerOnly()
        {
            var project = Sample(out var v1, out _, out var master);
            project.Remove(v1);

            Assert.DoesNotContain(v1, project.ItemsFlat);
            Assert.Null(master.Attachments[0].ProjectItem);
            // The link loses its item, but its path still names plan.dgn once the version is
            // stripped.
            Assert.Equal("dms://ds/plan.dgn", master.Attachments[0].RepositoryPath.GetMonikerWithoutVersion());
        }

        [Fact]
        public void VersionsAreReadFromTheMoniker()
        {
            var project = Sample(out var v1, out var v2, out var master);

            // v1's other versions are the items sharing its moniker without "#n": here only v2.
            Assert.Equal(new[] { v2 }, v1.GetOtherVersions());
            // VersionUI is the text after "#".
            Assert.Equal("2", v2.VersionUI);
            // A moniker without a version stays as it is, and its item is no version.
            Assert.Equal("dms://ds/site.dgn", "dms://ds/site.dgn".GetMonikerWithoutVersion());
            Assert.Null(master.VersionUI);
            Assert.Empty(master.GetOtherVersions());
        }
    }
}
