/*
 * Tests project documents against real files. Each test gets a fresh temporary directory, created
 * in the constructor and deleted with its contents in Dispose, so files never pass from one test
 * to another. The tests cover ProjectLocker's exclusive lock and save-on-dispose, and reloading a
 * file that another ProjectDocument changed, with the reloaded objects reported by Id. They also
 * cover ProjectAttrReader's order of DMS then online attributes, and syncing a DMS-mapped folder
 * and fetching a version. Dms.Provider and ConnectClient.Instance are static, so tests that set
 * them replace them for the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PwdiProject;
using PwdiProjectPresentation.ConnectClient;
using PwdiProjectPresentation.Mappings;
using PwdiProjectPresentationDms;
using Xunit;

namespace PwdiProjectPresentation.Tests
{
    public class DocumentTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test, since xUnit builds a new instance of the class for each test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DocumentTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void LockerSavesOnlyWhatNeedsUpdateAndRefusesASecondLock()
        {
            var path = Path.Combine(_dir, "p.xml");
            var document = new ProjectDocument(path);
            using (var locker = new ProjectLocker(document))
            {
                Assert.True(locker.Locked);
                // A second document on the same file cannot lock it while the first lock is held.
                Assert.False(new ProjectLocker(new ProjectDocument(path)).Locked);
            }
            // Disposing a lock without NeedUpdate writes nothing, so the file still doesn't exist.
            Assert.False(File.Exists(path));

            using (var locker = new ProjectLocker(document))
            {
                document.Project.ConnectProjectId = "p1";
                // NeedUpdate makes the save happen on dispose; a fresh document reading "p1"
                // proves the write.
                locker.NeedUpdate = true;
            }
            Assert.Equal("p1", new ProjectDocument(path).Project.ConnectProjectId);
        }

        [Fact]
        public void LockingReloadsAChangedFileAndReportsItsObjectsById()
        {
            var path = Path.Combine(_dir, "p.xml");
            var mine = new ProjectDocument(path);
            var holder = new ProjectPresentationDocument(mine, null);
            var reported = new List<Dictionary<Guid, NamedObject>>();
            holder.ProjectReloaded += (s, e) => reported.Add(e.Objects);
            // Locking while the file is unchanged, here still absent, reloads nothing, so no event
            // fires.
            using (new ProjectLocker(mine)) { }
            Assert.Empty(reported);

            var theirs = new ProjectDocument(path);
            // A second document writes the sample to the same file, so the next lock by mine sees
            // a change.
            ModelTests.Sample(out var v1, out _, out var master, theirs.Project);
            theirs.Save();
            using (new ProjectLocker(mine)) { }

            // Exactly one reload event was raised.
            var objects = reported.Single();
            var item = (ProjectItem)objects[master.Id];
            // The reported objects are the instances now held by mine, not separate objects.
            Assert.Same(mine.Project.ItemsFlat.Single(i => i.Id == master.Id), item);
            // Links are resolved among the same reloaded instances in both directions: attachment
            // to item and attachment to master.
            Assert.Same(objects[v1.Id], item.Attachments[0].ProjectItem);
            Assert.Same(item, ((Attachment)objects[master.Attachments[0].Id]).MasterObject);
            // Six objects: two folders, three items and one attachment.
            Assert.Equal(6, objects.Count);
        }

        [Fact]
        public void AttributeReaderReadsTheWorkAreaThenTheOnlineProject()
        {
            var workArea = Path.Combine(_dir, "dms", "Work");
            Directory.CreateDirectory(workArea);
            // The spaces around the first "=" are trimmed, so "Client = City" is read as
            // Client=City.
            File.WriteAllLines(Path.Combine(workArea, ".workarea"), new[] { "Client = City", "Phase=Design" });
            // A project line for p1 carrying the attribute Number=42.
            File.WriteAllLines(Path.Combine(_dir, "projects.txt"), new[] { "p1\tBridge\tNumber=42" });
            Dms.Provider = new Dms(Path.Combine(_dir, "dms"));
            ConnectClient.ConnectClient.Instance = new ConnectClient.ConnectClient(Path.Combine(_dir, "projects.txt"));

            var source = new ProjectAttributesSource { WorkArea = new RepositoryObjectRef { RepositoryId = "Work" }, ConnectedProjectId = "p1" };
            // Work-area attributes come first, in file order, then the online ones.
            Assert.Equal(new[] { "Client=City", "Phase=Design", "Number=42" },
                new ProjectAttrReader(source).Attributes.Select(a => new AttributeWithValue(a)).Select(a => a.Name + "=" + a.Value));
            // An unknown online project adds nothing.
            source.ConnectedProjectId = "p2";
            // p2 is not listed, so only the two work-area attributes remain.
            Assert.Equal(2, new ProjectAttrReader(source).Attributes.Count);
        }
    
        [Fact]
        public void SyncingAFolderAddsTheDocumentsItLacksAndFetchingBringsThemHere()
        {
            var updates = Path.Combine(_dir, "dms", "Work", "Updates");
            Directory.CreateDirectory(updates);
            // Two versions of plan.dgn, told apart by the #1 and #2 suffixes.
            File.WriteAllText(Path.Combine(updates, "plan.dgn#1"), "one");
            File.WriteAllText(Path.Combine(updates, "plan.dgn#2"), "two");
            Dms.Provider = new Dms(Path.Combine(_dir, "dms"), Path.Combine(_dir, "work"));
            var document = new ProjectDocument(Path.Combine(_dir, "p.xml"));
            var folder = new ProjectFolder { FolderRole = FolderRole.Update, Project = document.Project, MappedRepositoryFolder = new RepositoryObjectRef { RepositoryId = "Work/Updates" } };
            document.Project.Folders.Add(folder);

            document.SyncFolder(folder, false);
            // Syncing twice still leaves two items, so the second run adds no duplicates.
            document.SyncFolder(folder, false);

            Assert.Equal(new[] { "dms://dms/Work/Updates/plan.dgn#1", "dms://dms/Work/Updates/plan.dgn#2" }, folder.Items.Select(i => i.Document.RepositoryPath));
            var v2 = folder.Items[1];
            Assert.Equal(new[] { folder.Items[0] }, v2.GetOtherVersions());
            // With false, nothing is fetched, and an item not yet fetched has no local path.
            Assert.Null(v2.GetLocalPath(false));
            // With true, version 2 is fetched, its content "two" can be read, and found is set.
            Assert.Equal("two", File.ReadAllText(document.GetMappedPath(v2, true, out var found)));
            Assert.True(found);
        }
    }
}
