/*
 * Registration details, all strings, including DateTime, which holds text rather than a
 * System.DateTime.
 */
using System;
namespace Syrovex.Models
{
    public class RegistrationDetailsModel
    {
        public string Name { get; set; }
        public string Company { get; set; }
        public string Mobile { get; set; }
        public string SerialNumber { get; set; }
        public string DateTime { get; set; }
    }
}
