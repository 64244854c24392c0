/*
 * Shows one raid ally with a unit head, a self tag and a row of buff cards. Setup records the
 * ally's UID, finds a matching avatar in raidAvatarCache to set the head and name, and then lays
 * out one buff card per RaidBuffObject. Every frame, Update finds this UID's entry in
 * raidBuffInfoCaches. For each buff card, it sets the icon's opacity and countdown from the ally's
 * matching RaidBuff. Setup must run first so UID and the buff ids are set.
 */
using UnityEngine;
using System;

public class RaidAllyCard : MonoBehaviour {
    public UnitsCard Head;
    public UIGrid BGrid;
    public System.Collections.Generic.List<RaidBuffCard> Buffs;
    public UISprite tagSelf;
    public bool isSelf = false;
    public string UID;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        RefreshAllBuffs();
    }

    private void RefreshAllBuffs() {
        if (ClientData.instance.raidBuffInfoCaches != null) {
            System.Collections.Generic.List<RaidBuffCache> bufInfo = ClientData.instance.raidBuffInfoCaches;
            RaidBuffCache selfBuffCache = bufInfo.Find((c) => {
                return c.UID == UID;
            });

            // When the cache has no entry for this UID, every buff card keeps the state drawn on
            // an earlier frame.
            if (selfBuffCache == null) return;

            foreach (RaidBuffCard rbc in Buffs) {

                RaidBuff rb = selfBuffCache.raidBuffs == null ? null : selfBuffCache.raidBuffs.Find((x) => {
                    return x.id == rbc.buffID;
                });

                if (rb == null) {
                    // For a buff the ally does not hold, only the icon is dimmed; the countdown
                    // label keeps its previous text.
                    RefreshBuffState(null, rbc);
                } else {
                    RefreshBuffState(rb, rbc);
                    RefreshBuffTime(rb, rbc);
                }

            }//endof foreach each
        }
    }

    private void RefreshBuffTime(RaidBuff raidBuff, RaidBuffCard rbc) {
        if (rbc == null) return;

        string str = "00:00:00";
        if (raidBuff == null) {
            RaidBuffCard.SetLabel(rbc.BuffNumLabel, str);
            return;
        }

        RaidBuffObject rbo = ClientData.GetRaidBuffObject(raidBuff.id);

        DateTime utcNow = System.DateTime.Now;
        // Uses local time, so endTime is compared as a local DateTime.
        TimeSpan interval = raidBuff.endTime - utcNow;

        if (interval.TotalSeconds >= 0d) {
            // A day or more shows a fixed caption. Otherwise the interval's ticks are formatted as
            // a time of day, so 1h 2m 3s shows "01:02:03". An already expired buff keeps
            // "00:00:00".
            if (interval.Days >= 1) {
                str = Caption.Get("RaidBuffUpTo24HR");
            } else {
                str = string.Format("{0:HH:mm:ss}", new DateTime(interval.Ticks));
            }
        }

        RaidBuffCard.SetLabel(rbc.BuffNumLabel, str);
    }

    private void RefreshBuffState(RaidBuff rb, RaidBuffCard rbCard) {
        if (rbCard == null) return;

        if (rb == null) {
            UIWidget uw = rbCard.BuffIcon;
            uw.alpha = 0.27f;
        } else {
            DateTime utcNow = System.DateTime.Now;
            TimeSpan interval = rb.endTime - utcNow;
            // Opacity steps: a missing or expired buff is drawn at 0.27, under 60 seconds left at
            // 0.76, and otherwise fully opaque.
            if (interval.TotalSeconds < 0f) {
                UIWidget uw = rbCard.BuffIcon;
                uw.alpha = 0.27f;
            } else if (interval.TotalSeconds < 60f) {
                UIWidget uw = rbCard.BuffIcon;
                uw.alpha = 0.76f;
            } else {
                UIWidget uw = rbCard.BuffIcon;
                uw.alpha = 1f;
            }
        }
    }


    public void Setup(int unitID, bool tag, string uid) {
        Debug.Log("Raid Ally Set up" + unitID.ToString() + ":" + uid);
        isSelf = tag;

        tagSelf.gameObject.SetActive(isSelf);
        UID = uid;

        // Head setup still runs with a null avatar when none matches; only the name override is
        // skipped.
        AvatarObject ao = ClientData.instance.raidAvatarCache.Find((c) => {
            return c.UID == UID;
        });

        Head.Setup(unitID, UnitCardType.onlyhead, false, false, uid, ao);
        if (ao != null) {
            Head.NameLabel.text = ao.name;
        }
        SetupBuff();

    }

    public void SetupBuff() {
        if (Buffs == null) return;

        RaidBuffObject[] rbos = ClientData.GetRaidBuffObject();

        // bufIndex points at the last slot used. Slots are filled in order, one per definition.
        // Definitions beyond Buffs.Count are ignored, and inactive definitions still take a slot
        // but are hidden.
        int bufIndex = -1;
        for (int j = 0; j < rbos.Length; j++) {
            if (bufIndex + 1 >= Buffs.Count) continue;

            if (Buffs[bufIndex + 1] == null) continue;

            RaidBuffCard rbc = Buffs[++bufIndex];
            rbc.gameObject.SetActive(rbos[j].Active);

            if (!rbos[j].Active) continue;

            rbc.Setup(rbos[j].id, false, false);
        }

        // The grid is repositioned after cards are shown or hidden, so the visible buffs close up.
        BGrid.repositionNow = true;

    }
}
