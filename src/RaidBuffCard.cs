/*
 * Shows one raid buff, either as a purchasable entry or as a read-only amount, and runs its
 * purchase. Setup fills the labels from the buff definition. On purchasable cards the up and down
 * press handlers arm a timer, and Update turns a held press into repeated count changes. For the
 * player's own buffs, Update also recomputes the remaining time every frame. PurchaseBuff confirms
 * the count and the total gem price, then the PurchaseingBuff coroutine calls the server, stores
 * the returned buff list and gem balance in ClientData, and fires onBuyCard.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RaidBuffCard : MonoBehaviour
{
    public UILabel BuffNameLabel;
    public UISprite BuffIcon;
    public UILabel BuffNumLabel;
    public UISprite CurrencySprite;
    public UILabel PriceLabel;
    public UILabel PurchaseCountLabel;
    public UILabel BuffInfoLabel;
    public UILabel BuffTimeLabel;
    private RaidBuffObject raidBuffObject;

    /// <summary>
    /// True for cards built by Setup(id, num), which show a fixed amount; Refresh leaves such cards
    /// unchanged.
    /// </summary>
    public bool isAddition = false;
	public bool canPressPurchase = false;
    public bool isSelfBuff = false;

    /// <summary>
    /// -1 marks an empty slot: Setup clears the UI and Update ignores input.
    /// </summary>
    public int buffID = -1;
    public delegate void OnBuyCard();
    public OnBuyCard onBuyCard;

    private bool onHold = false;
    /// <summary>
    /// Seconds between repeats while a button is held: the One rate applies to the first ten
    /// repeats and the Ten rate after that.
    /// </summary>
    private float modifiedRate_One = 0.08f;
    private float modifiedRate_Ten = 0.24f;
    private float modifiedRate;
    /// <summary>
    /// modifiedTimes counts repeats in the current hold. modifiedRange is the step per repeat:
    /// positive for up, negative for down, and 0 when no button is held.
    /// </summary>
    private int modifiedTimes = 0;
    private int modifiedRange = 0;

    /// <summary>
    /// A press must last this many seconds before repeats begin. A startPress of float.MaxValue
    /// means no press is active, so the elapsed time stays negative and nothing fires.
    /// </summary>
    private float startHoldRange = 0.5f;
    private float startPress = float.MaxValue;

    private static MessagePage.Callback ajx;

	void Start()
	{
		CloseTips();
	}

    void Update()
    {
        // Own buffs recompute their remaining time every frame, whatever the values of buffID and
        // canPressPurchase.
        if (isSelfBuff)
        {
            Refresh();
        }
        if (buffID == -1 || !canPressPurchase)
            return;
        if (!onHold)
        {
            if (Time.realtimeSinceStartup - startPress >= startHoldRange)
            {
                onHold = true;
            }
        }
        if (onHold)
        {
            // Trace for holding up from t=0: at t=0.5 the hold begins, and since 0.5 already
            // exceeds 0.08, the first +1 fires in that same frame. Further +1 steps follow every
            // 0.08 s. On the eleventh repeat modifiedTimes exceeds 10, so the rate becomes 0.24 s
            // and the step becomes 10, giving +10 every 0.24 s until release.
            if (Time.realtimeSinceStartup - startPress >= modifiedRate)
            {
                startPress = Time.realtimeSinceStartup;
                this.modifiedTimes++;
                if (this.modifiedTimes > 10)
                    modifiedRate = modifiedRate_Ten;
                if (modifiedRange > 0)
                {
                    if (this.modifiedTimes > 10)
                        this.modifiedRange = 10;
                    AmountUp();
                }
                else if (modifiedRange < 0)
                {
                    if (this.modifiedTimes > 10)
                        this.modifiedRange = -10;
                    AmountDown();
                }
            }
        }
    }

    /// <summary>
    /// Sets BuffNumLabel to the time left on the matching active buff in ClientData. It shows a
    /// caption when a day or more remains, HH:mm:ss below a day (1 h 5 min 3 s left gives
    /// 01:05:03), and 00:00:00 when the buff is absent or expired.
    /// </summary>
    private void Refresh()
    {
        RaidBuff result = null;
        if (!isAddition)
        {
            string more = "00:00:00";
            if (ClientData.instance.raidBuffs != null)
            {
                result = ClientData.instance.raidBuffs.Find(buff => buff.id == buffID);
            }
            RaidBuffObject raidBuffObj = ClientData.GetRaidBuffObject(buffID);
            if (result != null)
            {
                DateTime d = DateTime.Now;
                var intervals = (result.endTime - d);
                if (intervals.TotalSeconds >= 0)
                {
                    if (intervals.Days >= 1)
                    {
                        more = Caption.Get("RaidBuffUpTo24HR");
                    }
                    else
                    {
                        // The remaining span is turned into a DateTime from its ticks so the
                        // standard time format can print it; the branch above keeps the span under
                        // one day.
                        more = string.Format("{0:HH:mm:ss}", new DateTime(intervals.Ticks));
                    }
                }
            }
            SetLabel(BuffNumLabel, more);
        }
    }

    public void AmountUp()
    {
        ButtonSFX.ins.Click();
        // The label doubles as the storage for the count, so it must always hold an integer.
        int currentNumber = int.Parse(PurchaseCountLabel.text);
        currentNumber = modifiedRange == 0 ? currentNumber + 1 : currentNumber + modifiedRange;
        PurchaseCountLabel.text = currentNumber.ToString();
    }

    public void AmountDown()
    {
        ButtonSFX.ins.Click();
        int currentNumber = int.Parse(PurchaseCountLabel.text);
        // Down steps are clamped at zero: a held step of 10 from 7 gives 0, not -3.
        currentNumber = modifiedRange == 0 ? currentNumber - 1 : currentNumber - Mathf.Abs(modifiedRange);
        if (currentNumber < 0)
        {
            currentNumber = 0;
        }
        PurchaseCountLabel.text = currentNumber.ToString();
    }

    /// <summary>
    /// These press handlers only arm the hold timer and set the step direction; they change no
    /// count themselves.
    /// </summary>
    public void OnPressAmountUp()
    {
        startPress = Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = 1;
        modifiedRate = modifiedRate_One;
    }

    public void OnPressAmountDown()
    {
        startPress = Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = -1;
        modifiedRate = modifiedRate_One;
    }

    /// <summary>
    /// Disarms the hold so Update stops repeating. A modifiedRange of 0 also makes AmountUp and
    /// AmountDown step by one when they are called directly.
    /// </summary>
    public void OnRelease()
    {
        startPress = float.MaxValue;
        onHold = false;
        this.modifiedTimes = 0;
        this.modifiedRange = 0;
    }

    /// <summary>
    /// Shape of the BuyRaidBuff reply: the updated buff list, the new gem balance, and an optional
    /// message key that marks a refusal when non-empty.
    /// </summary>
    public class PurchaseingBuffRes
    {
        public List<RaidBuff> raidBuffs;
        public int gem;
        public string msg;
    }

    public void PurchaseBuff()
    {
        ButtonSFX.ins.Ok();
        // A count of zero or less only shows an error. Otherwise the confirmation shows the buff
        // name and price times count, and YesPurchaseBuff runs when the player accepts.
        int count = int.Parse(PurchaseCountLabel.text);

        if (count <= 0)
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_NumCantBeZero"), go =>
            {
                return;
            });
        }
        else
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("PurchaseRaidBuff"),
                string.Format(Caption.Get("PurchaseRaidBuffCaption"), Caption.Get(raidBuffObject.name),
                Caption.Get("Gem"), (raidBuffObject.price * count).ToString()),
                this.YesPurchaseBuff, null);
        }
    }

    public void YesPurchaseBuff(GameObject go)
    {
        StopCoroutine("PurchaseingBuff");
        StartCoroutine(PurchaseingBuff());
    }

    IEnumerator PurchaseingBuff()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject sro = new ServerResponseObject();

        // The buff ID and count are added to param after RESTCall returns its enumerator but
        // before the loop below first advances it.
        var sync = ServerUtil.RESTCall("BuyRaidBuff", param, sro);
        param.Add("buffID", buffID);
        int count = int.Parse(PurchaseCountLabel.text);
        param.Add("buffNum", count);

        while (sync.MoveNext())
            yield return sync.Current;

        if (sro.IsFailed)
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_WithCode", sro.Result), go =>
            {
                return;
            });
        }
        else
        {
            var res = LitJson.JsonMapper.ToObject<PurchaseingBuffRes>(sro.Result);
            if (!String.IsNullOrEmpty(res.msg))
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(res.msg), go =>
                {
                    return;
                });
            }
            else
            {
                // On success the server's buff list replaces the cached one, so Refresh picks up
                // the new end times, and onBuyCard lets the owner rebuild its view.
                ClientData.instance.raidBuffs = res.raidBuffs;
                ClientData.instance.UserData.gem = res.gem;

                if (onBuyCard != null)
                    onBuyCard();
            }
        }
        // Reached after every outcome, so the count resets and the connecting page closes whether
        // the call failed, was refused or succeeded.
        PurchaseCountLabel.text = "0";
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    /// <summary>
    /// Purchasable mode: an ID of -1 clears the card; any other ID loads its definition, zeroes the
    /// count and shows the unit price.
    /// </summary>
    public void Setup(int id, bool canPurchase, bool isSelf)
    {
        buffID = id;
        this.isAddition = false;
        this.canPressPurchase = canPurchase;
        this.isSelfBuff = isSelf;

        if (buffID == -1)
        {
            ResetUI();
            return;
        }

        raidBuffObject = ClientData.GetRaidBuffObject(buffID);
        Initialize();
        SetLabel(PurchaseCountLabel, "0");
        SetLabel(PriceLabel, raidBuffObject.price.ToString());
        if (BuffTimeLabel != null)
        {
            // The optional duration caption uses the key of the buff name plus _time; when that
            // caption is empty the label is hidden.
            var more = Caption.Get(raidBuffObject.name + "_time");
            SetLabel(BuffTimeLabel, more);
            BuffTimeLabel.gameObject.SetActive(!string.IsNullOrEmpty(more));
        }
        Refresh();
    }

    /// <summary>
    /// Read-only mode: shows num as the amount. Because canPressPurchase is false, Update ignores
    /// holds, and because isAddition is true, Refresh does nothing even if an earlier Setup left
    /// isSelfBuff true.
    /// </summary>
    public void Setup(int id, int num)
    {
        buffID = id;
        this.isAddition = true;
        this.canPressPurchase = false;

        if (buffID == -1)
        {
            ResetUI();
            return;
        }

        raidBuffObject = ClientData.GetRaidBuffObject(buffID);
        Initialize();
        SetLabel(BuffNumLabel, num.ToString());
    }

    public void ResetUI()
    {
        SetLabel(BuffNameLabel, String.Empty);
        SetLabel(BuffNumLabel, String.Empty);
        SetLabel(PriceLabel, String.Empty);
        SetLabel(PurchaseCountLabel, String.Empty);
        SetLabel(BuffInfoLabel, String.Empty);
        SetLabel(BuffTimeLabel, String.Empty);
        SetSprite(BuffIcon, String.Empty);
    }

    /// <summary>
    /// Requires raidBuffObject, set by Setup; the name, icon and info caption all come from the
    /// buff's name key.
    /// </summary>
    public void Initialize()
    {
        SetLabel(BuffNameLabel, Caption.Get(raidBuffObject.name));
        SetSprite(BuffIcon, GetRaidBuffSpriteName(raidBuffObject.name));
        SetLabel(BuffInfoLabel, Caption.Get(raidBuffObject.name + "_info"));
    }

    /// <summary>
    /// Start hides the info label; ShowTips and CloseTips then switch it on and off.
    /// </summary>
    public void ShowTips()
    {
        if (BuffInfoLabel != null)
        {
            BuffInfoLabel.gameObject.SetActive(true);
        }
    }

    public void CloseTips()
    {
        if (BuffInfoLabel != null)
        {
            BuffInfoLabel.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// These setters skip null widgets, so cards whose prefab lacks a given label or sprite still
    /// work.
    /// </summary>
    public static void SetSprite(UISprite target, string sname)
    {
        if (target != null)
        {
            target.spriteName = sname;
        }
    }

    public static void SetLabel(UILabel target, string content)
    {
        if (target != null)
        {
            target.text = content;
        }
    }

    /// <summary>
    /// Maps the three known buff names to sprites; any other name gets an empty sprite name.
    /// </summary>
    public static string GetRaidBuffSpriteName(string buffName)
    {
        if (buffName.Equals("score_boost"))
        {
            return "raidbuff01";
        }
        else if (buffName.Equals("treasure_drop"))
        {
            return "raidbuff02";
        }
        else if (buffName.Equals("ability_boost"))
        {
            return "raidbuff03";
        }
        else
        {
            return String.Empty;
        }
    }
}
