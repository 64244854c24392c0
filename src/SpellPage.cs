/*
 * Drives a paged spellbook screen: static spell definitions from ClientData are shown a page of
 * slots at a time, while the player's progress comes from the server's "GetSpellbook" reply, which
 * Fetch stores in the shared static pageData. SpellCollected, SpellMinNeeded and
 * SpellProgressInRatio derive each spell's state from a spell definition and its page record; the
 * list, info view and per-frame complete count read that state. The harvest coroutines call the
 * server, then re-run Fetch and the lobby's user-data refresh before reporting gained skills. A
 * successful harvest sets needUpdate, so OnClose later reloads just the skill list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

using UnityEngine;
using Object = UnityEngine.Object;

public class SpellPage : UIFramePage
{
    /// <summary>
    /// One spell's server-side record; id matches a spell definition's id, collections holds the
    /// collected entries tested against that spell's pagingCollection, and lastUsedTime is read
    /// with DateTime.Parse to time the spell's cooldown.
    /// </summary>
    public class SpellPageDatum
    {
        public int id;
        public List<int> collections;
        public string lastUsedTime;
    }

    public class SpellPageData
    {
        public List<SpellPageDatum> pages;
    }

    /// <summary>
    /// Reply of the harvest calls; an empty msg means success, otherwise msg selects an "error_"
    /// caption, and skills is compared with the previous skill list to report gains.
    /// </summary>
    public class SpellResult
    {
        public string msg;
        public List<SpellPageDatum> pages;
        public List<ObjectContainer> skills;
    }

    /// <summary>
    /// Shared by every instance and by the static helpers; Fetch replaces it on a successful reply
    /// and leaves the old value on failure, so readers must handle null.
    /// </summary>
    public static SpellPageData pageData = null;
    /// <summary>
    /// Returns null both when no record exists and when the record has no collections list.
    /// </summary>
    public static List<int> GetCollection(int spellID)
    {
        SpellPageDatum spd = GetSpellData(spellID);
        if (spd == null) return null;
        return spd.collections;
    }
    public static SpellPageDatum GetSpellData(int spellID)
    {
        if (pageData == null || pageData.pages == null) return null;
        return pageData.pages.Find(spd => spd.id == spellID);
    }
    public GameObject defaultList;
    public GameObject infoPage;
    public UISpellSlot[] spellSlots;
    public GameObject info;
    public UILabel infoLabel;
    public UILabel countLabel;
    /// <summary>
    /// Index into ClientData StaticSpellData, not a spell id; -1 means no spell has been opened
    /// yet, which the receive methods treat as nothing to do.
    /// </summary>
    public int currentSpellIdx = -1;
    public UILabel PageLabel;

    private int completeCount = 0;
    /// <summary>
    /// Static, so it is shared by all instances and set again by each Start.
    /// </summary>
    static int maxPageSize = 0;
    [HideInInspector]
    public int pageIdx = 0;
    void Start()
    {
        // Without static spell data the component disables itself, which also stops Update and its
        // per-frame counting.
        if (ClientData.instance == null || ClientData.instance.StaticSpellData == null)
        {
            enabled = false;
            return;
        }
        for (int i = 0; i < spellSlots.Length; i++)
        {
            UISpellSlot spellslot = spellSlots[i];
            spellslot.gameObject.SetActive(false);
        }
        // Integer division plus one: 25 spells over 10 slots gives 25 / 10 + 1 = 3 pages.
        maxPageSize = ClientData.instance.StaticSpellData.Length / spellSlots.Length + 1;
        UpdatePage();
    }
    void Update()
    {
        UpdateCompleteCount();
    }

    void UpdatePage()
    {
        PageLabel.text = (pageIdx + 1).ToString() + "/" + maxPageSize.ToString();
    }

    /// <summary>
    /// Fills the slots for pageIdx; slot i shows spell spellSlots.Length * pageIdx + i, so with 10
    /// slots, page 2, slot 3 shows entry 23.
    /// </summary>
    void Setup()
    {
        SpellObject[] data = ClientData.instance.StaticSpellData;
        for (int i = 0; i < spellSlots.Length; i++)
        {
            UISpellSlot spellslot = spellSlots[i];
            spellslot.gameObject.SetActive(false);
            spellslot.spellID = -1;
            // Slots past the end of the data keep spellID -1 and stay hidden.
            if (spellSlots.Length * pageIdx + i >= data.Length)
            {
                continue;
            }
            spellslot.spellID = data[spellSlots.Length * pageIdx + i].id;
            spellslot.Refresh(data[spellSlots.Length * pageIdx + i]);
        }
    }
    private bool needUpdate = false;

    /// <summary>
    /// Runs every frame, scanning every spell and counting those whose progress ratio is exactly 1.
    /// </summary>
    void UpdateCompleteCount()
    {
        completeCount = 0;
        SpellObject[] data = ClientData.instance.StaticSpellData;
        for (int i = 0; i < data.Length; i++)
        {
            float ratio = SpellProgressInRatio(data[i].id);
            if (ratio == 1.0f)
            {
                completeCount++;
            }
        }
        ClientData.ActivityDataObject ado = ClientData.instance.GetActivityDataObject(
            (ClientData.ActivityDataObject data) =>
            {
                return data.type == "spellbookSkillAmountMul";
            }
        );
        if (ado != null)
        {
            // The activity value scales the count: 7 complete spells with a value of 1500 show
            // Mathf.FloorToInt(7 * 1500 / 1000) = 10.
            completeCount = Mathf.FloorToInt(completeCount * ado.value / 1000.0f);
        }
        countLabel.text = completeCount.ToString();
    }
    public void openDefaultList()
    {
        ButtonSFX.ins.Open();
        infoPage.SetActive(false);
        defaultList.SetActive(true);
        PageLabel.gameObject.SetActive(true);
    }
    /// <summary>
    /// Maps the clicked slot's spellID back to its index in StaticSpellData by linear search; if no
    /// entry matches, currentSpellIdx keeps its previous value.
    /// </summary>
    public void openInfo(GameObject go)
    {
        ButtonSFX.ins.Ok();
        defaultList.SetActive(false);
        infoPage.SetActive(true);
        info.SetActive(true);
        PageLabel.gameObject.SetActive(false);
        UISpellInfo uiinfo = infoPage.GetComponent<UISpellInfo>();
        UISpellSlot spellslot = go.GetComponent<UISpellSlot>();
        for (int i = 0; i < ClientData.instance.StaticSpellData.Length; i++)
        {
            if (ClientData.instance.StaticSpellData[i].id == spellslot.spellID)
            {
                currentSpellIdx = i;
                break;
            }
        }
        uiinfo.Setup(spellslot);
    }
    /// <summary>
    /// The info view refreshes only the current spell; the list view refreshes every slot with
    /// null, leaving each slot to use its own state.
    /// </summary>
    public void Refresh()
    {
        if (infoPage.activeSelf)
        {
            UISpellInfo uiinfo = infoPage.GetComponent<UISpellInfo>();
            uiinfo.RefreshByIdx(currentSpellIdx);
        }
        else
        {
            for (int i = 0; i < spellSlots.Length; i++)
            {
                spellSlots[i].Refresh(null);
            }
        }
    }
    public void RecieveAll()
    {
        ButtonSFX.ins.Ok();
        CoroutineHub.GetInstance().StartCoroutine(HarvestAllSpell(Refresh));
    }

    public void RecieveCurrent()
    {
        ButtonSFX.ins.Ok();
        if (currentSpellIdx < 0) return;
        SpellObject so = ClientData.instance.GetSpellDataWithIdx(currentSpellIdx);
        if (so == null) return;
        // A spell whose collection is incomplete cannot be harvested; the player gets a message
        // and no server call is made.
        if (!SpellCollected(so.id))
        {
            string title = Caption.Get("SpellBookNotComplete");
            BaseLobbyMode.instance.OpenMsg(title, Caption.Get("SpellBookNotComplete_Msg"));
            return;
        }
        CoroutineHub.GetInstance().StartCoroutine(HarvestSpell(so.id, Refresh));
    }

    public void InstantRecieve()
    {
        ButtonSFX.ins.Ok();
        if (currentSpellIdx < 0) return;
        SpellObject so = ClientData.instance.GetSpellDataWithIdx(currentSpellIdx);
        int sid = so.id;
        SpellPageDatum spd = GetSpellData(sid);
        if (!SpellCollected(sid,null,so))
        {
            string title = Caption.Get("SpellBookNotComplete");
            BaseLobbyMode.instance.OpenMsg(title, Caption.Get("SpellBookNotComplete_Msg"));
            return;
        }
        // Remaining minutes are the spell period minus minutes since lastUsedTime, and each
        // minPerGem minutes costs one gem, rounded up: period 120, 30 minutes elapsed, minPerGem
        // 10 gives 90 / 10 = 9 gems.
        DateTime nowTime = ClientData.GetApproxServerTime();
        DateTime lastUsedTime = DateTime.Parse(spd.lastUsedTime);
        TimeSpan deltaTime = nowTime - lastUsedTime;
        float waitingMin = so.period - (float)deltaTime.TotalMinutes;
        int gemsNeedToPay = Mathf.CeilToInt(waitingMin / so.minPerGem);

        // Zero or fewer gems means the cooldown has passed, so the normal harvest path is taken
        // instead of a paid one.
        if (gemsNeedToPay <= 0)
        {
            RecieveCurrent();
            return;
        }
        string title2 = Caption.Get("SpellBookCompleteNow");
        // The paid harvest starts only from the dialog's confirm callback.
        BaseLobbyMode.instance.OpenMsg(title2, string.Format(Caption.Get("SpellBookBoost"), gemsNeedToPay), (GameObject go) => {
            CoroutineHub.GetInstance().StartCoroutine(InstantHarvestSpell(sid, Refresh));
        },null);
    }

    /// <summary>
    /// True only when a page record exists and every entry of the spell's pagingCollection appears
    /// in its collections; an empty pagingCollection with a record counts as collected. Callers may
    /// pass spd and so to skip the lookups.
    /// </summary>
    public static bool SpellCollected(int id, SpellPageDatum spd = null, SpellObject so = null)
    {
        if (so == null) so = ClientData.instance.GetSpellDataWithID(id);
        if (spd == null) spd = GetSpellData(id);
        if (spd == null) return false;
        foreach (int idx in so.pagingCollection)
        {
            if (!spd.collections.Contains(idx))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns float.MaxValue as a marker for no record or an incomplete collection; otherwise the
    /// minutes still to wait, floored at 0.
    /// </summary>
    public static float SpellMinNeeded(int id, SpellPageDatum spd = null, SpellObject so = null)
    {
        if (so == null) so = ClientData.instance.GetSpellDataWithID(id);
        if (spd == null) spd = GetSpellData(id);
        if (spd == null) return float.MaxValue;
        if (!SpellCollected(id,spd,so)) return float.MaxValue;
        DateTime nowTime = ClientData.GetApproxServerTime();
        DateTime lastUsedTime = DateTime.Parse(spd.lastUsedTime);
        TimeSpan deltaTime = nowTime - lastUsedTime;
        return Mathf.Max(so.period - (float)deltaTime.TotalMinutes,0.0f);
    }

    /// <summary>
    /// Returns -1 for spells that are not ready to be timed, else the fraction of the period
    /// already elapsed: period 60 with 45 minutes left gives 1 - 45 / 60 = 0.25, and 1 once the
    /// wait reaches 0.
    /// </summary>
    public static float SpellProgressInRatio(int id, SpellPageDatum spd = null, SpellObject so = null)
    {
            if (so == null) so = ClientData.instance.GetSpellDataWithID(id);
            if (spd == null) spd = GetSpellData(id);
            if (spd == null) return -1.0f;
        float min = SpellMinNeeded(id,spd,so);
        if (min == float.MaxValue) return -1.0f;
        return 1.0f - Mathf.Clamp01(min / so.period);
    }

    /// <summary>
    /// Harvests one spell by page id; failure is only logged, and the refresh, page closing and
    /// callback still run, with no result message since sResult stays null.
    /// </summary>
    public IEnumerator HarvestSpell(int id, Action finishCallback = null)
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("pageID", id);
        IEnumerator e = ServerUtil.RESTCall("HarvestSkill", param, SRO);
        SpellResult sResult = null;
        List<ObjectContainer> oldSkills = null;
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        if (SRO.IsFailed)
        {
            Debug.LogError(SRO.Result);
        }
        else
        {
            sResult = JsonMapper.ToObject<SpellResult>(SRO.Result);
            // Records the skill list as it stands before Fetch and UpdateUserData run, so
            // GiveMsgWithSpellResult can tell which skills were gained.
            oldSkills = ClientData.instance.UserData.skills;
            needUpdate = true;
        }

        // The spellbook is fetched again after the call so pageData reflects the harvest before
        // the callback redraws the page.
        e = Fetch();
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        e = BaseLobbyMode.instance.UpdateUserData();
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        BaseLobbyMode.instance.CloseConnectingPage();
        BaseLobbyMode.instance.CheckOpenSpellHint();
        GiveMsgWithSpellResult(sResult, oldSkills);
        if (finishCallback != null) finishCallback();
    }

    /// <summary>
    /// Lists skills that are new or whose count rose, joined by a full-width comma: a skill going
    /// from 2 to 5 is shown as its caption followed by "x3". If nothing rose, an empty-result
    /// message is shown instead.
    /// </summary>
    private void GiveMsgWithSpellResult(SpellResult sResult, List<ObjectContainer> oldSkills )
    {
        if (sResult == null) return;
        if (string.IsNullOrEmpty(sResult.msg))
        {
            string skillMsg = string.Empty;
            foreach (ObjectContainer oc in sResult.skills)
            {
                ObjectContainer oldOC = oldSkills.Find(x => x.id == oc.id);
                if (oldOC == null)
                {
                    if (!string.IsNullOrEmpty(skillMsg)) skillMsg += "，";
                    skillMsg += Caption.Get("Skill_" + oc.id) + "x" + oc.num;
                }
                else
                {
                    if (oldOC.num < oc.num)
                    {
                        if (!string.IsNullOrEmpty(skillMsg)) skillMsg += "，";
                        skillMsg += Caption.Get("Skill_" + oc.id) + "x" + (oc.num - oldOC.num);
                    }
                }
            }
            if (!string.IsNullOrEmpty(skillMsg))
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("SpellRecieve_Title"), string.Format(Caption.Get("SpellRecieve_Msg"), skillMsg));
            }
            else
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("SpellRecieve_Title"), Caption.Get("SpellRecieve_EmptyMsg"));
            }
        }
        else
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_" + sResult.msg));
        }
    }

    /// <summary>
    /// Same flow as HarvestSpell but for every spell at once, sending no parameters.
    /// </summary>
    public IEnumerator HarvestAllSpell(Action finishCallback = null)
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        IEnumerator e = ServerUtil.RESTCall("HarvestSkillAll", param, SRO);
        SpellResult sResult = null;
        List<ObjectContainer> oldSkills = null;
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        if (SRO.IsFailed)
        {
            Debug.LogError(SRO.Result);
            // As with the single-spell harvests, a failure still refreshes, closes the
            // connecting page and calls the callback.
        }
        else
        {
            sResult = JsonMapper.ToObject<SpellResult>(SRO.Result);
            oldSkills = ClientData.instance.UserData.skills;
            needUpdate = true;
        }
        e = Fetch();
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        e = BaseLobbyMode.instance.UpdateUserData();
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        BaseLobbyMode.instance.CloseConnectingPage();
        BaseLobbyMode.instance.CheckOpenSpellHint();
        GiveMsgWithSpellResult(sResult, oldSkills);
        if (finishCallback != null) finishCallback();
    }

    /// <summary>
    /// Same flow as HarvestSpell through the "SpeedHarvest" call, reached only after the gem
    /// confirmation in InstantRecieve.
    /// </summary>
    public IEnumerator InstantHarvestSpell(int id, Action finishCallback = null)
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("pageID", id);
        IEnumerator e = ServerUtil.RESTCall("SpeedHarvest", param, SRO);
        SpellResult sResult = null;
        List<ObjectContainer> oldSkills = null;
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        if (SRO.IsFailed)
        {
            Debug.LogError(SRO.Result);
        }
        else
        {
            sResult = JsonMapper.ToObject<SpellResult>(SRO.Result);
            oldSkills = ClientData.instance.UserData.skills;
            needUpdate = true;
        }
        e = Fetch();
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        e = BaseLobbyMode.instance.UpdateUserData();
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        BaseLobbyMode.instance.CloseConnectingPage();
        BaseLobbyMode.instance.CheckOpenSpellHint();
        GiveMsgWithSpellResult(sResult, oldSkills);
        if (finishCallback != null) finishCallback();
    }

    /// <summary>
    /// Asks "GetUserData" to skip the listed sections and copies back only the skills; on failure
    /// it waits two seconds and reloads scene 0.
    /// </summary>
    public IEnumerator UpdateSkill()
    {
        string[] ignoreArr = new string[] { "Guild", "PVP", "Stage", "Item", "Team", "Units", "Gold", "Gem", "Friends", "UserData", "LotteryProbability" };
        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("ignoreArr", ignoreArr);
        IEnumerator e = ServerUtil.RESTCall("GetUserData", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        if (SRO.IsFailed)
        {
            Debug.Log("GetUserData Failed!");
            yield return new WaitForSeconds(2.0f);
            Application.LoadLevel(0);
        }
        else
        {
            UserDataObject udo = JsonMapper.ToObject<UserDataObject>(SRO.Result);
            ClientData.instance.UserData.skills = udo.skills;
        }
    }

    public void GoNext()
    {
        ButtonSFX.ins.Ok();
        // In the info view the arrows step through single spells by index; in the list view they
        // step whole pages, passing the count to MiscUtilities.WrapInt as the bound.
        if (infoPage.activeSelf)
        {
            currentSpellIdx = MiscUtilities.WrapInt(currentSpellIdx + 1, ClientData.instance.StaticSpellData.Length);
            UISpellInfo uiinfo = infoPage.GetComponent<UISpellInfo>();
            uiinfo.RefreshByIdx(currentSpellIdx);
        }
        else
        {
            pageIdx = MiscUtilities.WrapInt(pageIdx + 1, maxPageSize);
            Setup();
            UpdatePage();
        }
    }
    public void GoPrevious()
    {
        ButtonSFX.ins.Ok();
        if (infoPage.activeSelf)
        {
            currentSpellIdx = MiscUtilities.WrapInt(currentSpellIdx - 1, ClientData.instance.StaticSpellData.Length);
            UISpellInfo uiinfo = infoPage.GetComponent<UISpellInfo>();
            uiinfo.RefreshByIdx(currentSpellIdx);
        }
        else
        {
            pageIdx = MiscUtilities.WrapInt(pageIdx - 1, maxPageSize);
            Setup();
            UpdatePage();
        }
    }
    /// <summary>
    /// Clears needUpdate for this visit and fills the slots only after the spellbook fetch
    /// completes, since Setup is its callback.
    /// </summary>
    public override void OnOpen(string[] param)
    {
        needUpdate = false;
        BaseLobbyMode.instance.StartCoroutine(Fetch(true,Setup));
    }

    /// <summary>
    /// Only a successful harvest during this visit triggers the skill reload.
    /// </summary>
    public override void OnClose()
    {
        if (needUpdate)
        {
            needUpdate = false;
            CoroutineHub.GetInstance().StartCoroutine(UpdateSkill());
        }
    }

    /// <summary>
    /// Static so other code can reload pageData; withConnBox controls whether the connecting page
    /// is shown around the call.
    /// </summary>
    public static IEnumerator Fetch(bool withConnBox = true, Action finishCallback = null)
    {
        if (withConnBox) BaseLobbyMode.instance.OpenConnectingPage();
        ServerResponseObject SRO = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        IEnumerator e = ServerUtil.RESTCall("GetSpellbook", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        if (SRO.IsFailed)
        {

        }
        else
        {
            pageData = JsonMapper.ToObject<SpellPageData>(SRO.Result);
        }
        if (withConnBox) BaseLobbyMode.instance.CloseConnectingPage();
        BaseLobbyMode.instance.CheckOpenSpellHint();
        if (finishCallback != null) finishCallback();
        yield return null;
    }
}
