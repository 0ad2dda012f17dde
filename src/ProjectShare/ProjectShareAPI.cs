using PwdiProjectPresentation.Properties;

namespace PwdiProjectPresentation.ProjectShare
{
    public static class ProjectShareAPI
    {
        /// <summary>
        /// The portal's page of a file of an online project's share.
        /// </summary>
        public static string GetPortalFileUrl(string projectId, string folderId, string fileId)
        {
            return string.Format("{0}/projects/{1}/folders/{2}/files/{3}", Settings.Default.ProjectSharePortalUrl.TrimEnd('/'), projectId, folderId, fileId);
        }
    }
}
