// 替身（stand-in）：游戏的 UserInfo（本机用户信息）。不是真品，只有本插件调用到的成员。
public class UserInfo
{
    public string Name = "";

    public static UserInfo GetLocalUser()
    {
        return new UserInfo { Name = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerName() : "" };
    }
}
