/*
 * Settings panel that shows the stored volume and push settings on two sliders and a label. Slider
 * moves change music and effect volume at once, but ClientData only changes when SaveSystemSetting
 * runs, and Close puts the sliders back to the stored values. Other buttons start coroutines: a
 * transfer-ID request and an invite-code request, each showing the loading panel while it waits
 * and reporting in the lobby message box. There is also a full asset-bundle download with a
 * progress window, and a push toggle that saves the flipped flag before syncing it.
 */
#region
using System.Collections;
using System.Collections.Generic;

using LitJson;
using UnityEngine;


#endregion

public class SystemPanel : MonoBehaviour
{
    public UISlider BGVolumn;
    public UISlider SVolumn;
    public UILabel PushLabel;
    public UILabel PushCaption;

    // Use this for initialization
    private void Start()
    {
        PushCaption.text = Caption.Get("PushSetting");
    }

    // Update is called once per frame
    private void Update() { }

    private void Awake()
    {
        // Awake calls OnEnable directly, so the sliders are loaded in Awake and again when Unity
        // enables the component; both runs read the same stored values.
        OnEnable();
    }

    private void OnEnable()
    {
        // Stored volumes are whole numbers scaled by 100, so a stored 75 becomes slider value
        // 0.75.
        ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;
        int BVolumn = systemSetting.Volumn_Background;
        // This local shadows the SVolumn slider field, which is why the slider is reached through
        // this.SVolumn below.
        int SVolumn = systemSetting.Volumn_System;

        BGVolumn.value = BVolumn/100f;
        this.SVolumn.value = SVolumn/100f;

        RefreshPushSetting();

        // Applies the stored system volume to the global listener straight away, the same way
        // ChangeSystemVolumn does when the slider moves.
        AudioListener.volume = this.SVolumn.value;
    }

    /// <summary>
    /// Slider callback: it changes playback volume only; nothing is stored until SaveSystemSetting.
    /// </summary>
    public void ChangeBackgroundVolumn()
    {
        MusicManager.setVolume(BGVolumn.value);
    }

    public void ChangeSystemVolumn()
    {
        SystemSFX.GetInstance().setSFXVolume(SVolumn.value);
        AudioListener.volume = SVolumn.value;
    }

