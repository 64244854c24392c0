public class CompletionReward
{
	// 0 item, 1 skill, 2 unit, 3 gold, 4 gem (see UIBattleRewardObject.SetupData)
	public int type;
	public int value;
	public int amount;
}
