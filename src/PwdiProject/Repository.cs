using System.Runtime.Serialization;

namespace PwdiProject
{
    /// <summary>
    /// Where a document is kept. Each second name is the same kind as the first.
    /// </summary>
    public enum RepositoryType
    {
        Dms,
        Local,
        RSMap,
        A360,
        ProjectShare,
        ProjectWise = Dms,
        ProjectWiseWsg = RSMap,
        ConnectMgmtSvc = A360,
        Share = ProjectShare
    }

    [DataContract]
    public class Repository
    {
        [DataMember] public RepositoryType RepositoryType { get; set; }
    }

    /// <summary>
    /// A document or folder in a repository. For local files RepositoryId and RepositoryPath are the file path.
    /// </summary>
    [DataContract]
    public class RepositoryObjectRef
    {
        [DataMember] public Repository Repository { get; set; }
        [DataMember] public string RepositoryId { get; set; }
        [DataMember] public string RepositoryPath { get; set; }
        [DataMember] public string ParentRepositoryId { get; set; }
        [DataMember] public string OriginalName { get; set; }
    }
}
