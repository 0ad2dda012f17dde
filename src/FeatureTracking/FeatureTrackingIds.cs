namespace PwdiProjectPresentation.FeatureTracking
{
    /// <summary>
    /// Identifiers for tracked usage events. Each property returns a fixed literal. Changing one
    /// changes the identifier recorded for that event, so earlier and later records no longer
    /// match.
    /// </summary>
    internal class FeatureTrackingIds
    {
        //Create project
        public static string CreateProjectPW => "CreateProjectPW";

        // Load project
        public static string LoadProjectPW => "LoadProjectPW";

        // Create project Share
        public static string CreateProjectShare => "CreateProjectShare";

        // Load project Share
        public static string LoadProjectShare => "LoadProjectShare";

        // Create Asset Mapping 
        public static string CreateAsset => "CreateAsset";
        // Create Component Mapping
        public static string CreateComponent => "CreateComponent";
        // Create Person Mapping
        public static string CreatePerson => "CreatePerson";
        // Create Location Mapping
        public static string CreateLocation => "CreateLocation";
        // Create Item Mapping
        public static string CreateItem => "CreateItem";

        // Create Mapping
        public static string CreateMapping => "CreateMapping";

    }
}
