namespace SydaRio.FdtContainer.DbAdapter
{
    /// <summary>
    /// Used for getting the data of a dtm instance data
    /// while loading a container.
    /// </summary>
    internal delegate byte[] DtmInstanceDataReader();
}
