/*
 * Resolves the image path for the startup screen, page icon or window icon of the product that the
 * shared SoftwareInfo reports. A single lazily created instance dispatches on the requested
 * LoadImg kind. A product-to-file-name chain then fills a path template. The startup image comes
 * back as a relative path, while both icon kinds come back as WPF pack URIs.
 */
using ToolsHelper.RegisterInfo;
namespace ToolsHelper.AppLoadImg
{
    public class StartImg
    {
        private static StartImg _instence;
        private StartImg()
        {

        }

        /// <summary>
        /// Creates the instance on the first call and returns that same one afterwards; the private
        /// constructor leaves this as the only way to obtain it.
        /// </summary>
        public static StartImg getInstence()
        {
            if (null == _instence)
            {
            
                _instence = new StartImg();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// 得到启动位图
        /// </summary>
        /// <param name="LoadName">动图类型</param>
        /// <returns>绝对路径</returns>
        public string GetLoadImg(LoadImg LoadName)
        {
            // The product is read on each call, so the returned path follows whatever AppName
            // SoftwareInfo holds at that moment. Any LoadImg value other than StartImg and IconImg
            // falls through to the window icon.
            AppNameEnum AppName = SoftwareInfo.getInstence().ProgramBaseInfo.AppName;
            if (LoadImg.StartImg == LoadName)
            {
                return GetStartImg(AppName);
            }
            else if (LoadImg.IconImg == LoadName)
            {
                return GetPageIcon(AppName);
            }
            else
            {
                return GetWinIcon(AppName);
            }
        }

        #region 获取启动相对路径
        private string GetStartImg(AppNameEnum AppName)
        {
            // This is a relative path with no pack scheme, unlike the two icon templates below.
            // AnyTrans_GOTD reuses the AnyTrans image, and every product not listed gets
            // PodTrans_pro.png.
            string _SourceStartPath = "Resource/loading/StartImg/{0}";
            string _StartImgPath = "";
            if (AppNameEnum.AnyTrans == AppName || AppNameEnum.AnyTrans_GOTD == AppName)
            {
                _StartImgPath = string.Format(_SourceStartPath, "AnyTrans.png");
            }
            else if (AppNameEnum.PhoneBrowse == AppName)
            {
                _StartImgPath = string.Format(_SourceStartPath, "PhoneBrowse.png");
            }
            else if (AppNameEnum.PhoneTrans == AppName)
            {
                _StartImgPath = string.Format(_SourceStartPath, "PhoneTrans.png");
            }
            else if (AppNameEnum.PodTrans == AppName)
            {
                _StartImgPath = string.Format(_SourceStartPath, "PodTrans.png");
            }
            else
            {
                _StartImgPath = string.Format(_SourceStartPath, "PodTrans_pro.png");
            }
            return _StartImgPath;
        }

        private string GetPageIcon(AppNameEnum AppName)
        {
            string _SourceIconPath = "pack://application:,,,/Resource/loading/IconImg/{0}";
            return GetImagePath(AppName, _SourceIconPath);
        }

        private string GetWinIcon(AppNameEnum AppName)
        {
            string _SourceIconPath = "pack://application:,,,/Resource/FrameImg/WinIcon/{0}";
            return GetImagePath(AppName, _SourceIconPath);
        }

        private static string GetImagePath(AppNameEnum AppName, string SourceIconPath)
        {
            string _IconPath = "";
            if (AppNameEnum.AnyTrans == AppName || AppNameEnum.AnyTrans_GOTD == AppName)
            {
                _IconPath = string.Format(SourceIconPath, "AnyTrans.png");
            }
            else if (AppNameEnum.PhoneBrowse == AppName)
            {
                _IconPath = string.Format(SourceIconPath, "PhoneBrowse.png");
            }
            else if (AppNameEnum.PhoneTrans == AppName)
            {
                _IconPath = string.Format(SourceIconPath, "PhoneTrans.png");
            }
            else if (AppNameEnum.PodTrans == AppName)
            {
                _IconPath = string.Format(SourceIconPath, "PodTrans.png");
            }
            else
            {
                _IconPath = string.Format(SourceIconPath, "PodTrans_pro.png");
            }
            return _IconPath;
        }
        #endregion
    }
}
