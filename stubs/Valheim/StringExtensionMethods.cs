// 替身（stand-in）：游戏的 StringExtensionMethods。不是真品，只有本插件调用到的成员。
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            // Hashes here differ from the game's, so they won't match hashes the game stores.
            int hash = (int)2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash;
        }
    }
}
