/*
 * Property bags shaped like a release record. AppCenterReleaseModel holds version, size, download
 * and install details, and it nests an Owner and a list of DistributionGroup entries. The
 * snake_case names match the fields by name when the model is filled.
 */
using System;
using System.Collections.Generic;

namespace Syrovex.Models
{
    public class Owner
    {
        public string name { get; set; }
        public string display_name { get; set; }
    }

    public class DistributionGroup
    {
        public string id { get; set; }
        public string name { get; set; }
        public string origin { get; set; }
        public string display_name { get; set; }
        public bool is_public { get; set; }
    }

    public class AppCenterReleaseModel
    {
        public string app_name { get; set; }
        public string app_display_name { get; set; }
        public string app_os { get; set; }
        public string app_icon_url { get; set; }
        public string release_notes_url { get; set; }
        public Owner owner { get; set; }
        public bool is_external_build { get; set; }
        public string origin { get; set; }
        public int id { get; set; }
        public string version { get; set; }
        public string short_version { get; set; }
        /// <summary>
        /// This is an int, so sizes above int.MaxValue (about 2.1 billion) cannot be held.
        /// </summary>
        public int size { get; set; }
        public string min_os { get; set; }
        public string android_min_api_level { get; set; }
        /// <summary>
        /// Typed as object, so whatever value arrives is kept without a fixed shape.
        /// </summary>
        public object device_family { get; set; }
        public string bundle_identifier { get; set; }
        public string fingerprint { get; set; }
        public DateTime uploaded_at { get; set; }
        public string download_url { get; set; }
        public string install_url { get; set; }
        public bool mandatory_update { get; set; }
        public bool enabled { get; set; }
        public bool is_latest { get; set; }
        public string release_notes { get; set; }
        /// <summary>
        /// Both lists stay null unless assigned, so readers should check them before iterating.
        /// </summary>
        public List<string> package_hashes { get; set; }
        public string destination_type { get; set; }
        public string status { get; set; }
        public string distribution_group_id { get; set; }
        public List<DistributionGroup> distribution_groups { get; set; }
    }
}
