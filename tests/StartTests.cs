/*
 * Starts the game from scene 0 and expects the client info with server version 1.0.0, the touch
 * prompt and no logged errors.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void LogoLeadsToTheUpdateCheckAndTheTouchPrompt()
	{
		using (Play p = new Play())
		{
			p.Do("load 0");
			Assert.True(p.Until(() => ClientData.instance.clientInfo != null && p.Find<InitMode>().TouchObject.activeSelf, 30));
			Assert.Equal("1.0.0", ClientData.instance.clientInfo.game_server_version);
			p.NoErrors();
		}
	}
}
