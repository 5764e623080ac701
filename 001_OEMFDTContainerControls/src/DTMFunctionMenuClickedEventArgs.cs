/*
 * Event data for a clicked DTM function menu entry. The constructor classifies the entry once,
 * from the runtime type of the function item, and stores it with the application id, help text and
 * XML data in properties that only this class can set.
 */
using System;
using Fdt.Dtm.Functions;

namespace OEMFDTContainer.Controls
{
    public class DTMFunctionMenuClickedEventArgs : EventArgs
    {
        public DTMFunctionMenuClickedEventArgs(string applId, FunctionItem funcItem, string help, string xmlData)
        {
            // The checks run in order: document, group, then executable. An ExecutableFunction
            // with a non-null ApplicationId becomes StandardFunction. One with a null id, any
            // other item, or a null item falls through to Function.
            if (funcItem is DocumentFunction)
            {
                Type = DTMFunctionType.Document;
            }
            else if (funcItem is FunctionGroup)
            {
                Type = DTMFunctionType.Functions;
            }
            else if ((funcItem is ExecutableFunction) && ((ExecutableFunction)funcItem).ApplicationId != null)
            {
                Type = DTMFunctionType.StandardFunction;
            }
            else
            {
                Type = DTMFunctionType.Function;
            }

            ApplId = applId;
            FunctionItem = funcItem;
            Help = help;
            XmlData = xmlData;
        }

        public DTMFunctionType Type { get; private set; }

        public string ApplId { get; private set; }

        public FunctionItem FunctionItem { get; private set; }

        public string Help { get; private set; }

        public string XmlData { get; private set; }
    }
}
