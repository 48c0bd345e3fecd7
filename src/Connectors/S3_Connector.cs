/*
 * Wraps one static Amazon S3 client for a fixed bucket and offers listing, downloading, uploading
 * and deleting objects by key. Init builds the client and must run before any other method. Each
 * method calls through s3Client, which stays null until Init sets it.
 */
using Amazon;
using Amazon.Runtime;
using Amazon.S3.Model;
using Amazon.S3;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace GardaNia.Connectors
{
    class S3_Connector
    {
        private static readonly string bucketName = "cdn.example";
        private static readonly RegionEndpoint bucketRegion = RegionEndpoint.EUCentral1;
        private static readonly string accessKey = "YOUR_ACCESS_KEY";
        private static readonly string secretKey = "YOUR_SECRET_KEY";

        /// <summary>
        /// Replaced by a new client each time Init runs.
        /// </summary>
        private static IAmazonS3? s3Client;

        public static void Init()
        {
            AWSCredentials credentials = new BasicAWSCredentials(accessKey, secretKey);
            var config = new AmazonS3Config { RegionEndpoint = bucketRegion };

            // GARDANIA_S3_URL points the client at another S3 server, such as a stand-in.
            var serviceURL = Environment.GetEnvironmentVariable("GARDANIA_S3_URL");
            // Without the variable, the client uses the AWS endpoint for bucketRegion.
            // ForcePathStyle puts the bucket name in the URL path instead of the host name.
            if (serviceURL != null)
            {
                config.ServiceURL = serviceURL;
                config.ForcePathStyle = true;
            }

            s3Client = new AmazonS3Client(credentials, config);
        }

        /// <summary>
        /// Returns the objects whose key starts with directory. With the default empty prefix, the
        /// prefix filter matches every key in the bucket. A listing page holds at most 1000 keys, so
        /// the pages are read until the last one.
        /// </summary>
        public static async Task<List<S3Object>> Get_Objects(string directory = "")
        {
            var request = new ListObjectsV2Request
            {
                BucketName = bucketName,
                Prefix = directory
            };

            var objects = new List<S3Object>();
            ListObjectsV2Response response;
            do
            {
                response = await s3Client.ListObjectsV2Async(request);
                objects.AddRange(response.S3Objects);
                // Each page's token asks for the next page. The loop stops once a response is no
                // longer truncated.
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated);
            return objects;
        }

        public static async Task Download_Object(string key, string filePath)
        {
            var request = new GetObjectRequest
            {
                BucketName = bucketName,
                Key = key
            };

            using (var response = await s3Client.GetObjectAsync(request))
            {
                // The false argument means an existing file at filePath is overwritten rather than
                // appended to.
                await response.WriteResponseStreamToFileAsync(filePath, false, default);
            }
        }

        public static async Task<PutObjectResponse> Upload_Object(string key, string filePath)
        {

            var putRequest = new PutObjectRequest
            {
                BucketName = bucketName,
                Key = key,
                FilePath = filePath
            };

            // The SDK reads the upload body from the file at filePath.
            return await s3Client.PutObjectAsync(putRequest);
        }

        public static async Task<DeleteObjectsResponse> Delete_Object(List<string> keys)
        {
            var deleteRequest = new DeleteObjectsRequest
            {
                BucketName = bucketName
            };

            List<KeyVersion> keyVersions = new List<KeyVersion>();

            foreach (var key in keys) keyVersions.Add(new KeyVersion { Key = key });

            deleteRequest.Objects.AddRange(keyVersions);

            // All keys go into one request, and S3 accepts at most 1000 keys per DeleteObjects
            // call. Failures for single keys are reported in the response rather than thrown.
            return await s3Client.DeleteObjectsAsync(deleteRequest);
        }
    }
}
