/*
 * Assigns fixed integer codes to named message kinds, grouped in numbered bands: login at 1, file
 * and page changes from 10, cloud-file actions from 21, log retrieval at 70, session events from
 * 91 and custom exchanges from 1000. Every value is explicit, so new members placed in a gap leave
 * existing codes unchanged.
 */
namespace Com.Zenvelin.SQLite.Model
{
    public enum MqttType
    {
        /// <summary>
        /// 0 is the default of any unset MqttType variable, so it lands on None.
        /// </summary>
        None = 0,
        ScreenLogin = 1,
        

        FileListChanged = 10,
        Page = 11,
        Shape = 12,
        CreateFile = 13,
        DeleteFile = 14,
        RenameFile = 15,
        FileAttr = 16,

        ClientAnswer = 19,
        Operator = 20,

        UploadCloudFile = 21,
        CreateClouddFile = 22,
        DeleteCloudFile = 23,
        RenameCloudFile = 24,
        MoveCloudFile = 25,


        GetLog = 70,

        UserLogin = 91,
        UserLogout = 92,
        MqClientLogin = 93,
        MqClientLogout = 94,
        UserKicked = 95,
        TokenInvalid = 96,
        UserAnotherLogin = 97,
        ClientAnotherLogin = 98,

        CurstomType = 1000,
        InfoRequesedFromApp = 1001,
        InfoResponseFromScreen = 1002,
        AfterClass = 1003,
        PPTStartPlay2App = 1004,
        PPTStopPlay2App = 1005,


        PPTCommand = 2003
    }
}
