/// <summary>
/// Data holder pairing a type tag string with an ISO date string.
/// </summary>
public class _Date
{
    public string __type { get; set; }
    public string iso { get; set; }
}
