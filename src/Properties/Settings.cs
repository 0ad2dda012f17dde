using System.Configuration;

namespace PwdiProjectPresentation.Properties
{
    /// <summary>
    /// The user's settings of the presentation.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default source of new projects, a ProjectPresentation.SourceType as int.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DefaultProjectSource
        {
            get { return (int)this[nameof(DefaultProjectSource)]; }
            set { this[nameof(DefaultProjectSource)] = value; }
        }

        /// <summary>
        /// How many entries the recent lists keep.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int MaxListSize
        {
            get { return (int)this[nameof(MaxListSize)]; }
            set { this[nameof(MaxListSize)] = value; }
        }

        /// <summary>
        /// Base address of the online project share's portal.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost/projectshare/")]
        public string ProjectSharePortalUrl
        {
            get { return (string)this[nameof(ProjectSharePortalUrl)]; }
            set { this[nameof(ProjectSharePortalUrl)] = value; }
        }
    }
}
