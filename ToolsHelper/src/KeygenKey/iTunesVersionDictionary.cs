/*
 * Maps a fixed set of version strings to two-digit codes held by one lazily created instance:
 * getInstence builds the object on its first call, the constructor fills the table, and later
 * calls reuse that object. Lookups work in both directions. Version to code is a direct key check,
 * and code to version is a linear scan. Each lookup returns null when nothing matches.
 */
using System.Collections.Generic;
using System;
using System.Security.Cryptography;

namespace ToolsHelper.KeygenKey
{
    public class iTunesVersionDictionary
    {
        private static iTunesVersionDictionary _instence = null;
        /// <summary>
        /// 保存对应的itunes版本号的 对应 注册码iTunes部分
        /// </summary>
        private Dictionary<string, string> iTunesVerDic = new Dictionary<string, string>();

        private iTunesVersionDictionary()
        {
            InitiTunesVerDic();
        }

        /// <summary>
        /// Only the first call constructs and fills the table; later calls return the stored field.
        /// </summary>
        public static iTunesVersionDictionary getInstence()
        {
            if (_instence == null)
            {
                _instence = new iTunesVersionDictionary();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a caller that changes it changes what
        /// every later lookup sees.
        /// </summary>
        public Dictionary<string, string> GetAlliTunesVer()
        {
            return iTunesVerDic;
        }


        public string GetiTunesVerSerialByKey(string iTunesVer)
        {
            string iTunesSerial = null;
            if (iTunesVerDic.ContainsKey(iTunesVer))
            {
                iTunesSerial = iTunesVerDic[iTunesVer];
            }
            return iTunesSerial;
        }

        public string GetiTunesVerByValue(string iTunesSerial)
        {
            string iTunesVer = null;
            foreach (KeyValuePair<string, string> kp in iTunesVerDic)
            {
                if (kp.Value.Equals(iTunesSerial))
                {
                    iTunesVer = kp.Key;
                    break;
                }
            }
            return iTunesVer;
        }
        /// <summary>
        /// 初始化iTunes版本号与注册码中iTunes部分的字典map
        /// </summary>
        private void InitiTunesVerDic()
        {
            // Add throws on a duplicate key, so each version string can appear only once; the
            // codes rise by one with each entry.
            iTunesVerDic.Add("10.5.0.142", "01");
            iTunesVerDic.Add("10.5.1.42", "02");
            iTunesVerDic.Add("10.5.3.3", "03");
            iTunesVerDic.Add("10.6.0.40", "04");
            iTunesVerDic.Add("10.6.1.7", "05");
            iTunesVerDic.Add("10.6.3.25", "06");
            iTunesVerDic.Add("10.7.0.21", "07");
            iTunesVerDic.Add("11.0.0.163", "08");           
        }
    }
}
