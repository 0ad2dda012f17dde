/*
 * Builds the name-value attributes of one attribute source, anew on every read. DMS properties of
 * the source's work area come first, then those of the online project it is connected to. Order is
 * kept and duplicate names are not merged. AttributeWithValue wraps one pair as Name and Value.
 */
using System.Collections.Generic;
using System.Linq;
using PwdiProject;
using PwdiProjectPresentationDms;

namespace PwdiProjectPresentation.Mappings
{
    /// <summary>
    /// Reads the attributes of an attribute source: its work area's properties from the DMS, then
    /// its online project's.
    /// </summary>
    public class ProjectAttrReader
    {
        private readonly ProjectAttributesSource _source;

        public ProjectAttrReader(ProjectAttributesSource source)
        {
            _source = source;
        }

        public List<KeyValuePair<string, string>> Attributes
        {
            get
            {
                // A new list on every read, so nothing is cached between reads.
                var attributes = new List<KeyValuePair<string, string>>();
                // A source without a work area contributes only online attributes.
                if (_source.WorkArea != null)
                    attributes.AddRange(Dms.Provider.Folder.GetProperties(_source.WorkArea.RepositoryId));
                // A null or empty id skips the online lookup altogether. An id the client doesn't
                // know adds nothing, which leaves only the DMS attributes.
                var project = string.IsNullOrEmpty(_source.ConnectedProjectId) ? null
                    : ConnectClient.ConnectClient.Instance.GetProjectInfo(_source.ConnectedProjectId);
                if (project != null)
                    attributes.AddRange(project.Attributes);
                return attributes;
            }
        }
    }

    public class AttributeWithValue
    {
        public AttributeWithValue(KeyValuePair<string, string> attribute)
        {
            Name = attribute.Key;
            Value = attribute.Value;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
