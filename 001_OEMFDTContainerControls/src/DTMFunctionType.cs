namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Kind of a DTM function menu entry.
    /// </summary>
    public enum DTMFunctionType
    {
        Functions = 0,
        /// <summary>
        /// The constructor of DTMFunctionMenuClickedEventArgs never produces StandardFunctions.
        /// </summary>
        StandardFunctions = 1,
        Function = 2,
        StandardFunction = 3,
        Document = 4
    }
}
