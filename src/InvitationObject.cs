/// <summary>
/// Data holder for an invitation: message, owner and target strings, plus object id and timestamps.
/// </summary>
public class InvitationObject
{
    public string message { get; set; } 
    public string owner { get; set; }
    public string target { get; set; }
    public string objectId { get; set; }
    public string createdAt { get; set; }
    public string updatedAt { get; set; }
}
