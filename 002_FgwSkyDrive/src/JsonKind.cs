namespace FgwSkyDrive
{
    /// <summary>
    /// SkyDrive の Json種別
    /// </summary>
    public static class JsonKind
    {
        /// <summary>Foldersの問い合わせ</summary>
        public const int JSON_FOLDERS = 0;
        /// <summary>Filesの問い合わせ</summary>
        public const int JSON_FILES = 1;
        /// <summary>Uploadの問い合わせ</summary>
        public const int JSON_UPLOAD = 2;
        /// <summary>Folderの取得</summary>
        public const int JSON_FOLDER = 3;
        /// <summary>Filesのダウンロード</summary>
        public const int JSON_FILE = 4;

        /// <summary>
        /// Kept apart from the 0 to 4 JSON request kinds so a binary response can never share a
        /// value with them.
        /// </summary>
        public const int JSON_BINARY = 99;
    }
}
