// A yes/no decision tree: from the root, each node runs its action, then its criterion picks the branch.
public class DecisionTree {

	public DecisionTreeNode root;

	// A null parent makes the node the root.
	public void AttachNode(DecisionTreeNode node, DecisionTreeNode parent, bool branch)
	{
		if (parent == null)
			root = node;
		else
			parent.SetNode(node, branch);
	}

	// Walks from the root until a branch has no node.
	public void Execute(Unit ego)
	{
		DecisionTreeNode node = root;
		while (node != null)
		{
			if (node.action != null)
				node.action(ego);
			node = node.criterion(ego) ? node.yesNode : node.noNode;
		}
	}
}
