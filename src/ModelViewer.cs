/*
 * Shows one unit's 3D model through a separate camera whose viewport is fitted to a UI frame.
 * Setup replaces any previous model with the unit's asset under Maker, adjusts its look and
 * registers an idle clip as Idle2, which Update replays whenever it stops. SetupCamera should run
 * before the viewer is shown, and SetVisibility turns the viewer on with its camera enabled only
 * after a short delay.
 */
using System;
using UnityEngine;

public class ModelViewer : MonoBehaviour
{
    public int unitID = -999;
    public Camera camera;
    public GameObject Maker;
    public GameObject charModel;

    Rect viewportRect;

    public void Setup(int uid){
        // Asking again for the shown unit, or for a negative id, leaves the current model in
        // place.
        if(unitID == uid || uid < 0)
            return;

        if(charModel != null)
            Destroy(charModel);
        // Destroy takes effect at frame end, so children are deactivated first to hide them at
        // once.
        if(Maker.transform.childCount!=0){
            foreach(Transform child in Maker.transform){
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }
        unitID = uid;
        UnityEngine.Object fObj;
        UnitDataObject udata    = ClientData.GetUnitData(uid);
        ClientData.ClassConfig myclass = udata != null ? ClientData.instance.GetClassConfig(udata._class) : null;
        bool isMyPlayer = UnitDataObject.IsMyMainUnit(uid);

        if (udata == null || myclass == null){
            Debug.LogWarning("");
            return;
        }

        string modelPath        = udata.GetModelPath();

        fObj                    = AssetManager.GetInstance().LoadAsset(modelPath, null);
        GameObject obj          = Instantiate(fObj) as GameObject;
        obj.transform.parent    = Maker.transform;
        MiscUtilities.ResetLocalTransformation(obj.transform);
        FakeUnit fakeUnit           = obj.AddComponent<FakeUnit>();

        DebugUI.SendMsg("[ModelViewer] SetupModel (" + uid.ToString() + ")");

        // Other units get a refreshed avatar config with full lighting; the player's main unit is
        // styled from avatar data at the end instead.
        if(!isMyPlayer) {
            AvatarConfig aconfig    = obj.GetComponent<AvatarConfig>();
            if(aconfig!=null){
                aconfig.Refresh();
                   aconfig.SetGlobalLighting(1f); // force light to 1
            }
        }

        UnityEngine.Animation anim = obj.GetComponent<UnityEngine.Animation>();

        // Any Horse child is removed so only the unit itself is shown.
        foreach(Transform child in obj.transform) {
            Horse horse = child.GetComponent<Horse>();
            if(horse!=null) {
                horse.gameObject.SetActive(false);
                Destroy(horse.gameObject);
            }
        }

        ModelRoot.LoadClassAnimConfig(obj, udata._class);

        string animStr = string.Empty;
        // The class's ViewerIdle clip is preferred; without one, or when it is the rider idle, the
        // demo idle is used.
        if(myclass.animation == null || !myclass.animation.TryGetValue("ViewerIdle", out animStr))
        {
            animStr = "Unit/Animation/DemoIdle";
        }
        if(animStr.Equals("Unit/Animation/Rider/Idle"))
        {
            animStr = "Unit/Animation/DemoIdle";
        }

        AnimationClip aclip = AssetManager.GetInstance().LoadAnimClip(animStr);
        anim.clip = aclip;
        anim.playAutomatically = false;
        // Auto-play is off; Update starts Idle2 and restarts it whenever it stops.
        anim.AddClip(aclip, "Idle2");

        if(isMyPlayer) {
            CharactorGen cgen = new CharactorGen();
            cgen.Setup(ClientData.instance.AvatarData);
            CharactorGen.MyUnitRefresh(obj, cgen);
        }

        charModel = obj;
    }

    //Important to set before it's been opened to avoid flickering
    public void SetupCamera(Camera uiCam, UIWidget frame){
        if(uiCam==null || frame == null){
            return;
        }
        camera.aspect   = frame.aspectRatio;

        //make viewportrect based on that ugly frame
        Vector3[] fourPoint = frame.worldCorners;
        // NGUI corners run bottom-left, top-left, top-right, bottom-right, so 0 and 2 are opposite
        // corners. Example: viewport points (0.1, 0.2) and (0.5, 0.8) give a rect at (0.1, 0.2)
        // sized 0.4 by 0.6.
        Vector3 tl = uiCam.WorldToViewportPoint(fourPoint[0]);
        Vector3 tr = uiCam.WorldToViewportPoint(fourPoint[2]);
        
        viewportRect.Set(tl.x, tl.y, Mathf.Abs(tr.x - tl.x), Mathf.Abs(tr.y - tl.y));
        
        camera.rect     = viewportRect;
    }

    void OnEnable(){
    }

    void Update(){
        if(charModel != null && !charModel.animation.IsPlaying("Idle2"))
            charModel.animation.Play("Idle2");
    }

    public void SetVisibility(bool b) {
        gameObject.SetActive(b);
        // The camera stays off for 0.1 s after showing and is enabled only if the viewer is still
        // active then, so hiding within that window keeps it off.
        camera.enabled = false;
        if(b) {
            CoroutineHub.GetInstance().StartCoroutine(
                MiscUtilities.DelayedLambda0Arg(0.1f, delegate() { 
                        camera.enabled = gameObject.activeSelf;
                    })
            );
        }
    }
}
