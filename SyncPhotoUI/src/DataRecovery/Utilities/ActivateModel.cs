/*
 * Holds a set of integer selection indexes and one date value for an activation settings form,
 * with no logic beyond plain get and set. Each property reads or writes its own backing field
 * directly, so nothing is range checked and any int, negative values included, is stored as given.
 * All indexes start at 0, and the date starts at default(DateTime), which is DateTime.MinValue,
 * until a caller assigns it.
 */
using System;

namespace DataRecovery.Utilities
{
    /// <summary>
    /// Activate Model
    /// </summary>
    public class ActivateModel
    {
        #region Variables
        //激活方式
        private int _activiateIndex = 0;

        //授权数
        private int _licenseIndex = 0;

        //授权数量
        private int _quotaIndex = 0;

        //授权期限
        private int _durationIndex = 0;

        //授权限制
        private int _limitationIndex = 0;

        //一年期
        private int _versionIndex = 0;

        //两年期
        private int _versionIndex1 = 0;

        //永久授权
        private int _versionIndex2 = 0;

        //快速启动版
        private int _versionIndex3 = 0;

        //时间控件
        private DateTime _dateTimePicker;
        #endregion

        #region Properties
        /// <summary>
        /// Like every index property here, this reads and writes the field with no validation and
        /// no change notification.
        /// </summary>
        public int ActiviateIndex
        {
            get { return _activiateIndex; }
            set { _activiateIndex = value; }
        }

        public int LicenseIndex
        {
            get { return _licenseIndex; }
            set { _licenseIndex = value; }
        }

        public int QuotaIndex
        {
            get { return _quotaIndex; }
            set { _quotaIndex = value; }
        }

        public int DurationIndex
        {
            get { return _durationIndex; }
            set { _durationIndex = value; }
        }

        public int LimitationIndex
        {
            get { return _limitationIndex; }
            set { _limitationIndex = value; }
        }

        public int VersionIndex
        {
            get { return _versionIndex; }
            set { _versionIndex = value; }
        }

        public int VersionIndex1
        {
            get { return _versionIndex1; }
            set { _versionIndex1 = value; }
        }

        public int VersionIndex2
        {
            get { return _versionIndex2; }
            set { _versionIndex2 = value; }
        }

        public int VersionIndex3
        {
            get { return _versionIndex3; }
            set { _versionIndex3 = value; }
        }

        /// <summary>
        /// Returns DateTime.MinValue until set; the setter stores the value as given, Kind
        /// included.
        /// </summary>
        public DateTime DateTimePicker
        {
            get { return _dateTimePicker; }
            set { _dateTimePicker = value; }
        }
        #endregion
    }
}
