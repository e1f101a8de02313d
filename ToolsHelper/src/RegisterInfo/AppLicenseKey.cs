/*
 * Builds the in-memory table of accepted serial numbers, keyed first by product name and then by
 * program type, with each type holding a list of keys.
 */
using System.Collections.Generic;
namespace ToolsHelper.RegisterInfo
{
    public class AppLicenseKey
    {
        private static Dictionary<string, Dictionary<string, List<string>>> _serialNumberDic;       
        /// <summary>
        /// Rebuilds the table from scratch on every call and overwrites the static field, so each
        /// caller gets a new instance. Each of the three products maps Charge to three keys and
        /// maps Gifts and Giveaway to one key each.
        /// </summary>
        public static Dictionary<string, Dictionary<string, List<string>>> GetAppLicenseKey()
        {
            _serialNumberDic = new Dictionary<string, Dictionary<string, List<string>>>();
            _serialNumberDic.Add(AppNameEnum.PodTrans.ToString(), CreateDictionary(new string[] { ProgramType.Charge.ToString(), ProgramType.Gifts.ToString(), ProgramType.Giveaway.ToString() }, new string[][] { new string[] { "PODTRANS-CHARGE-KEY-1", "PODTRANS-CHARGE-KEY-2", "PODTRANS-CHARGE-KEY-3" }, new string[] { "PODTRANS-GIFTS-KEY-1" }, new string[] { "PODTRANS-GIVEAWAY-KEY-1" } }));
            _serialNumberDic.Add(AppNameEnum.PhoneTrans.ToString(), CreateDictionary(new string[] { ProgramType.Charge.ToString(), ProgramType.Gifts.ToString(), ProgramType.Giveaway.ToString() }, new string[][] { new string[] { "PHONETRANS-CHARGE-KEY-1", "PHONETRANS-CHARGE-KEY-2", "PHONETRANS-CHARGE-KEY-3" }, new string[] { "PHONETRANS-GIFTS-KEY-1" }, new string[] { "PHONETRANS-GIVEAWAY-KEY-1" } }));
            _serialNumberDic.Add(AppNameEnum.AnyTrans.ToString(), CreateDictionary(new string[] { ProgramType.Charge.ToString(), ProgramType.Gifts.ToString(), ProgramType.Giveaway.ToString() }, new string[][] { new string[] { "ANYTRANS-CHARGE-KEY-1", "ANYTRANS-CHARGE-KEY-2", "ANYTRANS-CHARGE-KEY-3" }, new string[] { "ANYTRANS-GIFTS-KEY-1" }, new string[] { "ANYTRANS-GIVEAWAY-KEY-1" } }));
            return _serialNumberDic;
        }
        /// <summary>
        /// Pairs key[i] with a copy of value[i], so value needs at least key.Length rows, and a
        /// repeated key makes Dictionary.Add throw. Example: keys {Charge, Gifts} with rows
        /// {{A,B},{C}} give Charge→[A,B] and Gifts→[C].
        /// </summary>
        private static Dictionary<string, List<string>> CreateDictionary(string[] key, string[][] value)
        {
            Dictionary<string, List<string>> _SerDic = new Dictionary<string, List<string>>();
            List<string> lstSer = null;
            for (int i = 0; i < key.Length; i++)
            {
                lstSer = new List<string>();
                foreach (string ser in value[i])
                {
                    lstSer.Add(ser);
                }
                _SerDic.Add(key[i],lstSer);
            
            }
            return _SerDic;
        }
    }
}
