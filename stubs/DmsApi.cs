// Stand-in for the DMS (document management system) client's shared types: dialog results and the
// connection a document belongs to. The replacement client over a local folder is in Dms.cs.
namespace DmsApi
{
    public enum DmsDialogResult
    {
        Ok,
        Cancel,
        FILE_NOT_FOUND
    }
}

namespace DmsApi.Interfaces
{
    public interface IConnection
    {
        bool IsLoggedIn { get; }
        string User { get; }
        string Datasource { get; }
    }
}
