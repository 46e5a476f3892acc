/*
 * Compares the faces in two images, with the similarityThreshold cut-off supplied on each call.
 */
using System.Threading.Tasks;
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface IFacialRecognitionService
    {
        Task<FacialRecognitionResult> MatchFaces(byte[] sourceImage, byte[] targetImage, float similarityThreshold);
    }
}
