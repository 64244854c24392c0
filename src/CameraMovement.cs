/*
 * Orbits a parent object and zooms this camera from mouse input, but only while the pointer is
 * inside a fixed screen rectangle. Left-drag turns the parent: horizontal motion sets yaw and
 * vertical motion sets pitch. The scroll wheel changes the field of view. Every change is applied
 * as a short HOTween tween instead of being set directly. DegreeAxisX and DegreeAxisY carry pitch
 * and yaw from frame to frame, and the two reset methods zero them and tween back to identity
 * rotation and the field of view captured in Awake.
 */
using UnityEngine;
using Holoville.HOTween;

public class CameraMovement : MonoBehaviour {
    public GameObject Parent;
    public float OriginFieldOfView;
    private float DegreeAxisY = 0.0f;
    private float DegreeAxisX = 0.0f;
    private Vector3 mouseMax = new Vector3( 740, 440, 0);
    private Vector3 mouseMin = new Vector3( 240, 220, 0);
	
    void Awake(){
		// Overwrites any Inspector value, so the reset target is the camera's field of view when
		// the object loads.
		OriginFieldOfView = camera.fieldOfView;
    }
    
    void LateUpdate () {
        // Mouse position is in pixels, and the accepted box is x 240–740 and y 220–440; a pointer
        // at (800, 300) is outside it, so nothing happens that frame.
        if(Input.mousePosition.x > mouseMax.x || Input.mousePosition.x < mouseMin.x || Input.mousePosition.y > mouseMax.y || Input.mousePosition.y < mouseMin.y ){
            return;
        }
        
        // Motion under 0.1 is ignored as jitter; larger motion is scaled by 5, so 0.4 becomes a
        // 2-degree step.
        if(Input.GetMouseButton(0) && Mathf.Abs(Input.GetAxis("Mouse X")) > 0.1f){
            RotateLRCamera(Input.GetAxis("Mouse X") * 5);
        }
        
        if(Input.GetMouseButton(0) && Mathf.Abs(Input.GetAxis("Mouse Y")) > 0.1f){
            RotateUDCamera(Input.GetAxis("Mouse Y") * 5);
        }
        
        if(Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0.05f){
            // Scrolling up lowers the value and zooms in: a wheel delta of 0.1 takes 60 to 57.
            // Results at or beyond 10 or 100 are dropped rather than clamped.
            float fov = camera.fieldOfView - Input.GetAxis("Mouse ScrollWheel") * 30;
            if(fov > 10.0f && fov < 100.0f){
                TweenParms scaleParms = new TweenParms();
                scaleParms.Ease(EaseType.EaseOutQuad);
                scaleParms.Prop("fieldOfView", fov);
                HOTween.To(camera, 0.1f, scaleParms);
            }
        }
    }
    
    void RotateLRCamera(float angle){
		TweenParms parms = new TweenParms();
        Quaternion newRotUD = Quaternion.Euler(Parent.transform.rotation.eulerAngles.x, DegreeAxisY, 0.0f);
        DegreeAxisY = DegreeAxisY + angle;
        parms.Ease(EaseType.EaseOutQuad);
        parms.Prop("rotation", newRotUD);
        
        HOTween.To(Parent.transform, 0.1f, parms);
    }
    
    void RotateUDCamera(float angle){
        DegreeAxisX = DegreeAxisX + angle;
        
        // Pitch stays within -60..90 degrees no matter how far the user drags.
        DegreeAxisX = Mathf.Clamp(DegreeAxisX, -60.0f, 90.0f);
        
        // Keeps the parent's current yaw so a pitch step does not undo horizontal rotation.
        Quaternion newRotLR = Quaternion.Euler(DegreeAxisX, Parent.transform.rotation.eulerAngles.y, 0.0f);
        TweenParms parms = new TweenParms();
        parms.Ease(EaseType.EaseOutQuad);
        parms.Prop("rotation", newRotLR);
        HOTween.To(Parent.transform, 0.1f, parms);
    }
    
    public void ResetCameraFieldView(){
        TweenParms parms = new TweenParms();
        parms.Ease(EaseType.EaseOutQuad);
        parms.Prop("fieldOfView", OriginFieldOfView);
        HOTween.To(camera, 1.0f, parms);
    }
    
    public void ResetCameraPosition(){
        DegreeAxisX = 0.0f;
        DegreeAxisY = 0.0f;
        Quaternion newRot = Quaternion.Euler(0.0f, 0.0f, 0.0f);
        TweenParms parms = new TweenParms();
        parms.Ease(EaseType.EaseOutQuad);
        parms.Prop("rotation", newRot);
        
        HOTween.To(Parent.transform, 1.0f, parms);
        
        ResetCameraFieldView();
    }
}
