/*
 * Loads a speaker's gossip lines from a JSON text asset in Awake, and the component removes itself
 * if the text is empty. A coroutine started on enable then shows a random line as a popup while
 * the lobby is at the guild, roughly every 12 seconds. Disabling stops the loop and clears all
 * popups.
 */
using System.Collections;
using LitJson;

using UnityEngine;

using Random = UnityEngine.Random;

public class TipsSpeaker : MonoBehaviour
{
    public string DiagDatabase;
    public string NameCaption;

    public BaseDialogObject DialogData;

    private int lastGossip = 0;

    private void Awake()
    {
        string JSONString = AssetManager.GetInstance().LoadTXT("StaticData/TipsDialog/" + DiagDatabase + ".txt");

        // An empty load means there is no dialog data, so the component destroys itself.
        if (JSONString == string.Empty)
        {
            Debug.Log("No BaseDialog File: " + NameCaption);
            Destroy(this);
            return;
        }

        DialogData = JsonMapper.ToObject<BaseDialogObject>(JSONString);
    }

    private void OnEnable()
    {
        StartCoroutine(Speak());
    }

    private void OnDisable()
    {
        // Speak was started from an IEnumerator, so it is stopped along with every coroutine of
        // this component. OnEnable starts it again.
        StopAllCoroutines();
        Popup.ClearAll();
    }

    private IEnumerator Speak()
    {
        while (true)
        {
            // Yielding null here only skips a single frame; the loop then carries on to the guild
            // check and the 12-second wait.
            if (!enabled || !LobbyMode.IsAtGuild)
            {
                yield return null;
            }

            if (LobbyMode.IsAtGuild)
            {
                // Range(0, 100) gives 0 to 99. Values 61 to 99 (39 in 100) only wait a second and
                // show nothing; 0 to 60 pick a line.
                int rng = Random.Range(0, 100);
                if (rng > 60)
                {
                    yield return new WaitForSeconds(1);
                }
                else
                {
                    int GossipCount = DialogData.gossip.Count;
                    if (GossipCount > 0)
                    {
                        int r = Random.Range(0, GossipCount);
                        // Rolls again while the pick repeats the last line and there is more than
                        // one line, waiting a second per retry.
                        while (r == lastGossip && GossipCount > 1)
                        {
                            r = Random.Range(0, GossipCount);
                            yield return new WaitForSeconds(1);
                        }
                        lastGossip = r;
                        // When popups are blocked the line is not shown, but it still counts as
                        // the last gossip.
                        if (!Popup.waitAndBlockPop)
                        {
                            Popup.Show(
                            LanguageLoader.GetInstance().GetCaption(NameCaption),
                            DialogData.gossip[r],
                            transform,
                            LobbyMode.instance.PopupLayer.transform,
                            6
                            );
                        }
                    }
                }
            }

            yield return new WaitForSeconds(12);
        }
    }

    private void Update() { }
}
