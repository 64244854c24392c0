/// <summary>
/// Contract for objects that carry a readable and writable integer index.
/// </summary>
public interface IIndexedObject
{
	int Index { get; set; }
}
