/*
 * Face-match outcome: success flag, threshold, error list and whether the threshold was bypassed.
 */
using System.Collections.Generic;

namespace Syrovex.Models
{
    public class FacialRecognitionResult
    {
        public bool Success { get; set; }
        public float Threshold { get; set; }
        public IEnumerable<string> Errors { get; set; }
        public bool IsThresholdBypass { get; set; }
    }
}
