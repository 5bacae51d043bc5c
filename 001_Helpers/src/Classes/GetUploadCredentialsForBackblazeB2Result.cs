/*
 * Result of requesting Backblaze B2 upload credentials: success flags plus the bucket id, download
 * and upload URLs and authorization token.
 */
using log4net;

namespace Helpers.Classes
{
    public class GetUploadCredentialsForBackblazeB2Result
    {
        public bool HasAPICallSucceeded { get; set; }

        public bool IsSuccess { get; set; }

        public string BucketId { get; set; }

        public string DownloadUrl { get; set; }

        public string UploadUrl { get; set; }

        public string AuthorizationToken { get; set; }

    }
}
