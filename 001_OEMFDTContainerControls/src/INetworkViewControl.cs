/*
 * Contract for a network view that adds, removes and retags DTMs addressed by string node paths.
 * It exposes the path separator, the selected node with its path and context menu, and its events.
 */
using System.Windows.Forms;

namespace OEMFDTContainer.Controls
{
    using OEMFDTContainer.Runtime;
    
    public interface INetworkViewControl
    {
        void AddDTM(string parentNodePath);

        void AddDTM(TypeInfoProvider dtmInfo, string parentNodePath);

        void EditTag(string nodePath);

        void RemoveDTM(string nodePath);

        NetworkViewControlEvents Events { get; }

        string PathSeparator { get; }

        ITopologyNode SelectedNode { get; }

        ContextMenu SelectedNodeContextMenu { get; }

        string SelectedNodePath { get; }
    }
}
