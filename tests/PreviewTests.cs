using System.Linq;
using UnityEngine;
using Xunit;

public class PreviewTests
{
	// the preview scene, loaded as the start loads it once the update check has set up the game's tables
	static PreviewMode Open(Play p)
	{
		p.Do("load 0");
		Assert.True(p.Until(() => ClientData.instance.clientInfo != null && p.Find<InitMode>().TouchObject.activeSelf, 30), string.Join("\n", p.Errors));
		p.Do("load Preview");
		p.Wait(0.5f);
		return PreviewMode.instance;
	}

	[Fact]
	public void TypedIdShowsThatUnitsModel()
	{
		using (Play p = new Play())
		{
			ModelRoot root = Open(p).SceneRoot;
			// the viewer opens on model 2000
			Assert.True(root.UnitModel != null);
			Assert.Equal("2000(Clone)", root.UnitModel.name);
			p.Do("type InputID 2001");
			p.Do("call ChangeUnitPanel.ChangeUnit");
			Assert.Equal("2001(Clone)", root.UnitModel.name);
			Assert.True(root.UnitModel.animation.IsPlaying("Idle"));
			// the heroes are the customisable models, shown with their hair and face styles
			p.Do("type InputID 0");
			p.Do("call ChangeUnitPanel.ChangeUnit");
			Assert.False(root.UnitModel.activeSelf);
			Assert.True(root.myUnit.gameObject.activeSelf);
			Assert.Equal("03", root.HairIDLabel.text);
			p.Do("call ModelRoot.ChangeHairStyle");
			Assert.Equal("04", root.HairIDLabel.text);
			p.NoErrors();
		}
	}

	[Fact]
	public void SkillCardPlaysItsSkillOnTheModel()
	{
		using (Play p = new Play())
		{
			PreviewMode pm = Open(p);
			// the model list holds the unit model files: Next steps to its head, Last wraps to its end
			p.Do("call ChangeUnitPanel.ChangeU_Next");
			Assert.Equal(pm.unitList[0], pm.SceneRoot.UnitID);
			p.Do("call ChangeUnitPanel.ChangeU_Last");
			Assert.Equal(pm.unitList.Last() + "(Clone)", pm.SceneRoot.UnitModel.name);
			SkillPreviewPanel panel = p.Find<SkillPreviewPanel>();
			p.Do("call SkillPreviewPanel.OpenSkillList");
			p.Wait(0.5f);
			Assert.Equal(new Vector3(0, 200, 0), panel.SkillUI.transform.localPosition);
			// skill 2's card: its attack animation, then its hit effect where the skill lands
			MP_SkillCard card = panel.skillList.First(c => c.skillID == 2);
			Assert.Equal(Caption.Get("Skill_2"), card.skillName.text);
			card.UseSkill();
			GameObject model = pm.SceneRoot.UnitModel;
			Assert.True(model.animation.IsPlaying("Atk_1"));
			p.Wait(0.6f);
			GameObject hit = Host.AllObjects.FirstOrDefault(o => o.name == "hit_1(Clone)");
			Assert.NotNull(hit);
			Assert.Equal(pm.SkillPositon.transform.position, hit.transform.position);
			// 0.9 s after the skill the model stands idle again
			p.Wait(0.4f);
			Assert.True(model.animation.IsPlaying("Idle"));
			p.NoErrors();
		}
	}
}
