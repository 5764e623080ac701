/*
 * Callback signature that receives the ProjectRecord2 instance it concerns.
 */
namespace SydaRio.FdtContainer.DbAdapter
{
    internal delegate void ProjectRecord2Disposing(ProjectRecord2 record);
}
