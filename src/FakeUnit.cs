/*
 * Marks a preview model and links it to its horse; UnitID starts at -1, and the click and callback
 * methods have empty bodies.
 */
using UnityEngine;

public class FakeUnit : MonoBehaviour
{
    public Horse Horse;
    public int UnitID = -1;

    public void OnMouseUpAsButton()
    {

    }

    public void WhoopCallback()
    {

    }
    public void HitCallback()
    {

    }
    public void StepCallback()
    {

    }
    public void LandingCallback()
    {

    }
    public void JumpCallback()
    {

    }
    public void CastCallback()
    {

    }

}
