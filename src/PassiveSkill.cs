/*
 * Holds passive skills loaded from a JSON text asset, each with a list of Effect entries, and
 * answers battle queries and description text about them. Setup parses the data, stores localized
 * names, and fills an id map and a per-id description cache; GetPassive, GetDetailedDesc and
 * GetDetailedList read those statics. Most damage checks take the first Effect matching faction,
 * trigger time and effect type, then test its lists and its chance. The is* checks roll a random
 * number, while the Possible* checks succeed only for effects that have no chance element.
 */
using System.Collections.Generic;

using UnityEngine;
using LitJson;

public class PassiveSkill{
	public enum Type{
		EquipSkill,
		Property,
		Element,
		Buff,
		Terrain,
		Damage,
		Special,
		Classes,
		Loot,
		Invalid
	}
	
	public enum TypeEffect{
		Immune,
		Increase,
		Decrease,
		Giving,
		Other,
		Invalid
	}	
	
	public enum TriggerTime{
		Intermission,
		StartOfTurn,
		Attacked,
		Countering,
		FatallyWounded,
		KillingBlow,
		UsingSkill,
		InBattle,
		UnitPresent,
		Invalid
	}
	
	/// <summary>
	/// One passive effect as mapped from the JSON data. occurrence is a chance out of 1000, so the
	/// default 1000 means it always applies, and propertyMultiplier is a percentage where 100 means
	/// unchanged.
	/// </summary>
	public class Effect{		
		public int id;
		public int occurrence = 1000;
		public int power = 100;
		public Unit.Faction faction = Unit.Faction.Invalid;
		public TriggerTime timing = TriggerTime.Invalid;
		public Type effectType = Type.Invalid;
		public TypeEffect effectRate = TypeEffect.Invalid;
		public int propertyMultiplier = 100;
		public int propertyAdder = 0;
		
		public List<Unit.Element> factionElement{ get; set; }
		public int factionGender{ get; set; }
		public List<Skill.Type> skillTypeList{ get; set; }
		public List<Unit.Property> propList{ get; set; }
		public List<Unit.Element> elemList{ get; set; }
		public List<int> param{ get; set; }
		
		public int GetID(){
			return id;
		}
		
		public int GetOccurrence(){
			return occurrence;
		}
		
		public int GetPower(){
			return power;
		}
		
		public Unit.Faction GetTarget(){
			return faction;
		}
		
		public TriggerTime GetTime(){
			return timing;
		}
		
		public Type GetEffectType(){
			return effectType;
		}
		
		public TypeEffect GetEffectRate(){
			return effectRate;
		}
		
		/// <summary>
		/// Turns the percentage into a factor: 150 gives 1.5, and the default 100 gives 1.
		/// </summary>
		public float GetRatio(){
			return (float)propertyMultiplier / 100f;
		}
		
		public int GetAdder(){
			return propertyAdder;
		}
		
		public List<Unit.Element> getFactionElem(){
			return factionElement;
		}
		
		public int getFactionGender(){
			return factionGender;
		}

		public List<Skill.Type> getSkTypeList(){
			return skillTypeList;
		}

		public List<Unit.Property> getPopList(){
			return propList;
		}

		public List<Unit.Element> getElemList(){
			return elemList;
		}		
		
		/// <summary>
		/// A list that is present but empty comes back as null, so callers that only test for null
		/// never index an empty list; a null list stays null.
		/// </summary>
		public List<int> getParam(){
			if(param != null && param.Count < 1){
				return null;
			}
			
			return param;
		}
		
		/// <summary>
		/// An index out of range gives -1 instead of throwing; param itself must be non-null here.
		/// </summary>
		public int getTargetParam(int idx){
			if(idx < param.Count && idx >= 0){
				return param[idx];
			}
			
			return -1;
		}
		
		/// <summary>
		/// The effect is chance-based whenever occurrence is below 1000; the Possible* checks use
		/// this to act only on guaranteed effects.
		/// </summary>
		public bool isProb(){			
			return GetOccurrence() < 1000;
		}
		
