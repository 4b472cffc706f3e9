namespace FacebookUploader.Common
{
    /// <summary>
    /// 写真の公開範囲。名前がそのまま privacy の value として送られる
    /// </summary>
    public enum PrivacySetting
    {
        EVERYONE,
        FRIENDS_OF_FRIENDS,
        ALL_FRIENDS,
        SELF,
        CUSTOM,
    }
}