    public void TransformAccount()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        StartCoroutine(GetTransformAccount());
    }

    private IEnumerator GetTransformAccount()
    {
        LobbyMode.instance.LoadingPanel.Show();

        var param = new Dictionary<string, object>();
        param.Add("deviceID", ClientData.instance.LocalDataCache.deviceID);

        var SRO = new ServerResponseObject();
        // The REST call is driven by hand. Each value it yields is yielded again so Unity waits on
        // it, and SRO holds the response once the loop ends.
        IEnumerator e = ServerUtil.RESTCall("GetTransferID", param, SRO);

        while (e.MoveNext())
        {
            yield return e.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("GetTransferID failed!!!");

            LobbyMode.instance.MessageBox.Show("Error", "Error " + SRO.IsFailed);
            LobbyMode.instance.LoadingPanel.Close();
            yield break;
        }

        var context = string.Empty;

        // On success the transfer ID is appended in NGUI colour markup, [FFFF66] ... [-], so it
        // stands out; an empty result is reported as a bad request instead.
        if (!string.IsNullOrEmpty(SRO.Result))
            context = Caption.Get("TransferAccountContent") + "\n" +
                      "[FFFF66]" + SRO.Result + "[-]";
        else
            context = Caption.Get("error_BadRequest");

        LobbyMode.instance.MessageBox.Show(Caption.Get("TransferAccountTitle"), context, null);
        LobbyMode.instance.LoadingPanel.Close();
    }

    public void DownloadAllAssetBundles()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");
        StartCoroutine(downloadAllAssetBundles());
    }

    /// <summary>
    /// The download itself runs on CoroutineHub, not on this panel. This coroutine only polls it
    /// every 0.1 s to update the progress text.
    /// </summary>
    private IEnumerator downloadAllAssetBundles()
    {
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().DownloadAssetBundles());

        LobbyMode.instance.UpdateWindowObject.Message(Caption.Get("pre_download_data"));
        LobbyMode.instance.UpdateWindowObject.Open();

        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // Completion is checked right after each wait and before the message update, so the
            // window closes without a last progress text.
            if (AssetManager.GetInstance().DoneLoading()) break;

            LobbyMode.instance.UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString());
        }
        LobbyMode.instance.UpdateWindowObject.Close();

        // Half-second gap between closing the progress window and showing the done message.
        yield return new WaitForSeconds(0.5f);
        LobbyMode.instance.MessageBox.Show(Caption.Get("DownloadAllAssetBundle"), Caption.Get("Done"), null);
    }

    public void GetInviteCode()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        StopCoroutine("gettingInviteCode");
        StartCoroutine(gettingInviteCode());
    }

    private IEnumerator gettingInviteCode()
    {
        LobbyMode.instance.LoadingPanel.Show();

        var param = new Dictionary<string, object>();

        var SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetInviteCode", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        // The loading panel is closed before branching, so every outcome below leaves it closed.
        LobbyMode.instance.LoadingPanel.Close();

        // A failure shows the result through the error_WithCode caption, a success with an empty
        // result counts as a bad request, and anything else is shown as the invite code.
        if (SRO.IsFailed)
        {
            LobbyMode.instance.MessageBox.Show(Caption.Get("Error"), Caption.Get("error_WithCode", SRO.Result), null);
        }
        else if (string.IsNullOrEmpty(SRO.Result))
        {
            LobbyMode.instance.MessageBox.Show(Caption.Get("error_BadRequest"), SRO.Result, null);
        }
        else
        {
            LobbyMode.instance.MessageBox.Show(Caption.Get("InviteCode"), SRO.Result, null);
        }
    }

    public void SaveSystemSetting()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        LobbyMode.instance.LoadingPanel.Show();

        ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;
        // Slider values are floored back to whole numbers, e.g. 0.755 * 100 = 75.5 is stored as
        // 75.
        systemSetting.Volumn_Background = Mathf.FloorToInt(BGVolumn.value*100);
        systemSetting.Volumn_System = Mathf.FloorToInt(SVolumn.value*100);

        // The loading panel is shown and closed around a synchronous save within the same call.
        ClientData.instance.SaveSystemSetting();

        LobbyMode.instance.LoadingPanel.Close();
    }

    public void Close()
    {
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        // Closing throws away unsaved slider positions by reloading them from the stored settings.
        ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;
        BGVolumn.value = systemSetting.Volumn_Background/100f;
        SVolumn.value = systemSetting.Volumn_System/100f;
        this.gameObject.SetActive(false);

        LobbyMode.instance.CloseMsgBox();
    }

    public void OpenLibrary()
    {
        Debug.Log("click");

        // The prefab is parented under the lobby UI camera with zero local position and unit
        // scale, then this panel closes.
        var go = Instantiate(Resources.Load("UI/Prefab/TempSelectorBox")) as GameObject;
        go.transform.parent = LobbyMode.instance.UICamera.transform;
        go.transform.localPosition = new Vector3(0, 0, 0);
        go.transform.localScale = new Vector3(1, 1, 1);

        Close();
    }


    #region Push

    public void SwitchPush()
    {
        // The coroutine is started by name, so stopping it by the same name ends an earlier run
        // before the new one begins.
        StopCoroutine("SwitchPushing");
        StartCoroutine("SwitchPushing");
    }

    private IEnumerator SwitchPushing()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");

        LobbyMode.instance.LoadingPanel.Show();

        ClientData.SystemSetting setting = ClientData.instance.systemSetting;
        // The flag is flipped and saved before PushHelper.Sync runs; the label is refreshed only
        // after the sync finishes.
        setting.isEnablePush = !setting.isEnablePush;
        ClientData.instance.SaveSystemSetting();

        IEnumerator e = PushHelper.instance.Sync();
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        RefreshPushSetting();

        LobbyMode.instance.LoadingPanel.Close();
    }

    /// <summary>
    /// The label reads the stored flag, so it shows the saved state rather than a pending one.
    /// </summary>
    private void RefreshPushSetting()
    {
        ClientData.SystemSetting setting = ClientData.instance.systemSetting;
        if (setting.isEnablePush)
            PushLabel.text = Caption.Get("SettingTurnOn");
        else
            PushLabel.text = Caption.Get("SettingTurnOff");
    }

    #endregion
    
}
