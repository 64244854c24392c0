/*
 * Controls a buff or song effect. The Create methods activate the object and cache its child
 * particle systems. The Close methods stop the systems looping and start a countdown, after which
 * Update destroys the object with a one-second delay. The song variants also switch background
 * music on open and close.
 */
using UnityEngine;

public class SongController : MonoBehaviour {
    float DestroyAfterLoopFalse;
    bool startDestory;
    public ParticleSystem[] childrensParticle;

    void Start() {
     DestroyAfterLoopFalse=0;
     startDestory=false;
    }
	// Update is called once per frame
	void Update () {
        if (startDestory){
           DestroyAfterLoopFalse-=Time.deltaTime;
           if(DestroyAfterLoopFalse<=0)
            Destroy(gameObject,1);
        }
	}

    public void CreateBuff() {
        gameObject.SetActive(true);
        childrensParticle = gameObject.GetComponentsInChildren<ParticleSystem>();
        if(gameObject.name.Contains("Song")){//如果是發出音波的buff，生命週期不是結束才停止生效
          // Needs at least two child particle systems when the name contains Song.
          childrensParticle[0].loop=false;
           childrensParticle[1].loop=false;
        }
    }

    public void CloseBuff() {
        for (int i = 0; i < childrensParticle.Length; i++){
            if(childrensParticle[i]==null)
                continue;
            // Each system's emissionRate is added as seconds of countdown, e.g. rates 10 and 5
            // give 15 seconds; destroyed children are skipped.
            DestroyAfterLoopFalse+=childrensParticle[i].emissionRate;
            childrensParticle[i].loop = false;
        }
        startDestory = true;
    }

    public void CreateSong(string BGM)
    {
    
     if (BGM != null && BGM != string.Empty)
            MusicManager.play(BGM, 1.5f, 1.5f);
        else
            MusicManager.play("BGM/revolutionary", 1.5f, 1.5f);
        gameObject.SetActive(true);
        childrensParticle=gameObject.GetComponentsInChildren<ParticleSystem>();
    }
    public void CloseSong() {
        for (int i = 0; i < childrensParticle.Length;i++){
           DestroyAfterLoopFalse+=childrensParticle[i].emissionRate;
           childrensParticle[i].loop = false;
        }
        if(SceneController.GetInstance()!=null){
            // CurrentTurn 3 picks the enemy track and any other turn the ally track; nothing plays
            // without a SceneController.
            if(SceneController.GetInstance().gameState.CurrentTurn==3){
               MusicManager.play("BGM/enemy",1, 1.5f);
            }
            else{
                 MusicManager.play("BGM/ally",1, 1.5f);
            }
        }
        startDestory = true;
    }

    /// <summary>
    /// Any disabling, not only the countdown, destroys the object a second later.
    /// </summary>
    void OnDisable(){
        Destroy(gameObject,1);
    }

}
