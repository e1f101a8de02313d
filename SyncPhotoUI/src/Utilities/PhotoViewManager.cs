/*
 * Process-wide cache of UI objects for the photo area, reached through the lazily created
 * CreateInstence singleton. It holds the photo-frame view model, one album view, per-album photos
 * views keyed by an integer album key, and a cover bitmap. Callers add and remove per-album views
 * by key, and CleanContent drops every cached reference and forces a collection so the views can
 * be freed.
 */
using System;
using System.Collections.Generic;
using SyncPhotoUI.View;
using SyncPhotoUI.ViewModel;
using SyncPhotoUI.ViewModel.Window;
using System.Windows;
using System.Windows.Media.Imaging;
using SyncPhotoUI.View.Window;
using SyncPhotoUI.ViewModel.Dialog;
using System.Windows.Controls.Primitives;

namespace SyncPhotoUI.Utilities
{
    /// <summary>
    /// 管理图片视图，实现使用过的界面进行缓存
    /// </summary>
    public class PhotoViewManager
    {
        public BitmapImage CoverBitmapImg
        {
            get
            {
                return this._coverBitmapImg;
            }
            set
            {
                this._coverBitmapImg = value;
            }
        }

        private BitmapImage _coverBitmapImg = null;

        // 单例模式保证在内存中只有一份实体对象
        private static PhotoViewManager _instence = null;

        /// <summary>
        /// 单例类对象只有一份，不存在多线程同时访问这个方法的情况，没有必要加锁
        /// </summary>
        /// <returns>PhotoViewManager instence</returns>
        public static PhotoViewManager CreateInstence()
        {
            if (null == PhotoViewManager._instence)
            {
                PhotoViewManager._instence = new PhotoViewManager();
                return PhotoViewManager._instence;
            }
            else
            {
                return PhotoViewManager._instence;
            }
        }

        private PhotoFrameViewModel _photoFrameVM = null;
        public PhotoFrameViewModel PhotoFrameVM
        {
            get { return _photoFrameVM; }
            set { _photoFrameVM = value; }
        }

        private AlbumView _albumView = null;
        /// <summary>
        ///获取或设置想簿界面缓存对象
        /// </summary>
        public AlbumView AlbumView
        {
            get { return _albumView; }
            set { _albumView = value; }
        }

        private Dictionary<int, PhotosView> _photosDictionary = new Dictionary<int, PhotosView>();
        /// <summary>
        /// 获取或设置相簿对应的相簿内图片界面缓存
        /// </summary>
        public Dictionary<int, PhotosView> PhotosDictionary
        {
            get
            {
                return _photosDictionary;
            }
            set { _photosDictionary = value; }
        }

        /// <summary>
        /// 清楚内容类容所有信息缓存对象
        /// </summary>
        public void CleanContent()
        {
            PhotoFrameVM = null;
            AlbumView = null;
            // Clear keeps the same dictionary instance, so any reference obtained earlier through
            // PhotosDictionary sees the emptied cache.
            PhotosDictionary.Clear();
            if (CoverBitmapImg != null)
            {
                CoverBitmapImg = null;
            }
            // The forced collection can reclaim the views only if no other code still references
            // them.
            GC.Collect();
        }

        /// <summary>
        /// 移除相片图片界面缓存对象
        /// </summary>
        /// <param name="AlbumKey">相簿唯一标识</param>
        public void RemovePhotosView(int AlbumKey)
        {
            // Key 0 is never removed, and a key that is not cached is ignored.
            if (PhotosDictionary != null && AlbumKey != 0)
            {
                if (PhotosDictionary.ContainsKey(AlbumKey))
                {
                    PhotosDictionary.Remove(AlbumKey);
                }
            }
        }

        /// <summary>
        /// 添加相簿与相簿内图片页面关联
        /// </summary>
        /// <param name="AlbumKey">相簿唯一标识</param>
        /// <param name="photoControl">相簿内图片页面</param>
        public void AddAlbumAndPhotos(int AlbumKey, PhotosView photoControl)
        {
            // Dictionary.Add throws when the key is already cached, so replacing an album's view
            // needs RemovePhotosView first.
            this.PhotosDictionary.Add(AlbumKey, photoControl);
        }

        public void CreateDefaultImage()
        {
            // Loads default.png from the application's packed resources and replaces any current
            // cover.
            CoverBitmapImg = new BitmapImage(new Uri(@"pack://application:,,,/Resources/Image/default.png"));
        }
    }
}
