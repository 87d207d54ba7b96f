using UnityEngine;

// Claims today's login reward (LoginReward calendar): as it is, or doubled after an ad (CHIEF_DAILY is_adv),
// in the same normal / double box as the gold mine's.
public class LoginReceiveTypeBox : RewardGoldTypeBox
{
	public void InitLoginReceiveTypeBox()
	{
		InitRewardGoldTypeBox();
		// 1 asks the server for the doubled reward, 0 for the plain one.
		Doublefunc = () => WorldManager.GetPtr().SendChiefDailyPacket(1);
		Normalfunc = () => WorldManager.GetPtr().SendChiefDailyPacket(0);
	}
}
