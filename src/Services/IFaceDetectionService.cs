/*
 * Finds faces in image bytes and returns a list of FaceDetectionResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Syrovex.Models.FacialRecognition;

namespace Syrovex.Services
{
    public interface IFaceDetectionService
    {
        Task<List<FaceDetectionResult>> DetectFaces(byte[] image);
    }
}
