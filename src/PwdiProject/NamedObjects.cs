using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace PwdiProject
{
    [DataContract(IsReference = true)]
    [KnownType(typeof(ProjectItem))]
    [KnownType(typeof(ProjectFolder))]
    public class NamedObject
    {
        [DataMember] public Guid Id { get; set; } = Guid.NewGuid();
        [DataMember] public string Name { get; set; }
    }

    [DataContract(IsReference = true)]
    public class NamedWithAttachments : NamedObject
    {
        [DataMember] public List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }

    /// <summary>
    /// A link from its master object to a project item, at the version that RepositoryPath names.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Attachment : NamedObject
    {
        [DataMember] private ProjectItem _projectItem;

        /// <summary>
        /// Null when the linked item is no longer in the project; RepositoryPath still names it.
        /// </summary>
        public ProjectItem ProjectItem
        {
            get { return _projectItem; }
            set
            {
                _projectItem = value;
                if (value != null && value.Document != null) RepositoryPath = value.Document.RepositoryPath;
            }
        }

        [DataMember] public NamedObject MasterObject { get; set; }
        [DataMember] public string RepositoryPath { get; set; }
        [DataMember] public string AttachmentType { get; set; }
    }

    [DataContract(IsReference = true)]
    public class ProjectAttributesSource : NamedObject
    {
        [DataMember] public string ConnectedProjectId { get; set; }
        [DataMember] public string ConnectedProjectName { get; set; }
        [DataMember] public RepositoryObjectRef WorkArea { get; set; }
    }

    public interface IParameterProvider
    {
    }

    public static class MonikerExtensions
    {
        private static readonly Regex VersionSuffix = new Regex(@"#\d+$");

        /// <summary>
        /// The version of a moniker, as "#3"; empty when it names none.
        /// </summary>
        public static string GetMonikerVersion(this string moniker)
        {
            return moniker == null ? "" : VersionSuffix.Match(moniker).Value;
        }

        /// <summary>
        /// The moniker less its version: "dms://ds/a.dgn#3" gives "dms://ds/a.dgn".
        /// </summary>
        public static string GetMonikerWithoutVersion(this string moniker)
        {
            return moniker == null ? null : VersionSuffix.Replace(moniker, "");
        }
    }
}
