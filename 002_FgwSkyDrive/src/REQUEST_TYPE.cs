namespace FgwSkyDrive
{
    /// <summary>
    /// SDUploader のリクエスト種別。値は SDLib.deserializeJsonData が読み分ける JsonKind の種別
    /// </summary>
    public enum REQUEST_TYPE
    {
        GET_FOLDERS_FILES = JsonKind.JSON_FOLDERS,
        GET_FILES = JsonKind.JSON_FILES,
        UPLOAD_FILE = JsonKind.JSON_UPLOAD,
        MAKE_FOLDER = JsonKind.JSON_FOLDER,
        RENAME_FILE = JsonKind.JSON_FILE,
    }
}
