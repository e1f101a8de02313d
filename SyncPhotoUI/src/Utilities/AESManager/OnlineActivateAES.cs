/*
 * AES helper for online activation, built from a CPU code.
 */
namespace SyncPhotoUI.Utilities.AESManager
{
    /// <summary>
    /// 在线激活接口中的AES加密类
    /// </summary>
    public class OnlineActivateAES : BaseAES
    {
        public static string AesKey = "";
        public OnlineActivateAES(string cpuCode)
            : base(cpuCode)
        {
            // The field is static, so the most recently built instance sets the key that all code
            // sees.
            AesKey = cpuCode;
        }
    }
}
