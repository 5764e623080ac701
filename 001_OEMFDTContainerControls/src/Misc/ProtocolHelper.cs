/*
 * Turns a set of bus categories into a comma-separated list of protocol names read from a DTM
 * catalog. A filter expression of ProtocolID equality terms joined by OR is built first, then
 * passed to the catalog's protocol query with "Name" as the second argument.
 */
using System;
using System.Collections.Generic;
using Fdt;
using OEMFDTContainer.Runtime;
using DTMCatalogData = OEMFDTContainer.Runtime.DTMCatalogData;

namespace OEMFDTContainer.Controls.Misc
{
    internal class ProtocolHelper
    {
        public static String FormatProtocolList(IDTMCatalog dtmCatalog, IEnumerable<BusCategory> busCategories)
        {
            List <string> listProtocols = new List<String>();

            String protocolFilterExpression = GenerateFilterExpressionForProtocolIds(busCategories);
            DTMCatalogData.ProtocolEntry[] protocolEntries = dtmCatalog.ProtocolQuery(protocolFilterExpression, "Name");     

            foreach (DTMCatalogData.ProtocolEntry protocolEntry in protocolEntries)
            {
                listProtocols.Add(protocolEntry.Name);
            }

            // An empty query result gives an empty string; several names are joined with a bare
            // comma, for example 'A,B'.
            if (listProtocols.Count == 0)
            {
                return String.Empty;
            }
            if (listProtocols.Count == 1)
            {
                return listProtocols[0];
            }

            return String.Join(",", listProtocols.ToArray());
        }  

        private static String GenerateFilterExpressionForProtocolIds(IEnumerable<BusCategory> busCategories)
        {
            List<String> protocolIds = new List<String>();

            foreach (BusCategory busCategory in busCategories)
            {
                // Example: categories with IDs A and B give ProtocolID = 'A' OR ProtocolID = 'B'.
                String protocolId = "ProtocolID = '" + busCategory.ProtocolId + "'";
                protocolIds.Add(protocolId);
            }

            // No categories yields an empty filter string, which is passed to the query as is.
            if (protocolIds.Count == 0)
            {
                return String.Empty;
            }
            if (protocolIds.Count == 1)
            {
                return protocolIds[0];
            }

            return String.Join(" OR ", protocolIds.ToArray());
        }
    }
}
