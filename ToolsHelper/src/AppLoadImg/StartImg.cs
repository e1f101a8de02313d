using ToolsHelper.RegisterInfo;
namespace ToolsHelper.AppLoadImg
{
    public class StartImg
    {
        private static StartImg _instence;
        private StartImg()
        {

        }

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
            AppNameEnum AppType = SoftwareInfo.getInstence().ProgramBaseInfo.AppName;
            if (LoadImg.StartImg == LoadName)
            {
                return GetStartImg(AppType);
            }
            else if (LoadImg.IconImg == LoadName)
            {
                return GetPageIcon(AppType);
            }
            else
            {
                return GetWinIcon(AppType);
            }
        }

        #region 获取启动相对路径
        private string GetStartImg(AppNameEnum AppType)
        {
            string _SourceStartPath = "Resource/loading/StartImg/{0}";
            string _StartImgPath = "";
            if (AppNameEnum.AnyTrans == AppType || AppNameEnum.AnyTrans_GOTD == AppType)
            {
                _StartImgPath = string.Format(_SourceStartPath, "AnyTrans.png");
            }
            else if (AppNameEnum.PhoneBrowse == AppType)
            {
                _StartImgPath = string.Format(_SourceStartPath, "PhoneBrowse.png");
            }
            else if (AppNameEnum.PhoneTrans == AppType)
            {
                _StartImgPath = string.Format(_SourceStartPath, "PhoneTrans.png");
            }
            else if (AppNameEnum.PodTrans == AppType)
            {
                _StartImgPath = string.Format(_SourceStartPath, "PodTrans.png");
            }
            else
            {
                _StartImgPath = string.Format(_SourceStartPath, "PodTrans_pro.png");
            }
            return _StartImgPath;
        }

        private string GetPageIcon(AppNameEnum AppType)
        {
            string _SourceStartPath = "pack://application:,,,/Resource/loading/IconImg/{0}";
            string _StartImgPath = GetImagePath(AppType, _SourceStartPath);
            return _StartImgPath;
        }

        private string GetWinIcon(AppNameEnum AppType)
        {
            string _SourceStartPath = "pack://application:,,,/Resource/FrameImg/WinIcon/{0}";
            string _StartImgPath = GetImagePath(AppType, _SourceStartPath);
            return _StartImgPath;
        }

        private static string GetImagePath(AppNameEnum AppType, string SourceIconPath)
        {
            string _StartImgPath = "";
            if (AppNameEnum.AnyTrans == AppType || AppNameEnum.AnyTrans_GOTD == AppType)
            {
                _StartImgPath = string.Format(SourceIconPath, "AnyTrans.png");
            }
            else if (AppNameEnum.PhoneBrowse == AppType)
            {
                _StartImgPath = string.Format(SourceIconPath, "PhoneBrowse.png");
            }
            else if (AppNameEnum.PhoneTrans == AppType)
            {
                _StartImgPath = string.Format(SourceIconPath, "PhoneTrans.png");
            }
            else if (AppNameEnum.PodTrans == AppType)
            {
                _StartImgPath = string.Format(SourceIconPath, "PodTrans.png");
            }
            else
            {
                _StartImgPath = string.Format(SourceIconPath, "PodTrans_pro.png");
            }
            return _StartImgPath;
        }
        #endregion
    }
}
