/// <summary>
/// Process-wide static state: the current game mode, which starts as InitMode and which StageMode
/// sets on enable, plus a tutorial flag.
/// </summary>
public class GlobalStates 
{
    private static Mode currentMode = Mode.InitMode;
    public static Mode CurrentMode
    {
        get 
        { 
            return currentMode;
        }
        set 
        { 
            currentMode = value;
        }
    }

    public static bool tutorial = false;

    public enum Mode
    {
        InitMode,
        TitleMode,
        LobbyMode,
        StageMode
    }
}
