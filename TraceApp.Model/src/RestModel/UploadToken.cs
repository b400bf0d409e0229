namespace TraceApp.Model
{
    /// <summary>
    /// Reply of picture_storage: the URL of the blob container, with its access signature.
    /// </summary>
    public class UploadToken
    {
        public string Url { get; set; }
    }
}
