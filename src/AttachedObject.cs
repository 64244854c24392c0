/*
 * Snaps this object onto a named descendant of its parent. With IsRotation set, Attach copies
 * rotation and position and reparents under the target. Otherwise LateUpdate searches again each
 * frame and copies position only.
 */
using UnityEngine;

public class AttachedObject : MonoBehaviour {
	
	public string AttachedObjectName;
	private Transform go;
	public  bool IsRotation=true;
	
    void Start () {
	}
	
	public void Attach () {
	    if (this.gameObject.transform.parent != null) {
	        var transform = this.gameObject.transform.parent.FindDeepChild(AttachedObjectName);
	        // A missing target logs the parent's name and deactivates this object.
	        if (transform == null) {
	            Debug.LogWarning(this.gameObject.transform.parent.name);
	            this.gameObject.SetActive(false);
	            return;
	        }
	        if(IsRotation)
            	this.gameObject.transform.rotation = transform.rotation;
	        this.gameObject.transform.position = transform.position;
	        go = transform;
	        if(IsRotation)
	            this.transform.parent = go;
	    }
	}
	void LateUpdate(){
		if(!IsRotation){
            var transform = this.gameObject.transform.parent.FindDeepChild(AttachedObjectName);
            this.gameObject.transform.position =transform.position;
		}
	}
}
