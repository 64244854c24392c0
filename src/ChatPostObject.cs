/*
 * Plain data holder for a chat post: user id, message text, room number, name, level, avatar, team
 * id list, object id and timestamp strings.
 */
using System.Collections.Generic;

public class ChatPostObject
{
    public string userID { get; set; }
    public string msg { get; set; }
    public int room { get; set; }

    public string name { get; set; }
    public int lv { get; set; }
    public AvatarObject avatarInfo { get; set; }
    public List<int> team;

    public string objectId { get; set; }
    public string createdAt { get; set; }
    public string updatedAt { get; set; }
}
