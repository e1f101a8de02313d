/*
 * Holds the licensing attributes of one product as plain read/write properties with no validation;
 * the string fields start as empty strings rather than null, and the iTunes/iOS time-limit check
 * flag starts switched on.
 */
using ToolsHelper.Enum;

namespace ToolsHelper.Entity
{
   public class LicenseInfoEntity
    {
        public ProductNameEnum ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        private ProductNameEnum _productName;
        public VerifyEnum VerifyMode
        {
            get { return _verifyMode; }
            set { _verifyMode = value; }
        }
        private VerifyEnum _verifyMode;

        public ProductTypeEnum ProductType
        {
            get { return _productType; }
            set { _productType = value; }
        }
        private ProductTypeEnum _productType;

        public ProductUsedTimeLimitEnum ProductUsedTimeLimit
        {
            get { return _productUsedTimeLimit; }
            set { _productUsedTimeLimit = value; }
        }
        private ProductUsedTimeLimitEnum _productUsedTimeLimit;


        public string MaximumiTunesVersion
        {
            get { return _maximumiTunesVersion; }
            set { _maximumiTunesVersion = value; }
        }
        /// <summary>
        /// Starts as an empty string, so reading MaximumiTunesVersion before it is set gives ""
        /// rather than null; MaximumIOSVersion and FinallyActivationTimeLimit follow the same rule.
        /// </summary>
        private string _maximumiTunesVersion ="";

        public string MaximumIOSVersion
        {
            get { return _maximumIOSVersion; }
            set { _maximumIOSVersion = value; }
        }
        private string _maximumIOSVersion = "";


        public int AllowActivateDeviceNum
        {
            get { return _allowActivateDeviceNum; }
            set { _allowActivateDeviceNum = value; }
        }
        /// <summary>
        /// No range is enforced, so zero or negative device counts are stored exactly as given.
        /// </summary>
        private int _allowActivateDeviceNum;

        public string FinallyActivationTimeLimit
        {
            get { return _finallyActivationTimeLimit; }
            set { _finallyActivationTimeLimit = value; }
        }
        /// <summary>
        /// Kept as text rather than a date, so no parsing or format check happens when it is
        /// assigned.
        /// </summary>
        private string _finallyActivationTimeLimit = "";


        public bool CheckiTunesIOSTimeLimit
        {
            get { return _checkiTunesIOSTimeLimit; }
            set { _checkiTunesIOSTimeLimit = value; }
        }
        /// <summary>
        /// Defaults to true, so a newly created entity has the check enabled until a caller clears
        /// it.
        /// </summary>
        private bool _checkiTunesIOSTimeLimit = true;
    }
}
