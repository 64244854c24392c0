/// <summary>
/// Contract for path nodes that report walkability for a caller-supplied context.
/// </summary>
public interface IPathNode<TUserContext>
{
	bool IsWalkable(TUserContext inContext);
}
