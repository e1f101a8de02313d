/*
 * Switches the WPF interface language by reordering or loading XAML resource dictionaries and
 * setting the current thread's cultures. GetCultureSetting picks a culture name from the saved
 * setting, or else from the thread's UI culture, and passes it to UpdateCulture. UpdateCulture
 * moves the matching language and data template dictionaries to the end of the application's
 * merged dictionaries. SetCultureSetting saves the static Culture value, so Culture must be set
 * first. LoadProductLangResource loads new dictionaries by relative URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Threading;
using System.Globalization;

namespace SyncPhotoUI.Utilities
{
    /// <summary>
    /// 界面多语言支持
    /// </summary>
    public static class LanguageResManager
    {
        /// <summary>
        /// 区域信息设置
        /// </summary>
        private static String culture;

        /// <summary>
        /// 区域信息
        /// </summary>
        public static String Culture
        {
            get
            {
                return LanguageResManager.culture;
            }
            set
            {
                LanguageResManager.culture = value;
            }
        }
        
        /// <summary>
        /// 获取当前区域
        /// </summary>
        public static void GetCultureSetting()
        {
            // Cleared first so that a failed or empty read below falls back to the UI culture
            // instead of keeping an earlier value.
            LanguageResManager.Culture = string.Empty;
            try
            {
                LanguageResManager.Culture = Properties.Settings.Default.Culture.Trim();
            }
            catch (System.Exception)
            {

            }
            if (string.IsNullOrEmpty(LanguageResManager.Culture))
            {
                string cn = Thread.CurrentThread.CurrentUICulture.Name;

                // The match is by substring, so zh-TW also maps to zh-CN, while a bare neutral
                // name such as zh, which has no hyphen, falls through to en-US.
                if (cn.Contains("zh-"))
                {
                    LanguageResManager.Culture = "zh-CN";
                }
                else if (cn.Contains("ja-"))
                {
                    LanguageResManager.Culture = "ja-JP";
                }
                else
                {
                    LanguageResManager.Culture = "en-US";
                }
            }
            LanguageResManager.UpdateCulture(LanguageResManager.Culture);
        }

        /// <summary>
        /// 设置当前区域
        /// </summary>
        public static void SetCultureSetting()
        {
            try
            {
                // Saves whatever Culture holds, which is null if nothing has set it yet; save
                // errors are ignored.
                Properties.Settings.Default.Culture = LanguageResManager.Culture;
                Properties.Settings.Default.Save();
            }
            catch (System.Exception)
            { }
        }

        /// <summary>
        /// 更新区域信息
        /// </summary>
        /// <param name="cultureStr"></param>
        public static void UpdateCulture(string cultureStr)
        {
            // Snapshot taken before the switch methods remove and re-add entries, so both searches
            // see the original set.
            List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();

            foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
            {
                dictionaryList.Add(dictionary);
            }

            SwitchLangResource(cultureStr, dictionaryList);
            SwitchDataTempResource(cultureStr, dictionaryList);

            // Both calls throw for a name that is not a known culture, so cultureStr must be
            // valid.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(cultureStr);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureStr);
        }

        /// <summary>
        /// 资源替换
        /// </summary>
        /// <param name="cultureStr"></param>
        /// <param name="dictionaryList"></param>
        private static void SwitchLangResource(string cultureStr, List<ResourceDictionary> dictionaryList)
        {
            string requestedCulture = string.Format(@"Langs/Resource.{0}.xaml", cultureStr);
            // Only dictionaries already merged are searched; for ja-JP the path sought is
            // Langs/Resource.ja-JP.xaml, matched as a substring of the source.
            var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Contains(requestedCulture));
            if (resourceDictionary == null)
            {
                requestedCulture = @"Langs/Resource.xaml";
                resourceDictionary = dictionaryList.FirstOrDefault(
                d => d.Source.OriginalString.Contains(requestedCulture));
            }
            if (resourceDictionary != null)
            {
                // Removing and re-adding moves the dictionary to the end of the merged list, where
                // WPF resolves duplicate keys first, so its strings take precedence; if neither
                // name is found nothing changes.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        /// <summary>
        /// 产品语言资源加载
        /// </summary>
        /// <param name="ProductName"></param>
        public static void LoadProductLangResource(string ProductName)
        {
            string cultureStr = "";
            string requestedCulture = "";
            string cn = Thread.CurrentThread.CurrentUICulture.Name;
            // Chinese and Japanese UI cultures load the base dictionary and then the culture one;
            // every other culture gets only the base dictionary.
            if (cn.Contains("zh-") || cn.Contains("ja-"))
            {
                if (cn.Contains("zh-"))
                    cultureStr = "zh-CN";
                else
                    cultureStr = "ja-JP";

                requestedCulture = @"Langs/Resource.xaml";

                AddResourceToCollection(requestedCulture);

                // Index 1 makes the path depend on the culture alone, e.g.
                // Langs/Resource.zh-CN.xaml; added after the base dictionary, its keys override
                // the base.
                requestedCulture = string.Format(@"Langs/Resource.{1}.xaml", ProductName, cultureStr);
            }
            else
            {
                cultureStr = "en-US";

                requestedCulture = @"Langs/Resource.xaml";
            }

            AddResourceToCollection(requestedCulture);
        }

        /// <summary>
        /// 移除原有资源并且添加指定资源
        /// </summary>
        /// <param name="requestedCulture"></param>
        private static void AddResourceToCollection(string requestedCulture)
        {
            var dictionarys=Application.Current.Resources.MergedDictionaries;
            // Only the first dictionary whose source contains the path is removed, so repeated
            // calls replace that entry rather than stacking copies.
            var rs=dictionarys.FirstOrDefault(d => d.Source.OriginalString.Contains(requestedCulture));
            if (rs != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(rs);
            }

            ResourceDictionary rd = new ResourceDictionary();
            // For Langs/Resource.xaml this gives /Resources/Langs/Resource.xaml; setting Source
            // loads the XAML at once, so a missing file throws here.
            string sourcePath = string.Format(@"/Resources/{0}", requestedCulture);
            Uri source = new Uri(sourcePath, UriKind.Relative);
            rd.Source = source;

            Application.Current.Resources.MergedDictionaries.Add(rd);
        }

        /// <summary>
        /// 模板更新
        /// </summary>
        /// <param name="cultureStr"></param>
        /// <param name="dictionaryList"></param>
        private static void SwitchDataTempResource(string cultureStr, List<ResourceDictionary> dictionaryList)
        {
            // Same lookup and reordering as SwitchLangResource, e.g.
            // Langs/CommonDataTemplates.en-US.xaml with Langs/CommonDataTemplates.xaml as
            // fallback.
            string requestedCulture = string.Format(@"Langs/CommonDataTemplates.{0}.xaml", cultureStr);
            var resourceDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString.Contains(requestedCulture));
            if (resourceDictionary == null)
            {
                requestedCulture = @"Langs/CommonDataTemplates.xaml";
                resourceDictionary = dictionaryList.FirstOrDefault(
                d => d.Source.OriginalString.Contains(requestedCulture));
            }
            if (resourceDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        /// <summary>
        /// 获取指定资源
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public static string GetResourceValue(string ResourceName)
        {
            string resourceContent = "";
            try
            {
                // FindResource throws for an unknown key, which the catch turns into an empty
                // string; a resource that is not a string comes back as its ToString text.
                resourceContent = Application.Current.FindResource(ResourceName).ToString();
            }
            catch { }
            return resourceContent;
        }
    }
}
