// Stand-in for Fast Shadows' simple blob shadow: nothing is drawn here.
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
}
