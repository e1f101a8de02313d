/*
 * Exception type passing a fixed message key and empty argument array to its base.
 */
namespace IPhoneConnector.Exceptions
{
    public class IPhoneNeedInputPasscodeException : BaseIPhoneConnectorException
    {
        public IPhoneNeedInputPasscodeException() : base("Message_Ex_NeedInputPasscode", new string[0]) { }
    }
}
