namespace SyncPhotoUI.ViewModel.PodObject
{
    /// <summary>
    /// Held by SendEmailViewModel for the mail being prepared; it carries no data of its own.
    /// </summary>
    public class SendEmailInfo
    {
    }
}
