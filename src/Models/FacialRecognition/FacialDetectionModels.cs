/*
 * Result holders for face detection. FaceDetectionResult is valid exactly when its error map is
 * empty, and a null map becomes an empty one. The other class pairs Rekognition FaceDetail entries
 * with a success flag.
 */
using Amazon.Rekognition.Model;
using System.Collections.Generic;
using System.Linq;

namespace Syrovex.Models.FacialRecognition
{
    public class FaceDetectionResult
    {
        public bool IsValid => !Errors.Any();

        public Dictionary<FaceDetectionError, FaceDetectionErrorValue> Errors { get; }

        public FaceDetectionResult(Dictionary<FaceDetectionError, FaceDetectionErrorValue> errors)
        {
            Errors = errors ?? new Dictionary<FaceDetectionError, FaceDetectionErrorValue>();
        }
    }

    public class FaceRecognitionDetectFacesResult
    {
        public List<FaceDetail> Faces { get; set; }

        public bool Success { get; set; }
    }
}
