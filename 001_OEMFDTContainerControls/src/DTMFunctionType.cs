namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Kind of a DTM function menu entry.
    /// </summary>
    public enum DTMFunctionType
    {
        /// <summary>
        /// The constructor of DTMFunctionMenuClickedEventArgs never produces StandardFunctions.
        /// </summary>
        Functions = 0,
        StandardFunctions = 1,
        Function = 2,
        StandardFunction = 3,
        Document = 4
    }
}
