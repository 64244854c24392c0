/*
 * Pulses the attached widget's alpha as the absolute sine of time multiplied by Speed.
 */
using UnityEngine;

public class TwinkLabel : MonoBehaviour
{
  public float Speed;
  private UIWidget twinkTarget;

  void Start ()
  {
    twinkTarget = this.GetComponent<UIWidget>();
  }

  void Update ()
  {
    if(twinkTarget!=null)
      twinkTarget.alpha = Mathf.Abs( Mathf.Sin(Time.time* Speed) );
  }
}
