/*
 * Holds one avatar's appearance choices as indices and turns them into what the avatar and title
 * screen show. Hair and face style numbers map to model IDs through a per-gender table. The table
 * is read lazily from a JSON text asset and cached on the instance. The colour palettes are built
 * once from ClientData into static arrays shared by every instance. MyUnitRefresh pushes
 * everything into an AvatarConfig, and rewrites the style IDs from the title screen's picks when
 * that screen exists.
 */
using UnityEngine;
using System.Collections.Generic;
[System.Serializable]
public class CharactorGen
{
		public int Gender = 0; //0: female 1: male
		public int HairID = 3;//make Head Material array index
		public int FaceID = 2;//make Head Material array index
		public int HairColorID = 3;
		public int EyesColorID = 4;
		public int SkinColorID = 1;
		
		#region help variable
		/// <summary>
		/// Filled from JSON; each list maps a zero-based style number to a model ID.
		/// </summary>
		public class AvatarHairEyeList
		{
			public List<int> MaleHairList;
			public List<int> MaleEyesList;
			public List<int> FemaleHairList;
			public List<int> FemaleEyesList;

			/// <summary>
			/// partID 0 picks the hair list for the given gender; any other value picks the eyes
			/// list.
			/// </summary>
			public List<int> GetList(bool isFemale, int partID)
			{
				if (isFemale)
				{
					if (partID == 0)
					{
						return FemaleHairList;
					}
					else
					{
						return FemaleEyesList;
					}
				}
				else
				{
					if (partID == 0)
					{
						return MaleHairList;
					}
					else
					{
						return MaleEyesList;
					}
				}
			}
			/// <summary>
			/// Returns -1 when the list is missing or styleID is past its end; for a hair list [5,
			/// 7, 9], styleID 1 gives 7 and styleID 3 gives -1.
			/// </summary>
			public int GetID(bool isFemale, int partID, int styleID)
			{
				var list = GetList(isFemale,partID);
				if (list!=null && styleID<list.Count)
				{
					return list[styleID];
				}
				else
				{
					return -1;
				}
			}
		}
		AvatarHairEyeList avatarHairEyeList;
		/// <summary>
		/// Reads and parses the style table on first use, then reuses the copy cached on this
		/// instance.
		/// </summary>
		public int GetAvatarHairEyeID(bool isFemale, int partID, int styleID)
		{
			if (avatarHairEyeList==null)
			{

				var sJson = AssetManager.GetInstance().LoadTXT("StaticData/AvatarHairEyeStyle.txt");
				avatarHairEyeList = LitJson.JsonMapper.ToObject<AvatarHairEyeList>(sJson);

			}
			return avatarHairEyeList.GetID(isFemale, partID, styleID);
		}

		public List<int> GetAvatarHairEyeList(bool isFemale, int partID)
		{
			if (avatarHairEyeList == null)
			{

				var sJson = AssetManager.GetInstance().LoadTXT("StaticData/AvatarHairEyeStyle.txt");
				avatarHairEyeList = LitJson.JsonMapper.ToObject<AvatarHairEyeList>(sJson);

			}
			return avatarHairEyeList.GetList(isFemale, partID);
		}
		#endregion

		#region Static Color Array

		private static Color[] sColors;//ClientData.avatarColors.skinColor
		private static Color[] oColors = null;//ClientData.avatarColors.otherColor

		public Color[] otherColors
		{
			get
			{
				// Built on first read and kept for the life of the process, so later changes to
				// ClientData's colour list are not picked up.
				if (oColors == null)
				{
					oColors = new Color[ClientData.avatarColors.otherColor.Count];
					for (int i = 0; i < ClientData.avatarColors.otherColor.Count; i++)
					{
						oColors[i] = ClientData.avatarColors.otherColor[i].GetColor();
					}
				}
				return oColors;
			}
		}//使用者可設定的顏色開始

		public Color[] skinColors
		{
			get
			{
				if (sColors == null)
				{
					sColors = new Color[ClientData.avatarColors.skinColor.Count];
					for (int i = 0; i < ClientData.avatarColors.skinColor.Count; i++)
					{
						sColors[i] = ClientData.avatarColors.skinColor[i].GetColor();
					}
				}
				return sColors;
			}
		}
		#endregion

		private static CharactorGen cg;

		/// <summary>
		/// Gender is not copied and keeps its current value.
		/// </summary>
		public void Setup(AvatarObject ao)
		{
			HairID = ao.hairID;
			FaceID = ao.faceID;
			HairColorID = ao.hairColorID;
			EyesColorID = ao.eyesColorID;
			SkinColorID = ao.skinColorID;
		}

		public static Color GetSkinColor(int id)
		{
				if (cg == null)
				{
					var g = new CharactorGen();
					cg = g;
				}
				return CharactorGen.cg.skinColors[id];
		}

		public static Color GetColor(int id)
		{
				if (cg == null)
				{
					var g = new CharactorGen();
					cg = g;
				}
				// An id at or past the palette's end logs a warning and falls back to the first
				// colour.
				if (CharactorGen.cg.otherColors.GetLength(0) <= id)
				{
					Debug.LogWarning("COLOR " + id);
					return CharactorGen.cg.otherColors[0];
				}
				return CharactorGen.cg.otherColors[id];
		}

		public static void MyUnitRefresh(GameObject MyUnit, CharactorGen CharactorGen)
		{
			var aobject = MyUnit.GetComponent<AvatarConfig>();
			aobject.HairID = CharactorGen.HairID;
			aobject.HeadID = CharactorGen.FaceID;
				aobject.HairColor = CharactorGen.otherColors[CharactorGen.HairColorID];
				aobject.EyeColor = CharactorGen.otherColors[CharactorGen.EyesColorID];
				aobject.SkinColor = CharactorGen.skinColors[CharactorGen.SkinColorID];
		if (TitleMode.instance != null)
		{      
            TitleMode.instance.HairColorSprite.color=CharactorGen.otherColors[CharactorGen.HairColorID];
			TitleMode.instance.EyesColorSprite.color = CharactorGen.otherColors[CharactorGen.EyesColorID];
			TitleMode.instance.SkinColorSprite.color = CharactorGen.skinColors[CharactorGen.SkinColorID];

			// TitleMode's style numbers start at 1, so hairStyle 3 looks up styleID 2. These
			// lookups replace the IDs copied above, and a number past the table gives -1.
			CharactorGen.HairID = CharactorGen.GetAvatarHairEyeID(CharactorGen.Gender == 0, 0, TitleMode.hairStyle-1);
			CharactorGen.FaceID = CharactorGen.GetAvatarHairEyeID(CharactorGen.Gender == 0, 1, TitleMode.faceStyle-1);
			aobject.HairID = CharactorGen.HairID;
			aobject.HeadID = CharactorGen.FaceID;
			TitleMode.instance.HairIDLabel.text = string.Format("{0:00}", TitleMode.hairStyle);
			TitleMode.instance.FaceIDLabel.text = string.Format("{0:00}", TitleMode.faceStyle);

			TitleMode.instance.MyUnitSprite.Setup(CharactorGen.Gender
												, CharactorGen.FaceID
												, CharactorGen.HairID
												, CharactorGen.EyesColorID
			                                      , CharactorGen.HairColorID
			                                      , CharactorGen.SkinColorID
			                                     );		

		}

        // Runs last so the AvatarConfig applies the IDs as rewritten in the TitleMode branch.
        aobject.Refresh();
	}
}
