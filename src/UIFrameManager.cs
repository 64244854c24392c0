/*
 * Registers one scene-wide manager and opens or closes pages by URL. A URL is split on '/', and
 * its second piece is compared with the second piece of each entry in Pages. GoURL shows the first
 * matching page, passes it the split pieces and may make it activePage. CloseURL hides that page.
 * For example, "/main/option" splits into "", "main" and "option", so it matches a page whose URL
 * is "/main/", and that page's OnOpen receives all three pieces. The static members all read ins,
 * so they need OnEnable to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 
/// 用UIFrame方法管理页面。主要通过[URL跳转]来规划页面内容。
/// 
/// 场景中一个Manager，挂UIFrameManager脚本。References：主页、普通页面的GameObject。
/// 每个页面挂UIFrame脚本。提供字段包括URL、返回按钮回调。
/// 响应跳转命令例如 “/blahblah”，即改变Manager的activeFrame。
/// 
/// 
/// </summary>

[ExecuteInEditMode]
// frame管理器 数据 响应函数等
public class UIFrameManager : MonoBehaviour
{
    void OnEnable()
    {
        // Only the first manager enabled becomes ins. Later ones log an error and leave ins as it
        // was. ExecuteInEditMode makes this run in the editor too.
        if (ins == null)
        {
            ins = this;

        }
        else
        {
            Debug.LogError("UIFrameManager must be unique.");
        }
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Open()
    {

    }
    
    // Support no parameter now.
    /// <summary>
    /// "/main/option/desc"
    /// </summary>
    public static UIFramePage GetPageFromURL(string url)
    {
        // The match uses only the first path segment. Deeper segments are left for the page to
        // read in OnOpen.
        string[] urlPart = url.Split('/');

        //find match page
        if (urlPart[0] == string.Empty)
        {
            foreach (UIFramePage page in ins.Pages)
            {
                if(page == null)
                {
                    continue;
                }
                string[] matchPart = page.URL.Split('/');
                if (matchPart.Length > 1)
                {
                    if (matchPart[0] == string.Empty
                        && matchPart[1] == urlPart[1])
                    {
                        return page;
                    }
                }
            }
        }

        return null;

    }
    /// <summary>
    /// Shared by GoURL and CloseURL. It returns true once it has acted on the first matching page,
    /// so later pages with the same segment are untouched.
    /// </summary>
    private static bool SetURL(bool on, string url)
    {
        string[] urlPart = url.Split('/');

        //find match page
        if (urlPart[0] == string.Empty)
        {
            foreach (UIFramePage page in ins.Pages)
            {
                if(page == null)
                {
                    continue;
                }
                string[] matchPart = page.URL.Split('/');
                if (matchPart.Length > 1)
                {
                    if (matchPart[0] == string.Empty
                        && matchPart[1] == urlPart[1])
                    {
                        if (on)
                        {
                            // Pages with an empty positionURL are still shown but never become
                            // activePage.
                            if (!string.IsNullOrEmpty(page.positionURL))
                            {
                                activePage = page;
                            }
                            page.gameObject.SetActive(true);
                            page.OnOpen(urlPart);

                            // Opening any page whose URL contains "homepage" also frees assets
                            // that are no longer referenced.
                            if (page.URL.Contains("homepage"))
                            {
                                Debug.LogWarning("Unload resources");
                                Resources.UnloadUnusedAssets();
                            }
                        }
                        else
                        {
                            page.gameObject.SetActive(false);
                            page.OnClose();
                        }

                        return true;
                    }
                }
            }
        }

        return false;
    }
    public static void CloseURL(string url)
    {
        // The bool result is dropped, so an unmatched URL does nothing and gives no error.
        SetURL(false, url);
    }
    public static void GoURL(string url)
    {
        SetURL(true, url);
    }

    public List<UIFramePage> Pages;
    public string HomepageURL;

    public static UIFramePage activePage;
    public static UIFrameManager ins = null;
}
