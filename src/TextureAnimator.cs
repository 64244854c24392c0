/*
 * Plays a sprite-sheet animation by moving the texture offset of the renderer's material. Awake or
 * AssignSpriteSheet sets the texture and scales it to one cell. Update advances frames at fps, and
 * CalculateOffset turns a frame index into a UV offset in row-major or column-major order. Play,
 * Pause, TogglePause and Stop change the state. Stop rewinds to frame 0, and a non-looping
 * animation stops itself after its last frame.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class TextureAnimator : MonoBehaviour
{
    [SerializeField]
    private Renderer animRenderer;

    public bool    loop;
    [SerializeField]
    public Texture2D spriteSheet;
    [SerializeField]
    private int columnCount;
    [SerializeField]
    private int rowCount;
    [SerializeField]
    private State state = State.Playing;

    public enum State
    {
        Stopped = 0,
        Playing,
        Paused
    }

    private string namePrefix = string.Empty;
    
    Vector2 scale;
    Vector2 offset;

    [SerializeField]
    private bool isRowMajor = true;
    public bool ignoreTimeScale;

    private float secPerFrame;

    [SerializeField]
    private float fps = 15f;

    public int frameCount;

    [HideInInspector]
    public int currentFrame;

    // Timer to track when to animate the next frame.
    private float timer;

    public float FrameRate
    {
        get
        {
            return fps;
        }
        // Changing the rate restarts the animation from frame 0.
        set
        {
            fps = value;
            secPerFrame = 1f / fps;
            currentFrame = 0;
            timer = 0;
        }
    }


    public void AssignSpriteSheet(Texture2D sheet, int column, int row, bool rowMajor = true)
    {
        spriteSheet = sheet;
        columnCount = column;
        rowCount = row;
        isRowMajor = rowMajor;
        animRenderer.material.mainTexture = spriteSheet;

        // A sheet with 4 columns and 2 rows gives a scale of (0.25, 0.5), one cell of the texture.
        scale = new Vector2(1f / columnCount, 1f / rowCount);
        animRenderer.material.mainTextureScale = scale;
    }
    public void Play()
    {
        enabled = true;
        state = State.Playing;
    }
    public void Pause(bool toPause = true)
    {
        state = toPause ? State.Paused : State.Playing;
    }
    public void TogglePause()
    {
        if (state == State.Stopped)
            return;

        state = (state == State.Playing) ? State.Paused : State.Playing;
    }
    public void Stop()
    {
        currentFrame = 0;
        timer = 0;
        state = State.Stopped;
    }

    // Use this for initialization
    void Awake()
    {
        if(animRenderer == null)
        {
            animRenderer = renderer;
        }
        animRenderer.material.mainTexture = spriteSheet;

        scale = new Vector2(1f / columnCount, 1f / rowCount);
        animRenderer.material.mainTextureScale = scale;

        secPerFrame = 1f / fps;

        // Disables the component when there are no frames, so Update never runs; Play enables it
        // again.
        if (frameCount <= 0)
            enabled = false;

    }
	void Start () {
	 
	}

    /// <summary>
    /// UV y starts at the bottom, so row 0 is the top strip. Row-major with 4 columns and 2 rows,
    /// index 5 gives x = 1 × 0.25 = 0.25 and y = 1 − 0.5 − 1 × 0.5 = 0, the bottom row.
    /// </summary>
    void CalculateOffset(ref Vector2 result, int index)
    {
        if (isRowMajor)
        {
            result.x = (index % columnCount) * scale.x;
            result.y = 1f - scale.y - (index / columnCount) * scale.y;
        }
        else
        {
            result.x = (index / rowCount) * scale.x;
            result.y = 1f - scale.y - (index % rowCount) * scale.y;
        }
    }

    void Update()
    {
        if (state != State.Playing)
            return;
        
        float deltaTime = (ignoreTimeScale == true) ? Time.unscaledDeltaTime : Time.deltaTime;
        timer += deltaTime;
        // Advances at most one frame per Update; subtracting secPerFrame keeps any leftover time
        // for the next frame.
        if (timer >= secPerFrame)
        {
            if (++currentFrame >= frameCount)
            {
                if (!loop)
                {
                    Stop();
                    return;
                }
                else
                    currentFrame = 0;
            }

            CalculateOffset(ref offset, currentFrame);
            animRenderer.material.SetTextureOffset("_MainTex", offset);
            timer -= secPerFrame;
        }
    }
}
