public class DecisionTreeNode {

	public EvaluationDelegate criterion;
	public ActionDelegate action;
	public string debugComment;

	public DecisionTreeNode yesNode;
	public DecisionTreeNode noNode;

	// The child followed when the criterion gives branch.
	public void SetNode(DecisionTreeNode child, bool branch)
	{
		if (branch)
			yesNode = child;
		else
			noNode = child;
	}
}
