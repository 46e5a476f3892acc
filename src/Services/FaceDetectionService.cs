/*
 * Sends an image to Amazon Rekognition DetectFaces and checks each returned face against fixed
 * quality and size limits, producing one FaceDetectionResult per face with a dictionary of the
 * problems found. DetectFaces calls DetectFacesAmazon, which returns the faces with Success set,
 * or Success false after a timeout or exception; on failure DetectFaces returns null rather than
 * an empty list. ValidateFaces keeps only faces at the confidence floor or above and runs
 * ValidateFace on each. Progress is written to both the local log and App Center events.
 */
using Syrovex.Models.FacialRecognition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Amazon.Rekognition;
using Amazon.Rekognition.Model;
using Amazon.Runtime;
using System.Threading;
using Syrovex.Utils;

namespace Syrovex.Services
{
    public class FaceDetectionService : IFaceDetectionService
    {
        /// <summary>
        /// Confidence uses Rekognition's 0 to 100 scale; a face at 98.5 is dropped entirely rather
        /// than reported with an error.
        /// </summary>
        const int MinConfidence = 99;
        const int MinBrightness = 65;
        const int MaxBrightness = 93;
        const int MinSharpness = 65;
        /// <summary>
        /// Box limits are fractions of the image size, since Rekognition reports BoundingBox as
        /// ratios; a face 0.3 of the image high is too small and one 0.95 high is too large.
        /// </summary>
        const double MinFaceHeight = 0.35;
        const double MaxFaceHeight = 0.9;
        const double MinFaceWidth = 0.2;
        const double MaxFaceWidth = 0.8;

        public async Task<List<FaceDetectionResult>> DetectFaces(byte[] image)
        {
            var faces = await DetectFacesAmazon(image);

            if (faces != null && faces.Success)
            {
                LocalPropertiesStorage.WriteInLocalLog("FaceDetectionService -> DetectFaces -> Faces Success");
                AppCenterLogging.LogEvent("FaceDetectionService -> DetectFaces -> Faces Success");
                // An empty list here means the call succeeded but no face reached the confidence
                // floor, which callers can tell apart from the null returned on failure.
                return ValidateFaces(faces.Faces);
            }
            {
                // Reached when the service call timed out or threw, and null signals that failure
                // to the caller.
                LocalPropertiesStorage.WriteInLocalLog("FaceDetectionService -> DetectFaces -> Faces Failure");
                AppCenterLogging.LogEvent("FaceDetectionService -> DetectFaces -> Faces Failure");
                return null;
            }
        }

        private List<FaceDetectionResult> ValidateFaces(List<FaceDetail> faces)
        {

            return faces.Where(IsFaceDetected).Select(ValidateFace).ToList();
        }

        private bool IsFaceDetected(FaceDetail face)
        {
            return face.Confidence >= MinConfidence;
        }

        /// <summary>
        /// Each check runs independently and adds its own entry, so one face can carry several
        /// errors. Brightness 60 yields Brightness TooLow, while brightness 70 with sharpness 80
        /// and a box within all limits yields an empty dictionary, which means the face passed.
        /// </summary>
        private FaceDetectionResult ValidateFace(FaceDetail face)
        {
            var errors = new Dictionary<FaceDetectionError, FaceDetectionErrorValue>();

            if (face.Quality.Brightness < MinBrightness)
                errors.Add(FaceDetectionError.Brightness, FaceDetectionErrorValue.TooLow);
            if (face.Quality.Brightness > MaxBrightness)
                errors.Add(FaceDetectionError.Brightness, FaceDetectionErrorValue.TooHigh);

            if (face.Quality.Sharpness < MinSharpness)
                errors.Add(FaceDetectionError.FaceIsNotSharp, FaceDetectionErrorValue.Empty);

            // Only the left and top edges are tested for cropping here.
            if (face.BoundingBox.Left <= 0 || face.BoundingBox.Top <= 0)
                errors.Add(FaceDetectionError.FaceIsCropped, FaceDetectionErrorValue.Empty);

            if (face.BoundingBox.Height < MinFaceHeight || face.BoundingBox.Width < MinFaceWidth)
                errors.Add(FaceDetectionError.FaceSize, FaceDetectionErrorValue.TooLow);
            if (face.BoundingBox.Height > MaxFaceHeight || face.BoundingBox.Width > MaxFaceWidth)
                errors.Add(FaceDetectionError.FaceSize, FaceDetectionErrorValue.TooHigh);

            if (errors.Any())
            {
                foreach (var item in errors)
                {
                    LocalPropertiesStorage.WriteInLocalLog("FaceDetectionService -> ValidateFace -> " + item.ToString());
                    AppCenterLogging.LogEvent("FaceDetectionService -> ValidateFace -> " + item.ToString());
                }
            }

            return new FaceDetectionResult(errors);
        }

        private async Task<FaceRecognitionDetectFacesResult> DetectFacesAmazon(byte[] image)
        {
            LocalPropertiesStorage.WriteInLocalLog("FaceDetectionService -> DetectFacesAmazon");
            AppCenterLogging.LogEvent("FaceDetectionService -> DetectFacesAmazon");

            var result = new FaceRecognitionDetectFacesResult
            {
                Success = false,
                Faces = null
            };

            // A new client built from the locally stored access keys is created on every call.
            var creds = new BasicAWSCredentials(LocalPropertiesStorage.GetAmazonAccessKey(), LocalPropertiesStorage.GetAmazonSecretKey());

            var config = new AmazonRekognitionConfig
            {
                Timeout = TimeSpan.FromMilliseconds(20000), //20 second timeout for AWS Rekognition service
                MaxErrorRetry = 0,
                RegionEndpoint = Amazon.RegionEndpoint.EUWest2
            };
            var rekognitionClient = new AmazonRekognitionClient(creds, config);
            Amazon.Rekognition.Model.Image imageSource = new Amazon.Rekognition.Model.Image()
            {
                Bytes = new System.IO.MemoryStream(image)
            };
            var detectFacesRequest = new DetectFacesRequest() {
                Image = imageSource,
                Attributes =  new List<string>() { "DEFAULT" }
            };

            try
            {
                // The request races a 20 second delay; if the delay wins, Success stays false and
                // Faces stays null. Reading Result on a faulted call throws into the catch below,
                // which also returns the unsuccessful result.
                var AWSMethodCall = rekognitionClient.DetectFacesAsync(detectFacesRequest, new CancellationTokenSource().Token);
                var DelayCall = Task.Delay(20000); //20 second timeout for AWS Rekognition service

                if (await Task.WhenAny(AWSMethodCall, DelayCall) == AWSMethodCall)
                {
                    result.Faces = AWSMethodCall.Result.FaceDetails;
                    result.Success = true;
                }
                LocalPropertiesStorage.WriteInLocalLog("FaceDetectionService -> DetectFacesAmazon -> Complete");
                AppCenterLogging.LogEvent("FaceDetectionService -> DetectFacesAmazon -> Complete");
            }
            catch (Exception e)
            {
                AppCenterLogging.LogCrash(e);
                LocalPropertiesStorage.WriteInLocalLog(String.Format("Face Detection Exception ({0}): {1}, InnerEx ({2}): {3}",
                    e.GetType(), e.Message, e.InnerException?.GetType(), e.InnerException?.Message));
                return result;
            }
            return result;
            
        }
    }
}
