using System;
using System.Windows.Forms;

namespace WindAlarm
{
	/// <summary>
	/// A tree view with a check box on each node. Checking a node by click or by SetChecked raises
	/// BeforeCheck, whose cancel holds, and AfterCheck.
	/// </summary>
	public class TriStateTreeView : TreeView
	{
		public enum CheckState { Unchecked, Checked, Indeterminate }

		public TriStateTreeView() {
			CheckBoxes = true;
		}

		public CheckState GetChecked(TreeNode node) {
			return node.Checked ? CheckState.Checked : CheckState.Unchecked;
		}

		/// <summary>
		/// Indeterminate shows, like Unchecked, an empty box.
		/// </summary>
		public void SetChecked(TreeNode node, CheckState state) {
			node.Checked = (state == CheckState.Checked);
		}

		/// <summary>
		/// The node after this one in tree order: its first child, else its next sibling, else the
		/// next sibling of the nearest parent that has one. After the last node the walk wraps
		/// round to the first root node. The order is the same whether or not the walk goes on
		/// from an earlier call (bContinue).
		/// </summary>
		public TreeNode NextNodeInHierarchy(TreeNode node, bool bContinue) {
			if (node.Nodes.Count > 0)
				return node.Nodes[0];
			while (node != null) {
				if (node.NextNode != null)
					return node.NextNode;
				node = node.Parent;
			}
			return (Nodes.Count > 0) ? Nodes[0] : null;
		}

		/// <summary>
		/// Expands the node's parents, selects the node and scrolls it into view.
		/// </summary>
		public void EnsureNodeIsExpandedAndVisible(TreeNode node) {
			for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
				parent.Expand();
			SelectedNode = node;
			node.EnsureVisible();
		}
	}
}
