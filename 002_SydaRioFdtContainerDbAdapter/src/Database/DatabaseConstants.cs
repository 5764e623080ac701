/*
 * Names of the database tables and length limits for the binary and XML data columns, gathered in
 * one place. Table names are plain string constants and must match what the mapped classes and
 * queries use.
 */
namespace SydaRio.FdtContainer.DbAdapter.Database
{
    internal static class DatabaseConstants
    {
        public const int BinaryDataColumnMaxLength = 8000;
        public const int XmlDataColumnMaxLength = 4000;

        public static class DTMInstanceDataTable
        {
            public const string Name = "DTMInstanceDataTable";
        }

        public static class ProjectTable
        {
            public const string Name = "ProjectTable";
        }

        public static class DTMTable
        {
            public const string Name = "DTMTable";
        }

        public static class TopologyTable
        {
            public const string Name = "TopologyTable";
        }

        public static class BinaryDataTable
        {
            public const string Name = "BinaryData";
        }

        public static class XmlDataTable
        {
            public const string Name = "XmlData";
        }
    }
}
