/*
 * Holds evacuation details in one lazily created shared instance, so that separate screens read
 * and write the same values until Reset returns them to defaults. The details are the evacuation
 * type, the authorising user with a signature, the user ids to insert and two flags.
 */
using System.Collections.Generic;
using Syrovex.Database.Tables;
using Syrovex.Models;

namespace Syrovex.Utils
{
    internal class EvacuationRepository
    {
        private static EvacuationRepository _evacuationRepository;

        private EvacuationRepository()
        {
        }

        public static EvacuationRepository GetInstance()
        {
            // The instance is created on the first call, and the same object is returned
            // afterwards. The constructor is private, so this is the only way to obtain it.
            if (_evacuationRepository == null)
            {
                _evacuationRepository = new EvacuationRepository();
            }
            return _evacuationRepository;
        }

        public int EvacuationTypeId { get; set; }
        public string EvacuationTypeName { get; set; }

        public int EvacAuthUserId { get; set; }
        public string EvacAuthUserName { get; set; }
        public byte[] EvacAuthUserSignature { get; set; }

        public List<int> EvacUserIdsToInsert { get; set; }


        public bool IsToolBox { get; set; }
        public bool IsUseSignInUser { get; set; }

        /// <summary>
        /// Ids become 0, names become empty strings, and the signature and the id list become null,
        /// so code that reads EvacUserIdsToInsert after a reset must handle null.
        /// </summary>
        public void Reset()
        {
            EvacuationTypeId = 0;
            EvacuationTypeName = "";

            EvacAuthUserId = 0;
            EvacAuthUserName = "";
            EvacAuthUserSignature = null;

            EvacUserIdsToInsert = null;
            IsToolBox = false;
            IsUseSignInUser = false;
        }
    }
}
