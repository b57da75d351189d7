/*
 * Holds product naming and version strings in a lowercase garvenex namespace, separate from
 * Garvenex. The class is internal by default, and its fields are public static but not readonly,
 * so they can be reassigned at run time.
 */
namespace garvenex
{
    static class Version
	{
		public static string ProductNumber = "0";
		public static string ObjectName = "Garvenex.Interop";
		public static string ModuleName = "garvenex";
		public static string VersionShort = "0.0.0";
		public static string VersionLong = "0.0.0.0 (0)";
		public static string UpdateVersionShort = "0.0.0";
		public static string DisplayVersionShort = "0.0.0";
        public static string DisplayVersionLong = "0.0.0.0 (0)";
		public static string WindowsRegistryKey = "Software\\\\";
		public static string WindowsRegistryKeyNoSoftware = "\\";
        public static string ApplicationName = "";
        public static string ApplicationNameNoSpace = "";
        public static string ApplicationCompany = "";
        public static string ApplicationCopyright = "";
    }
}
