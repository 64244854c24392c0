// Unit background stories, kept in the captions as story_[unit id].
public class Story {

	private static Story instance;

	public static Story Instance {
		get {
			if(instance == null) {
				instance = new Story();
			}
			return instance;
		}
	}

	public string getUnitStory(int unitID) {
		return LanguageLoader.GetInstance().GetCaption("story_" + unitID);
	}
}
