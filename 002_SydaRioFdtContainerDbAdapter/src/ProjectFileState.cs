/*
 * The three states a project file can report through IDbFile.GetProjectFileState.
 */
namespace SydaRio.FdtContainer.DbAdapter
{
    public enum ProjectFileState
    {
        Valid,
        ReadOnly,
        Invalid
    }
}
