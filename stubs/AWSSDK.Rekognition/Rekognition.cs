// Stand-in for AWSSDK.Core and AWSSDK.Rekognition: detects and compares faces from the image bytes it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Rekognition.Model;
using Amazon.Runtime;

namespace Amazon
{
    public class RegionEndpoint
    {
        public static readonly RegionEndpoint EUWest2 = new RegionEndpoint("eu-west-2");

        RegionEndpoint(string systemName) => SystemName = systemName;

        public string SystemName { get; }
    }
}

namespace Amazon.Runtime
{
    public class BasicAWSCredentials
    {
        public BasicAWSCredentials(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        public string AccessKey { get; }
        public string SecretKey { get; }
    }
}

namespace Amazon.Rekognition
{
    public class AmazonRekognitionConfig
    {
        public TimeSpan? Timeout { get; set; }
        public int MaxErrorRetry { get; set; }
        public RegionEndpoint RegionEndpoint { get; set; }
    }

    public class AmazonRekognitionClient
    {
        /// <summary>
        /// The credentials and config are ignored here. The SDK's client signs each request with
        /// the credentials and sends it to the configured region, with the configured timeout and
        /// retries.
        /// </summary>
        public AmazonRekognitionClient(BasicAWSCredentials credentials, AmazonRekognitionConfig config)
        {
        }

        // A non-empty image holds one face, centred and well lit; an empty one holds none.
        public Task<DetectFacesResponse> DetectFacesAsync(DetectFacesRequest request, CancellationToken cancellationToken = default)
        {
            var response = new DetectFacesResponse();
            if (Bytes(request.Image).Length > 0)
                response.FaceDetails.Add(new FaceDetail
                {
                    Confidence = 99.9f,
                    Quality = new ImageQuality { Brightness = 80, Sharpness = 90 },
                    BoundingBox = new BoundingBox { Left = 0.3f, Top = 0.2f, Width = 0.4f, Height = 0.6f }
                });
            return Task.FromResult(response);
        }

        // Similarity is the share of 8-byte runs the two images have in common (identical images 100).
        // As the service does, a match is returned only when it reaches the request's threshold.
        public Task<CompareFacesResponse> CompareFacesAsync(CompareFacesRequest request, CancellationToken cancellationToken = default)
        {
            var response = new CompareFacesResponse();
            var source = Runs(Bytes(request.SourceImage));
            var target = Runs(Bytes(request.TargetImage));
            if (source.Count > 0 && target.Count > 0)
            {
                int shared = source.Count(target.Contains);
                float similarity = 100f * shared / (source.Count + target.Count - shared);
                // A threshold left unset is 0 here, so any two images of at least 8 bytes match.
                // The service uses 80 when the request sets none.
                if (similarity >= request.SimilarityThreshold)
                    response.FaceMatches.Add(new CompareFacesMatch { Similarity = similarity });
            }
            return Task.FromResult(response);
        }

        static byte[] Bytes(Model.Image image) => image?.Bytes?.ToArray() ?? new byte[0];

        static HashSet<long> Runs(byte[] bytes)
        {
            var runs = new HashSet<long>();
            for (int i = 0; i + 8 <= bytes.Length; i++)
                runs.Add(BitConverter.ToInt64(bytes, i));
            return runs;
        }
    }
}

namespace Amazon.Rekognition.Model
{
    public class Image
    {
        public MemoryStream Bytes { get; set; }
    }

    public class DetectFacesRequest
    {
        public Image Image { get; set; }
        public List<string> Attributes { get; set; } = new List<string>();
    }

    public class DetectFacesResponse
    {
        public List<FaceDetail> FaceDetails { get; set; } = new List<FaceDetail>();
    }

    public class FaceDetail
    {
        public float Confidence { get; set; }
        public ImageQuality Quality { get; set; }
        public BoundingBox BoundingBox { get; set; }
    }

    public class ImageQuality
    {
        public float Brightness { get; set; }
        public float Sharpness { get; set; }
    }

    public class BoundingBox
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class CompareFacesRequest
    {
        public Image SourceImage { get; set; }
        public Image TargetImage { get; set; }
        public float SimilarityThreshold { get; set; }
    }

    public class CompareFacesResponse
    {
        public List<CompareFacesMatch> FaceMatches { get; set; } = new List<CompareFacesMatch>();
    }

    public class CompareFacesMatch
    {
        public float Similarity { get; set; }
    }
}
