/*
 * Shape of the remote package descriptor read by the downloader.
 */
namespace Update
{
    public class PackageModel
    {
        public string Version { get; set; }

        public bool IsForce { get; set; }

        public string Url { get; set; }
    }
}
