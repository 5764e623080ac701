namespace MELVIRIX.FDConfigurator.WpfControls
{
    /// <summary>
    /// Placeholder: ProjectView.cs imports this namespace and uses nothing of it.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