		/// <summary>
		/// Rolls BattleLogic.GetRandRange(0, 1000) and fires when the roll is below occurrence,
		/// e.g. occurrence 250 fires on rolls 0 to 249.
		/// </summary>
		public bool isOccurrence(){
			int rand = BattleLogic.GetRandRange(0, 1000);

			return (rand < GetOccurrence());
		}
		
		/// <summary>
		/// All four fields must equal the request; the three-argument overload below ignores
		/// effectRate.
		/// </summary>
		public bool isRightEffect(Unit.Faction useObj, TriggerTime time, Type eType, TypeEffect eRate){
			if(faction == useObj && timing == time && effectType == eType && effectRate == eRate){
				return true;
			}
			
			return false;
		}
		
		public bool isRightEffect(Unit.Faction useObj, TriggerTime time, Type eType){
			if(faction == useObj && timing == time && effectType == eType){
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Each list holds either specific values or the All wildcard, so an effect that lists All
		/// matches any element. The same pattern recurs in the checks below, and a null list
		/// matches nothing.
		/// </summary>
		public bool hasElement(Unit.Element uElem){
			if(elemList != null){				
				if(elemList.Contains(uElem) || elemList.Contains(Unit.Element.All)){
					return true;
				}
			}
			
			return false;
		}
		
		public bool hasSkillType(Skill skill){
			if(skillTypeList != null){				
				if(skillTypeList.Contains(skill.skillType) || skillTypeList.Contains(Skill.Type.All)){
					return true;
				}
			}
			
			return false;
		}
		
		public bool hasUnitProp(Unit.Property uProp){
			if(propList != null){				
				if(propList.Contains(uProp) || propList.Contains(Unit.Property.All)){
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// -1 in param acts as the wildcard for skill ids, mirroring All in the enum lists.
		/// </summary>
		public bool hasTargetID(int targetID){
			if(param != null){			
				if(param.Contains(targetID) || param.Contains(-1)){
					return true;
				}
			}
			
			return false;			
		}
		
		public bool hasFactionElement(Unit.Element element){
			if(factionElement != null){
				if(factionElement.Contains(element) || factionElement.Contains(Unit.Element.All)){
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// The first param is read as a Skill.Usage and passed to Skill.UsageHeal.
		/// </summary>
		public bool HealUsage(){
			return (getParam() != null && Skill.UsageHeal((Skill.Usage)(getParam()[0])));
		}

		/// <summary>
		/// This check and the ones below each compare the first param against its own code.
		/// getParam returns null for an empty list, which keeps param[0] from being read out of
		/// range.
		/// </summary>
		public bool isSente(){
			return (getParam() != null && getParam()[0] == 0)? true: false;
		}
		
		public bool isReflexo(){
			return (getParam() != null && getParam()[0] == 1)? true: false;
		}
		
		public bool isChildOfDestiny(){
			return (getParam() != null && getParam()[0] == 2)? true: false;
		}
		
		public bool isGodOfWar(){
			return (getParam() != null && getParam()[0] == 3)? true: false;
		}
		
		public bool isCalm(){
			return (getParam() != null && getParam()[0] == 4)? true: false;
		}
		
		public bool isAnalysis(){
			return (getParam() != null && getParam()[0] == 5)? true: false;
		}
		
		public bool isTemptation(){
			return (getParam() != null && getParam()[0] == 6)? true: false;
		}
		
		public bool isTheWall(){
			return (getParam() != null && getParam()[0] == 7)? true: false;
		}
		
		public bool isTimeBackTrack(){
			return (getParam() != null && getParam()[0] == 8)? true: false;
		}
		
		/// <summary>
		/// A lone All gives one caption, and exactly the four magic types collapse into one magic
		/// caption. Any other list becomes comma-joined captions keyed by each enum's integer
		/// value.
		/// </summary>
		string SkillTypeListStr(){			
			if(skillTypeList == null){
				return string.Empty;
			}
			
			if(skillTypeList.Count == 1 && skillTypeList[0] == Skill.Type.All){
				return Caption.Get("Skill_Type_All");
			}
			
			string ret = string.Empty;
			if(skillTypeList.Count == 4 && skillTypeList.Contains(Skill.Type.BlackMagic)
				&& skillTypeList.Contains(Skill.Type.WhiteMagic) && skillTypeList.Contains(Skill.Type.UltimateMagic)
				&& skillTypeList.Contains(Skill.Type.Alchemy)){
				
				ret += Caption.Get("SkillType_Magic");
			}else{
				for(int i = 0; i < skillTypeList.Count; ++i){
					ret += Caption.Get("Skill_Type_" + ( (int)skillTypeList[i] ).ToString());
					
					if(i < skillTypeList.Count - 1){
						ret += ",";
					}			
				}
			}
			
			return ret;
		}
		
		string PropertyListStr(){
			if(propList == null || propList.Count == 0){
				return string.Empty;
			}
			
			
			// Only the first entry is checked for All, so All must come first in the data to get
			// the single combined caption.
			if(propList[0] == Unit.Property.All){
				return Caption.Get("UnitProp_All_PS");
			}
			
			string ret = string.Empty;
			for(int i = 0; i < propList.Count; ++i){
				ret += Caption.Get("UnitProp_" + ( (int)propList[i] ).ToString());
				
				if(i < propList.Count - 1){
					ret += ",";
				}
			}
			
			return ret;
		}		
		
		string ElemListStr(){
			if(elemList == null || elemList.Count == 0){
				return string.Empty;
			}

			if(elemList[0] == Unit.Element.All){
				return Caption.Get("Element_All");
			}
			
			string ret = string.Empty;
			for(int i = 0; i < elemList.Count; ++i){
				ret += Caption.Get("Element_" + ( (int)elemList[i] ).ToString());
				
				if(i < elemList.Count - 1){
					ret += ",";
				}
			}
			
			return ret;
		}
		
		string FacElemStr(){
			if(factionElement == null || factionElement.Count == 0){
				return string.Empty;
			}
			
			if(factionElement[0] == Unit.Element.All){
				return Caption.Get("Element_All");
			}
			
			string ret = string.Empty;
			for(int i = 0; i < factionElement.Count; ++i){
				ret += Caption.Get("Element_" + ( (int)factionElement[i] ).ToString());
				
				if(i < factionElement.Count - 1){
					ret += ",";
				}
			}
			
			return ret;
		}		
		
		/// <summary>
		/// Here param is read as buff ids, and each one is mapped to a Buff_Name_ caption.
		/// </summary>
		string BuffListStr(){
			if(param == null || param.Count == 0){
				return string.Empty;
			}
			
			string ret = string.Empty;
			for(int i = 0; i < param.Count; ++i){
				ret += Caption.Get("Buff_Name_" + param[i].ToString());
				
				if(i < param.Count - 1){
					ret += ",";
				}				
			}
			
			return ret;
		}
		
		public string GetDescStr(){
			Debug.LogWarning("Stop using GetDescStr()");
			return string.Empty;
		}
		
		/// <summary>
		/// Values of 1000 or more are certain and get no chance text. Otherwise permille is shown
		/// as a percent, e.g. 250 puts 25 into the caption's placeholder.
		/// </summary>
		string GetCompChanceStrTC(int permille){
			if(permille >= 1000){
				return string.Empty;
			}

			
			float percent = permille / 10f;
			string str = Caption.Get("PSCompOcc");
			
			return string.Format(str, percent);
		}
		
		/// <summary>
		/// The caption key prefix depends on the property list. A lone HP outside InBattle uses the
		/// HP wording, and a list containing All uses the all-properties wording. The effectRate
		/// number then completes the key.
		/// </summary>
		string GetEffRateStr(){
			string keyStr = "PSCompEff_";
			
			if(propList != null){
				if(propList.Count == 1 && propList[0] == Unit.Property.HP 
					&& timing != TriggerTime.InBattle){
					
					keyStr = "PSComp_HP_Eff_";
				}else if(propList.Contains(Unit.Property.All)){

					keyStr = "PSComp_All_Eff_";
				}
			}
			
			return Caption.Get(keyStr + ( (int)effectRate ).ToString());
		}
		
		/// <summary>
		/// Property effects triggered on Attacked, and all Buff effects, use their own faction
		/// wording; everything else uses the generic key. The faction number completes the key.
		/// </summary>
		string GetFactionStr(){
			string keyStr = "PSCompFac_";
			
			if(effectType == Type.Property){
				if(timing == TriggerTime.Attacked){
					keyStr = "PSComp_ET1_Fac_";
				}
			}else if(effectType == Type.Buff){

				keyStr = "PSComp_ET3_Fac_";
			}
			
			return Caption.Get(keyStr + ( (int)faction ).ToString());		
		}
		
		
		/// <summary>
		/// Gives the text for the size of a property change; propList must be non-null. A lone MOV
		/// shows the raw adder. With no adder, Increase shows the multiplier and Decrease shows the
		/// shortfall, e.g. 80 gives 20%. Otherwise the adder is divided by 10 with integer
		/// division, e.g. 155 gives 15%.
		/// </summary>
		string GetEffPercentDiff(){
			
			if(propList.Count == 1 && propList[0] == Unit.Property.MOV){
				return propertyAdder.ToString();
			}
			
			if(propertyAdder == 0){
				if(effectRate == TypeEffect.Increase){
					return propertyMultiplier.ToString() + "%";
				}else if(effectRate == TypeEffect.Decrease){
					return (100 - propertyMultiplier).ToString() + "%";
				}
			}
			
			return  ( propertyAdder / 10).ToString() + "%";
		}
		
		string GetEffPercent(){
			return propertyMultiplier.ToString() + "%";
		}
		
		/// <summary>
		/// The caption chosen by timing has its placeholders in a timing-specific order, so the
		/// arguments below must match each caption. Any other timing logs a warning and returns an
		/// empty string.
		/// </summary>
		string GetPropDescStrTC(){
			string returnStr = string.Empty;				
			string keyStr = "PSComp_ET1_T" + ( (int)timing ).ToString();
			string str = Caption.Get(keyStr); 
			
			if(timing == TriggerTime.StartOfTurn){
				returnStr = string.Format(str, GetEffRateStr(), PropertyListStr(), GetEffPercentDiff());
			}else if(timing == TriggerTime.Attacked){
				returnStr = string.Format(str, GetFactionStr(), PropertyListStr(), GetEffRateStr(), GetEffPercentDiff());				
			}else if(timing == TriggerTime.UsingSkill){
				returnStr = string.Format(str, GetFactionStr(), SkillTypeListStr(), PropertyListStr(), GetEffRateStr(), GetEffPercentDiff());
			}else if(timing == TriggerTime.InBattle){
				returnStr = string.Format(str, PropertyListStr(), GetEffRateStr(), GetEffPercentDiff());	
			}else{
				Debug.LogWarning("!!");
			}
			
			return returnStr;			
		}
		
		string GetSpecialDescStrTC(){
			if(param == null){
				return string.Empty;
			}
			
			string returnStr = Caption.Get("PSComp_ET6_P" + param[0].ToString());
			// Codes 4 and 6 have captions with a placeholder, filled with the adder and the
			// multiplier percent respectively. Other codes use the caption as it is.
			if(param[0] == 4){

				returnStr = string.Format(returnStr, propertyAdder.ToString());
			}else if(param[0] == 6){

				returnStr = string.Format(returnStr, GetEffPercent());
			}
			
			return returnStr;
		}
		
		string GetLootDescStrTC(){
			if(param == null){
				return string.Empty;
			}
			
			string returnStr;
						
			string PDescStr = Caption.Get("PSComp_ET8_P" + param[0].ToString());
			
			// Builds the power part. A multiplier other than 100 adds a factor, e.g. 200 shows 2,
			// and a different caption is used when an adder is also present.
			string powStr = string.Empty;
			if(propertyMultiplier != 100){
				if(propertyAdder == 0){
					powStr = Caption.Get("PSComp_ET8_M");
				}else{
					powStr = Caption.Get("PSComp_ET8_MA");
				}
				
				powStr = string.Format(powStr, propertyMultiplier / 100f);
			}
			
			if(propertyAdder != 0){
				
				int addPer = propertyAdder;
				
				// Code 2 divides the adder by 1000 with integer division, e.g. 5000 shows 5 and
				// 999 shows 0.
				if(param[0] == 2){

					addPer = propertyAdder / 1000;
				}				
				
				// The combined power text is formatted with addPer as its only argument, so any
				// placeholder left in it must be {0}. The result then fills the PDescStr caption.
				powStr += Caption.Get(PDescStr + "_A");
				powStr = string.Format(powStr, addPer);
			}
			
			returnStr = string.Format(PDescStr, powStr);
			
			return returnStr;			
		}
		
		string GetDamageDescStrTC(){
			// Effects with rate Other use a fixed caption. The rest format faction, elements,
			// skill types and multiplier percent into one sentence.
			if(effectRate == TypeEffect.Other){
				return Caption.Get("PSComp_ET5_ER4");
			}
			
			string returnStr = Caption.Get("PSComp_ET5");
			
			returnStr = string.Format(returnStr, GetFactionStr(),ElemListStr(), SkillTypeListStr(), GetEffPercent());
			return returnStr;		
		}
		
		string GetTimingStr(){
			return Caption.Get("PSCompT_" + ( (int)timing ).ToString());
		}
		
		string GetDescStrTC(){
			
			string returnStr = string.Empty;

			return returnStr;
		}
		
		string GetDescStrJP(){
			return string.Empty;
		}
		 
		string GetDescStrEng(){
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Field initializers give the defaults when an entry in the JSON lacks these keys. property
	/// holds the effects, which the lookups below search in list order.
	/// </summary>
	public int id = 1;
	public string name = "none";
	public string IDName = "none";
	public List<Effect> property;
	public int rare = 1;

	/// <summary>
	/// Static registries shared by all lookups: the parsed list, the id map and the per-id detailed
	/// text. Setup rebuilds all three together.
	/// </summary>
	static List<PassiveSkill> protoPassiveSkills;
	static Dictionary<int, PassiveSkill> idToSkill; 
	static Dictionary<int, string> detailedDescCache;
	
	public PassiveSkill(){
	}
	
	/// <summary>
	/// When the map has not been built, Skill.GetSkill(0) is called first, and the lookup below
	/// needs idToSkill to be non-null after that call. An unknown id returns null.
	/// </summary>
	public static PassiveSkill GetPassive ( int skillId )
	{
		PassiveSkill result = null;
		if ( idToSkill == null )
			Skill.GetSkill ( 0 );
		
		if ( idToSkill.ContainsKey ( skillId ) )
		{
			result = idToSkill [ skillId ];
		}
			
		return result;
	}
	
	public static string GetDetailedDesc(int psid)
	{
		if(detailedDescCache == null)
		{
			Setup();
		}
		
		string desc = string.Empty;
		// An id absent from the cache gives an empty string, which GetDetailedList turns into
		// null.
		if(!detailedDescCache.TryGetValue(psid, out desc))
		{
			return string.Empty;
		}
		
		return desc;
	}
	
	public static List<string> GetDetailedList(int psid)
	{
		if(protoPassiveSkills == null)
		{
			Setup();
		}
		
		string desc = GetDetailedDesc(psid);
		if(string.IsNullOrEmpty(desc))
		{
			return null;
		}
		
		// The description separates lines with ';', e.g. "a;b" becomes two entries.
		string[] lines = desc.Split(';');
		
		return new List<string>(lines);
	}
	
	public static void Setup()
	{
		// A repeated call only logs a warning and then rebuilds everything from scratch.
		if(protoPassiveSkills == null){
			protoPassiveSkills = new List<PassiveSkill>();
		}else{
			Debug.LogWarning("!!!!!!!!!!!!!!!!!!!!!");
		}
		
		if(idToSkill == null){
			idToSkill = new Dictionary<int, PassiveSkill>();
		}else{
			Debug.LogWarning("!!!!!!!!!!!!!!!!!!!!!");
		}
		
		protoPassiveSkills.Clear();
		idToSkill.Clear();
		
		// The description cache is cleared, so a second Setup rebuilds every id in the current
		// language.
		if(detailedDescCache == null){
			detailedDescCache = new Dictionary<int, string>();
		}
		detailedDescCache.Clear();
		
		string fileName = "StaticData/PassiveSkill.txt";
		string text = AssetManager.GetInstance().LoadTXT( fileName);
		
		protoPassiveSkills = JsonMapper.ToObject<List<PassiveSkill>> ( text );
		
		foreach ( PassiveSkill ss in protoPassiveSkills )
		{
			// IDName keeps the name as written in the data before it is replaced by the localized
			// caption; id 0 keeps its data name.
			ss.IDName = ss.name;
			
			if(ss.id != 0){
				ss.name = Caption.Get("P_Skill_" + ss.id);				
			}
			
			// Add throws on a repeated id, so each id in the data must be unique.
			idToSkill.Add ( ss.id, ss );
			detailedDescCache.Add(ss.id, ss.BakeDetailedDesc());
		}		
	}

	public Effect getPSEffect(Unit.Faction faction, TriggerTime timing, Type type, TypeEffect rate){
		if(property != null){			
			for(int i = 0; i < property.Count; ++i){				
				if(property[i].isRightEffect(faction, timing, type, rate)){
					return property[i];
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Unit.Property.Max serves as "no property filter". With a filter, a matching effect that
	/// lacks that property is skipped and the search continues.
	/// </summary>
	public Effect getPSEffect(Unit.Faction faction, TriggerTime timing, Type type, Unit.Property unitProperty = Unit.Property.Max){
		if(property != null){			
			for(int i = 0; i < property.Count; ++i){				
				if(property[i].isRightEffect(faction, timing, type)){
					if(unitProperty != Unit.Property.Max){
						if(!property[i].hasUnitProp(unitProperty)){
							continue;
						}
					}
					return property[i];
				}
			}
		}
		
		return null;
	}
	
	public Effect getEffectByType(Type type){
		if(property != null){
			for(int i = 0; i < property.Count; ++i){
				if(property[i].GetEffectType() == type){
					return property[i];
				}
			}
		}
		
		return null;
	}
	
	public Effect getSpecialEffect(){
		if(property != null){
			for(int i = 0; i < property.Count; ++i){
				if(property[i].GetEffectType() == Type.Special){
					return property[i];
				}
			}
		}		
		
		return null;		
	}
	
	/// <summary>
	/// Uses only the first enemy damage effect on skill use; if that effect does not cover the
	/// skill by type or id, later effects are not tried. The ratio stays 1 unless the random roll
	/// succeeds.
	/// </summary>
	public bool isEnemyDamageChange(Skill skill, out float ratio){
		ratio = 1f;
		
		if(property != null){
			Effect effect = getPSEffect(Unit.Faction.Enemy, TriggerTime.UsingSkill, Type.Damage);
			if(effect != null){
				if(effect.hasSkillType(skill) || effect.hasTargetID(skill.id)){
					if(effect.isOccurrence()){
						ratio = effect.GetRatio();
						return true;
					}
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Does the same lookup without a roll. It succeeds only for a certain effect and never calls
	/// the random generator.
	/// </summary>
	public bool PossibleEnemyDamageChange(Skill skill, out float ratio){
		ratio = 1f;
		
		if(property != null){
			Effect effect = getPSEffect(Unit.Faction.Enemy, TriggerTime.UsingSkill, Type.Damage);
			if(effect != null){
				if(effect.hasSkillType(skill) || effect.hasTargetID(skill.id)){
					if(!effect.isProb()){
						ratio = effect.GetRatio();
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	public bool isMyDamageChange(Skill skill, out float ratio){
		ratio = 1f;
		
		if(property != null){
			Effect effect = getPSEffect(Unit.Faction.Player, TriggerTime.UsingSkill, Type.Damage);
			if(effect != null){
				if(effect.hasSkillType(skill) || effect.hasTargetID(skill.id)){
					if(effect.isOccurrence()){
						ratio = effect.GetRatio();
						return true;
					}
				}
			}
		}		
		
		return false;
	}

	public bool PossibleMyDamageChange(Skill skill, out float ratio){
		ratio = 1f;
		
		if(property != null){
			Effect effect = getPSEffect(Unit.Faction.Player, TriggerTime.UsingSkill, Type.Damage);
			if(effect != null){
				if(effect.hasSkillType(skill) || effect.hasTargetID(skill.id)){
					if(!effect.isProb()){
						ratio = effect.GetRatio();
						return true;
					}
				}
			}
		}		
		
		return false;
	}

	public bool isImmuneEnemyDamage(Skill skill){
		Effect effect = getPSEffect(Unit.Faction.Enemy, TriggerTime.UsingSkill, Type.Damage, TypeEffect.Immune);
		if(effect != null){
			if(effect.hasSkillType(skill) || effect.hasTargetID(skill.id)){
				if(effect.isOccurrence()){
					return true;
				}
			}
		}

		return false;
	}


	public bool PossibleImmuneDamage(Skill skill){
		Effect effect = getPSEffect(Unit.Faction.Enemy, TriggerTime.UsingSkill, Type.Damage, TypeEffect.Immune);
		if(effect != null){
			if(effect.hasSkillType(skill) || effect.hasTargetID(skill.id)){
				if(!effect.isProb()){
					return true;
				}
			}
		}
		
		return false;
	}
		
	/// <summary>
	/// Unlike the checks above, this tries every enemy damage effect with rate Other. One whose
	/// first param is a heal usage and whose roll succeeds is enough.
	/// </summary>
	public bool isHealGiveDamage(Skill skill){
		if(property != null){
			for(int i = 0; i < property.Count; ++i){
				if(property[i].isRightEffect(Unit.Faction.Enemy, TriggerTime.UsingSkill, Type.Damage, TypeEffect.Other)){
					if(property[i].HealUsage() && property[i].isOccurrence()){
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	public bool PossibleHealGiveDamage(Skill skill){
		if(property != null){
			for(int i = 0; i < property.Count; ++i){
				if(property[i].isRightEffect(Unit.Faction.Enemy, TriggerTime.UsingSkill, Type.Damage, TypeEffect.Other)){
					if(property[i].HealUsage() && !property[i].isProb()){
						return true;
					}
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Only the TC language yields text; any other LanguageVer gives an empty description.
	/// </summary>
	public string BakeDetailedDesc(){		
		if(LanguageLoader.LanguageVer.Equals("TC")){
			return BakeDetailedDescTC();
		}else if(LanguageLoader.LanguageVer.Equals("JP")){
		
		}else if(LanguageLoader.LanguageVer.Equals("Eng")){

		}
		
		return string.Empty;
	}
	
	string BakeDetailedDescTC(){
		string returnStr = string.Empty;

		returnStr = Caption.Get("P_Skill_Info_Desc_" + id.ToString());
		
		return returnStr;
	}
}
