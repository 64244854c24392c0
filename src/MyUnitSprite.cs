/*
 * Shows a unit portrait in one of two ways. The first is a single texture loaded through
 * AssetManager, keyed by a unit's image id. The second is a layered avatar built from six NGUI
 * sprites that share one atlas, loaded from a prefab chosen by gender and card size. Every Setup
 * overload starts with Clear, so only the parts of the chosen way end up visible. IsSmallCard
 * switches to the small asset paths and skips all resizing. SetColor multiplies a tint into
 * whatever colors are current, so it belongs after a Setup, which resets those colors.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyUnitSprite : MonoBehaviour
{
    public UISprite Skin;
    public UISprite Cloth;
    public UISprite Eyes;
    public UISprite Eyeball;
    public UISprite Hair;
    public UISprite HairHighLight;
    public UITexture texture;
    public bool IsSmallCard = false;
    public UIPanel Panel;

    /// <summary>
    /// Stays -1 until the image Setup runs; it then holds the image id that was used. The avatar
    /// Setup never changes it.
    /// </summary>
    public int ID = -1;

    void Awake()
    {
        // Falls back to the first UITexture on this object or its children when none is assigned
        // in the inspector.
        if (texture == null)
        {
            texture = GetComponentInChildren<UITexture>();
        }
    }

    public void Clear()
    {
        // Hides every layer but leaves their atlas, sprite names and colors as they are. The
        // texture reference is only dropped, not destroyed.
        Skin.gameObject.SetActive(false);
        Cloth.gameObject.SetActive(false);
        Eyes.gameObject.SetActive(false);
        Eyeball.gameObject.SetActive(false);
        Hair.gameObject.SetActive(false);
        HairHighLight.gameObject.SetActive(false);

        if (texture != null)
        {
            texture.mainTexture = null;
        }
    }

    public void SetColor(Color color)
    {
        // The multiplication is per channel and compounds. A tint of (0.5,0.5,0.5,1) applied twice
        // leaves each layer at a quarter of its RGB.
        Skin.color = Skin.color * color;
        Cloth.color = Cloth.color * color;
        Eyes.color = Eyes.color * color;
        Eyeball.color = Eyeball.color * color;
        Hair.color = Hair.color * color;
        HairHighLight.color = HairHighLight.color * color;
        if (texture != null)
        {
            texture.color = texture.color * color;
        }
    }


    void Update()
    {

    }

    /// <summary>
    /// With isImgID true, unitID is used directly as the image id. Otherwise the unit data is
    /// looked up and its image field is used. A missing unit returns after Clear, leaving
    /// everything hidden and ID unchanged.
    /// </summary>
    public void Setup(int unitID, bool isImgID = false)
    {
        Clear();
        Panel = GetComponent<UIPanel>();
        int ChID = unitID;
        if (!isImgID)
        {
            UnitDataObject unit = ClientData.GetUnitData(unitID);
            if (unit == null)
            {
                return;
            }
            ChID = unit.image;
        }

        ID = ChID;

        Skin.gameObject.SetActive(false);
        Cloth.gameObject.SetActive(false);
        Eyes.gameObject.SetActive(false);
        Eyeball.gameObject.SetActive(false);
        Hair.gameObject.SetActive(false);
        HairHighLight.gameObject.SetActive(false);

        if (texture != null)
        {
            // The texture object is switched on even for a negative ID; it simply shows no image.
            texture.transform.gameObject.SetActive(true);
            if (ID < 0)
            {
                texture.mainTexture = null;
                return;
            }

            Texture2D image;
            // For ChID 12 the path becomes "Unit/Image/12.png", or "Unit/Image/small/s12.png" for
            // small cards.
            string path = "Unit/Image/";
            if (IsSmallCard)
            {
                path += "small/s";
            }
            image = AssetManager.GetInstance().LoadAsset(path + ChID.ToString() + ".png", null) as Texture2D;

            if (image == null)
            {
                texture.mainTexture = null;
            }
            else
            {
                if (texture.mainTexture != null)
                {
                    Object.DestroyImmediate(texture.mainTexture, true);
                }
                texture.mainTexture = image;
                if (!IsSmallCard)
                {
                    // Full-size images are fitted to a height of 680. Width doubles the scale for
                    // images taller than 600. For example, 512x1024 gives scale 0.664, width
                    // 512*1.328 = 680 and height 680. A 400x500 image gives scale 1.36, width 544
                    // and height 680.
                    texture.height = 680;
                    float resizeScale = 1;
                    resizeScale = (float)texture.height / (float)image.height;
                    float wScale = resizeScale;
                    if (image.height > 600)
                    {
                        wScale *= 2;
                    }
                    texture.width = (int)((float)(image.width) * wScale);
                    texture.height = (int)((float)(image.height) * resizeScale);
                }
            }
            // Resets the tint, so an earlier SetColor does not carry over to the new image.
            texture.color = Color.white;
        }
    }

    public void Setup(AvatarObject AO)
    {
        Setup(AO.gender, AO.faceID, AO.hairID, AO.eyesColorID, AO.hairColorID, AO.skinColorID);
    }

    void SpriteResize(UISprite u)
    {
        // Full-size layers all use the same fixed 499x600 box, so they stay aligned on top of each
        // other.
        u.width = 499;
        u.height = 600;
    }

    /// <summary>
    /// eyes and hair arrive as ids and are turned into 1-based positions in the generator's lists.
    /// For example, the list [3,7,9] with eyes 7 gives "eyes_2". An id not found in the list keeps
    /// its raw value and is then capped at 6.
    /// </summary>
    public void Setup(int gender, int eyes, int hair, int eyeColorID, int hairColorID, int skinColorID)
    {
        Clear();
        Panel = GetComponent<UIPanel>();
        if (texture != null)
        {
            // Hides the single-image texture so only the sprite layers show.
            texture.transform.gameObject.SetActive(false);
        }

        CharactorGen genner = new CharactorGen();

        List<int> m_lst;

        // Second argument 1 fetches the eye list and 0 the hair list; gender == 0 is passed as the
        // flag.
        m_lst = genner.GetAvatarHairEyeList(gender == 0, 1);

        int i = 0;
        for (; i < m_lst.Count; i++)
        {
            if (m_lst[i] == eyes)
            {
                eyes = i + 1;
                break;
            }
        }

        m_lst = genner.GetAvatarHairEyeList(gender == 0, 0);
        for (i = 0; i < m_lst.Count; i++)
        {
            if (m_lst[i] == hair)
            {
                hair = i + 1;
                break;
            }
        }
        GameObject bodyObj;

        // gender 1 selects the male prefab; any other value selects the female one.
        if (IsSmallCard)
        {
            if (gender == 1)
            {
                bodyObj = AssetManager.GetInstance().LoadAsset("Unit/_builtin/Card/Prefab_MyUnitMaleSmall", null) as GameObject;
            }
            else
            {
                bodyObj = AssetManager.GetInstance().LoadAsset("Unit/_builtin/Card/Prefab_MyUnitFemaleSmall", null) as GameObject;
            }
        }
        else
        {
            if (gender == 1)
            {
                bodyObj = AssetManager.GetInstance().LoadAsset("Unit/_builtin/Card/Prefab_MyUnitMale", null) as GameObject;
            }
            else
            {
                bodyObj = AssetManager.GetInstance().LoadAsset("Unit/_builtin/Card/Prefab_MyUnitFemale", null) as GameObject;
            }
        }

        // Caps both indices at 6; there is no lower bound.
        if (eyes > 6)
        {
            eyes = 6;
        }

        if (hair > 6)
        {
            hair = 6;
        }


        // If the prefab failed to load, every layer stays hidden from Clear.
        if (bodyObj == null)
        {
            Debug.Log("[MyUnitSprite] faild");
            return;
        }
        // The prefab carries the atlas. All six layers share it and differ only in sprite name,
        // suffixed with the eye or hair index.
        UIAtlas prefabBody = bodyObj.GetComponent<UIAtlas>();
        Skin.atlas = prefabBody;
        Skin.spriteName = "skin";
        Cloth.atlas = prefabBody;
        Cloth.spriteName = "cloth";
        Eyes.atlas = prefabBody;
        Eyes.spriteName = "eyes_" + eyes;
        Eyeball.atlas = prefabBody;
        Eyeball.spriteName = "eyeball_" + eyes;
        Hair.atlas = prefabBody;
        Hair.spriteName = "hair_" + hair;
        HairHighLight.atlas = prefabBody;
        HairHighLight.spriteName = "hair_hl_" + hair;

        // Only skin, hair and eyeball take generated colors; eyes, highlight and cloth are reset
        // to white.
        Color skinColor = CharactorGen.GetSkinColor(skinColorID);
        Color hairColor = CharactorGen.GetColor(hairColorID);
        Color eyesColor = CharactorGen.GetColor(eyeColorID);

        Skin.color = skinColor;
        Eyeball.color = eyesColor;

        Eyes.color = Color.white;
        HairHighLight.color = Color.white;
        Cloth.color = Color.white;

        Hair.color = hairColor;

        // Set after the white color, so the hair highlight ends up 37% opaque over the hair layer.
        HairHighLight.alpha = 0.37f;

        Skin.gameObject.SetActive(true);
        Cloth.gameObject.SetActive(true);
        Eyes.gameObject.SetActive(true);
        Eyeball.gameObject.SetActive(true);
        Hair.gameObject.SetActive(true);
        HairHighLight.gameObject.SetActive(true);

        if (!IsSmallCard)
        {
            SpriteResize(Skin);
            SpriteResize(Cloth);
            SpriteResize(Eyes);
            SpriteResize(Eyeball);
            SpriteResize(Hair);
            SpriteResize(HairHighLight);
        }
    }
}
