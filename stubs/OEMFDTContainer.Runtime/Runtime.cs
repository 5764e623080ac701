// Stand-in for the FDT container runtime (OEMFDTContainer.Runtime), which is not available here.
// It declares the runtime types that the parts call, with plain in-memory behaviour.
namespace OEMFDTContainer.Runtime
{
    /// <summary>How a database file or a record is accessed. Read-only compares lowest; anything above 0 writes.</summary>
    public enum DataAccessModeEnum
    {
        ReadOnly = 0,
        SharedRead = 1,
        ReadWrite = 2,
        Exclusive = 3,
    }

    /// <summary>The user who holds a project or a record; compared by reference.</summary>
    public class UserInformation
    {
    }

    /// <summary>Entry point of the runtime assembly.</summary>
    public static class RuntimeFactory
    {
    }
}

namespace OEMFDTContainer.Runtime.Callbacks.Database
{
    /// <summary>Placeholder: the namespace is imported by the adapter and holds nothing it uses.</summary>
    internal static class NamespaceDoc
    {
    }
}

namespace OEMFDTContainer.Runtime.ComponentImplementation.Extensions.Cloning
{
    /// <summary>Placeholder: the namespace is imported by the adapter and holds nothing it uses.</summary>
    internal static class NamespaceDoc
    {
    }
}
