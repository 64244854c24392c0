/*
 * Each instance adds itself to the static TeamControllerList in Awake; this class never removes
 * them. A team not run by AI can be dragged with the mouse. OnMouseDown records the object's
 * screen depth and its offset from the cursor, and OnMouseDrag moves the object along x while
 * keeping its y and setting z to 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamController : MonoBehaviour
{
    public Unit[] Units;
    public int Force;

    /// <summary>
    /// Created by the first Awake and shared by every TeamController.
    /// </summary>
    public static List<TeamController> TeamControllerList = null;

    private void Awake()
    {
        if (TeamControllerList == null)
        {
            TeamControllerList = new List<TeamController>();
        }

        TeamControllerList.Add(this);
    }

    // Use this for initialization
    void Start()
    {
        if (IsAI)
        {
            foreach (TeamController TC in TeamControllerList)
            {
                
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }   

    /// <summary>
    /// When true, both mouse handlers return at once and the team cannot be dragged.
    /// </summary>
    public bool IsAI = true;

    private Vector3 screenPoint;
    private Vector3 offset;

    private void OnMouseDown()
    {
        if (IsAI == true)
        {
            return;
        }

        screenPoint = Camera.main.WorldToScreenPoint(this.gameObject.transform.position);
        // The stored offset keeps the object from jumping to the cursor when a drag begins.
        offset = this.gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
    }

    void OnMouseDrag()
    {
        if (IsAI == true)
        {
            return;
        }

        Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
        // Only x follows the mouse; y stays where it was and z is forced to 0.
        Vector3 curPosition2 = new Vector3(curPosition.x, this.transform.position.y, 0.0f);

        transform.position = curPosition2;
    }
}
