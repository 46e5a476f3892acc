/*
 * Compares a face in a source image against a target image with Amazon Rekognition CompareFaces
 * and turns the response into a FacialRecognitionResult. Each call builds its own client from
 * locally stored keys, and the request races a 20 second delay. A caller gets null when the
 * request times out or throws, a result built from the first face match, or a generic failure
 * result when there is no match or setting up the request throws. Each step is logged to both the
 * local log and App Center.
 */
using Amazon;
using Amazon.Rekognition;
using Amazon.Rekognition.Model;
using Amazon.Runtime;
using Syrovex.Models;
using Syrovex.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Image = Amazon.Rekognition.Model.Image;

namespace Syrovex.Services
{
    public class FacialRecognitionService : IFacialRecognitionService
    {
        /// <summary>
        /// similarityThreshold is sent to the service and also checked against the first match; it
        /// uses the same 0 to 100 scale as Rekognition's Similarity.
        /// </summary>
        public async Task<FacialRecognitionResult> MatchFaces(byte[] sourceImage, byte[] targetImage, float similarityThreshold)
        {
            try
            {
                LocalPropertiesStorage.WriteInLocalLog("FaceRec -> MatchFaces() -> Getting AmazonAWS credentials");
                AppCenterLogging.LogEvent("FaceRec -> MatchFaces() -> Getting AmazonAWS credentials");
                var awsAccessKeyId = LocalPropertiesStorage.GetAmazonAccessKey();
                var awsSecretKey = LocalPropertiesStorage.GetAmazonSecretKey();

                var awsCredentials = new BasicAWSCredentials(awsAccessKeyId, awsSecretKey);

                var config = new AmazonRekognitionConfig
                {
                    Timeout = TimeSpan.FromMilliseconds(20000), 
                    MaxErrorRetry = 0,
                    RegionEndpoint = Amazon.RegionEndpoint.EUWest2
                };
                var recognitionClient = new AmazonRekognitionClient(awsCredentials, config);
                LocalPropertiesStorage.WriteInLocalLog("FaceRec -> MatchFaces() -> AmazonAWS credentials retrieved");
                AppCenterLogging.LogEvent("FaceRec -> MatchFaces() -> AmazonAWS credentials retrieved");

                var imageSource = new Image()
                {
                    Bytes = new MemoryStream(sourceImage)
                };

                var imageTarget = new Image()
                {
                    Bytes = new MemoryStream(targetImage)
                };

                var compareFacesRequest = new CompareFacesRequest()
                {
                    SourceImage = imageSource,
                    TargetImage = imageTarget,
                    SimilarityThreshold = similarityThreshold
                };

                // A failure inside this inner block returns null, unlike a setup failure in the
                // outer block, which falls through to the failure result at the end.
                try
                {
                    LocalPropertiesStorage.WriteInLocalLog("FaceRec -> MatchFaces() -> Making request to AmazonAWS...");
                    AppCenterLogging.LogEvent("FaceRec -> MatchFaces() -> Making request to AmazonAWS...");
                    // The token comes from a new source that nothing cancels, so the 20 second cap
                    // here rests on the race with the delay.
                    var AWSMethodCall = recognitionClient.CompareFacesAsync(compareFacesRequest, new CancellationTokenSource().Token);
                    var DelayCall = Task.Delay(20000); //20 second timeout for AWS Rekognition service

                    if (await Task.WhenAny(AWSMethodCall, DelayCall) == AWSMethodCall)
                    {
                        // Result is read only after this call finished first; if the call faulted,
                        // reading it throws into the catch below.
                        var compareFacesResponse = AWSMethodCall.Result;
                        LocalPropertiesStorage.WriteInLocalLog("FaceRec -> MatchFaces() -> Recieved response from AmazonAWS processing result");
                        AppCenterLogging.LogEvent("FaceRec -> MatchFaces() -> Recieved response from AmazonAWS processing result");
                        // Only the first match is examined because both branches return. With a
                        // threshold of 90, a first match at 85 gives Success false with Threshold
                        // 85, and one at 95 gives Success true with Threshold 95. An empty
                        // FaceMatches skips the loop and reaches the generic failure result.
                        foreach (var match in compareFacesResponse.FaceMatches)
                        {
                            if (match.Similarity < similarityThreshold)
                            {
                                LocalPropertiesStorage.WriteInLocalLog("FaceRec -> MatchFaces() -> FaceRec threshold not met - face match failure");
                                AppCenterLogging.LogEvent("FaceRec -> MatchFaces() -> FaceRec threshold not met - face match failure");
                                return new FacialRecognitionResult
                                {
                                    Success = false,
                                    Errors = new[] { "Threshold isn't met!" },
                                    Threshold = match.Similarity
                                };
                            }

                            LocalPropertiesStorage.WriteInLocalLog("FaceRec -> MatchFaces() -> FaceRec threshold met - face match success");
                            AppCenterLogging.LogEvent("FaceRec -> MatchFaces() -> FaceRec threshold met - face match success");
                            return new FacialRecognitionResult
                            {
                                Success = true,
                                Errors = null,
                                Threshold = match.Similarity
                            };
                        }
                    }
                    else
                    {
                        LocalPropertiesStorage.WriteInLocalLog("FaceRec -> MatchFaces() -> No Response from Server");
                        AppCenterLogging.LogEvent("FaceRec -> MatchFaces() -> No Response from Server");
                        return null;
                    }
                }
                catch (Exception e)
                {
                    Logging.LogException(e);
                    Console.WriteLine(e.StackTrace);
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }

            // Reached when no face matched or an exception was thrown before the request was made;
            // Threshold 0 marks that no similarity was measured.
            return new FacialRecognitionResult
            {
                Success = false,
                Errors = new[] { "Failed SignIn/Out with Facial Recognition" },
                Threshold = 0.00F
            };
        }
    }
}
