/*
 * Writes an enrolment, gathered in the shared UserEnrolmentRepository singleton, into the local
 * database as supplier, user, token, document and qualification rows. Callers get a supplier id
 * from SaveAndGetSupplierID, pass it to SaveAndGetUserID, and then hand the resulting user id to
 * the token, location and CSCS methods. When an insert fails, the id methods return -1, or the
 * repository's own negative value. After each insert, the new row id is read back from the
 * inserted object. The supplier id and the new user's temp_user_guid are written back into the
 * repository, so that state lasts across calls.
 */
using System;
using System.Threading.Tasks;
using Syrovex.Database;
using Syrovex.Database.Tables;
using Syrovex.Utils;
using SQLite;

namespace Syrovex.Helper
{
    public class EnrolmentHelper
    {
        #region Instances

        /// <summary>
        /// Singleton holding the details captured during enrolment. Every field saved here is read
        /// from it, and it is updated with the supplier id and the user's temp GUID.
        /// </summary>
        private UserEnrolmentRepository _userEnrolRepository;
        private DatabaseManager dbManager;

        #endregion

        public EnrolmentHelper()
        {
            dbManager = DatabaseManager.GetInstance();
            _userEnrolRepository = UserEnrolmentRepository.GetInstance();
        }

        /// <summary>
        /// Returns the repository's supplier id when it is zero or more. Otherwise it inserts a
        /// supplier, named from the repository, under the current location's client and caches the
        /// new id, so a second call reuses it instead of inserting again.
        /// </summary>
        public async Task<int> SaveAndGetSupplierID()
        {
            int supplierId = _userEnrolRepository.SupplierID;
            try
            {
                if (supplierId < 0)
                {
                    SupplierTable supplierTable = new SupplierTable
                    {
                        client_id = AppSettingsRepository.GetInstance().LocationDetails.client_id,
                        is_active = true,
                        supplier_name = _userEnrolRepository.SupplierName
                    };
                    bool successfulInsert = await dbManager.InsertData<SupplierTable>(supplierTable);
                    if (successfulInsert)
                    {
                        // The insert is relied on to fill supplier_id on the object; that is how
                        // the new key is obtained.
                        supplierId = supplierTable.supplier_id;
                        _userEnrolRepository.SupplierID = supplierId;
                    }
                    else
                    {
                        supplierId = -1;
                    }
                }
            }
            catch (SQLiteException e)
            {
                // On any exception the method still returns supplierId. If the insert never
                // completed, that is still the repository's original negative value.
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return supplierId;
        }

        /// <summary>
        /// If the repository already holds a user id (zero or more), only the captured photo is
        /// updated, that id is returned and supplierId is unused. Otherwise a new active user row
        /// is inserted with the given supplier id, the default visit type and a freshly generated
        /// temp GUID.
        /// </summary>
        public async Task<int> SaveAndGetUserID(int supplierId)
        {
            int userId = _userEnrolRepository.UserID;
            try
            {
                if (userId >= 0)
                {
                    await dbManager.UpdateUserByPhoto(userId, _userEnrolRepository.CapturePhoto);
                }
                else
                {
                    UserTable userModel = new UserTable()
                    {
                        first_name = _userEnrolRepository.FirstName,
                        last_name = _userEnrolRepository.LastName,
                        mobile = _userEnrolRepository.Mobile,
                        email = _userEnrolRepository.Email,
                        mobile_country_id = _userEnrolRepository.MobileCountryId,
                        photo = _userEnrolRepository.CapturePhoto,
                        client_id = AppSettingsRepository.GetInstance().LocationDetails.client_id,
                        is_active = true,
                        supplier_id = supplierId,
                        user_type_id = _userEnrolRepository.UserTypeID,
                        trade_id = _userEnrolRepository.TradeID,
                        visit_type_id = await dbManager.GetDefaultVisitTypeId(),
                        ext_user_id = 0,
                        temp_user_guid = Guid.NewGuid().ToString()
                    };
                    // The GUID is copied into the repository before the insert, so it is set even
                    // when the insert fails or throws.
                    _userEnrolRepository.temp_user_guid = userModel.temp_user_guid;
                    bool successfulInsert = await dbManager.InsertData<UserTable>(userModel);
                    if (successfulInsert)
                    {
                        // The new id is returned to the caller; the repository's UserID is left
                        // unchanged here.
                        userId = userModel.user_id;
                    }
                    else
                    {
                        userId = -1;
                    }
                }
            }
            catch (SQLiteException e)
            {
                Logging.LogException(e);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            return userId;
        }

        /// <summary>
        /// The sign-in repository's LocationOverride wins when it is non-null; otherwise the
        /// configured location id is used. The database update's result is returned as is.
        /// </summary>
        public async Task<bool> UpdateUserLocation(int userId)
        {
            int locationId = SignInSignOutRepository.GetInstance().LocationOverride
                                ?? AppSettingsRepository.GetInstance().LocationDetails.location_id;

            bool isTableUpdated = await dbManager.UpdateDataProtectionVisible(locationId,userId);
            return isTableUpdated;
        }

        /// <summary>
        /// Creates an active, first-revision token with no data, bound to the given device. It is
        /// valid from the current time, formatted with seven fractional-second digits.
        /// </summary>
        public async Task<bool> InsertUserManualToken(int userId, int deviceId)
        {
            //token_type_id - 41 = manual_driver_license
            var model = new TableUserTokens()
            {
                user_id = userId,
                is_active = 1,
                revision_no = 1,
                token_type_id = 41,
                enrolled_device_id = deviceId,
                valid_from = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff")
            };
            bool isInserted = await dbManager.InsertUserTokens(model);
            return isInserted;
        }

        /// <summary>
        /// Same shape as the manual token, but with type 2 and the given bytes stored as
        /// token_data.
        /// </summary>
        public async Task<bool> InsertUserSignatureToken(int userId, int deviceId,byte[] data)
        {
            //token_type_id - 2 = signature
            var model = new TableUserTokens()
            {
                user_id = userId,
                is_active = 1,
                revision_no = 1,
                token_type_id = 2,
                token_data = data,
                enrolled_device_id= deviceId,
                valid_from = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff")
            };
            bool isInserted = await dbManager.InsertUserTokens(model);
            return isInserted;
        }

        /// <summary>
        /// Runs in a fixed order: check that a CSCS qualification authority exists, optionally
        /// store both card images as documents, find or create the qualification named on the card,
        /// record it for the user, link the images, and finally add a CSCS token. The return value
        /// reflects only the authority check, the document saves and the token step; a failed
        /// qualification insert does not change it.
        /// </summary>
        public async Task<bool> SaveCSCSCardData(Prism.Services.IPageDialogService pageDialogService,int userId)
        {
            bool hasSaved = false;
            var qualificationAuthID = await dbManager.GetQualificationAuthID();
            // An id of zero or less means no authority is set up, so the user is alerted and
            // nothing is written.
            if(qualificationAuthID <= 0)
            {
                LocalPropertiesStorage.WriteInLocalLog("SaveCSCSCardData : qualification_auth_id = " + qualificationAuthID.ToString());
                await pageDialogService.DisplayAlertAsync("Error", "Please add CSCS qualification authority in the web portal first", "Ok");
                return false;
            }

            int frontCardDocId = 0;
            int backCardDocId = 0;
            // With this setting off, both document ids stay 0 and no documents are linked later.
            if (AppSettingsRepository.GetInstance().ShouldDrawCSCSCard)
            {
                // Each document name joins the card registration number with a side label, for
                // example "12345678 CSCS Card FRONT".
                frontCardDocId = await SaveCSCSCardInDocument(_userEnrolRepository.cardModel.CardRegNo + " CSCS Card FRONT",
                _userEnrolRepository.cardModel.FrontImage);
                
                backCardDocId = await SaveCSCSCardInDocument(_userEnrolRepository.cardModel.CardRegNo + " CSCS Card BACK",
                       _userEnrolRepository.cardModel.BackImage);
                
                // If either save returns -1, the process stops before any qualification is
                // recorded.
                if (frontCardDocId < 0 || backCardDocId < 0)
                {
                    LocalPropertiesStorage.WriteInLocalLog("SaveCSCSCardData : unable to save tblDocument frontCardDocId = " + frontCardDocId.ToString() + " backCardDocId = "+ backCardDocId.ToString());
                    return false;
                }
            }

            // The card's Bottom text is the qualification name to look up or create.
            var qualificationsID = await GetOrSaveQualificationsId(qualificationAuthID, _userEnrolRepository.cardModel.Bottom); 
            int userQualificationsID = -1;
            if(qualificationsID > 0)
            {
                // The expiry text is parsed with the "MMM yyyy" pattern and rewritten as
                // yyyy-MM-dd; a null or empty expiry leaves the end date null.
                var userQualificationsTable = new UserQualificationsTable()
                {
                    user_id = userId,
                    qualification_list_id = qualificationsID,
                    qualification_refid = _userEnrolRepository.cardModel.CardRegNo,
                    qualification_comment = "image/jpeg",
                    qualification_enddate = !string.IsNullOrEmpty(_userEnrolRepository.cardModel.ExpiryDate) 
                    ? AppDateTime.GetCurrentDateTimeString(AppDateTime.GetFormatedDateTime(_userEnrolRepository.cardModel.ExpiryDate, "MMM yyyy"), "yyyy-MM-dd") : null,
                    is_archived = false
                };
                bool isInserted = await dbManager.InsertData<UserQualificationsTable>(userQualificationsTable);
                if(isInserted)
                {
                    userQualificationsID = userQualificationsTable.qualification_id;
                }
                // Linking needs both a saved user qualification and the image setting, which also
                // means both document ids came from successful saves.
                if(userQualificationsID > 0 && AppSettingsRepository.GetInstance().ShouldDrawCSCSCard)
                {
                    await SaveUserQualificationDocs(userQualificationsID, frontCardDocId);
                    await SaveUserQualificationDocs(userQualificationsID, backCardDocId);
                }
            }

            // A CSCSSettings value of 3 stores a Card token, and FingerOrCSCS stores a
            // DualAuthCardNumber token. Any other value adds no token and counts as success.
            if(AppSettingsRepository.GetInstance().CSCSSettings == 3)
            {
                hasSaved = await InsertUserCSCSToken(userId, (int)DonTokenTypeName.Card);
            }else if(AppSettingsRepository.GetInstance().CSCSSettings == (int)CSCSSignInSettings.FingerOrCSCS)
            {
                hasSaved = await InsertUserCSCSToken(userId, (int)DonTokenTypeName.DualAuthCardNumber);
            }else
            {
                hasSaved = true;
            }

            return hasSaved;
        }

        /// <summary>
        /// Stores one JPEG image as a document row and returns its new id, or -1 if the insert
        /// reports failure. doc must be non-null, because its Length is read for the size.
        /// </summary>
        private async Task<int> SaveCSCSCardInDocument(string name, byte[] doc)
        {
            var documentsTable = new DocumentsTable()
            {
                document_file_name = name,
                document_file_extension = ".jpg",
                document_file_lastmodifieddate = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff"),
                document_mime_type = "image/jpeg",
                document_object = doc,
                document_size = doc.Length,
                date_modified = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff"),
                date_created = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff"),
            };

            bool isInserted = await dbManager.InsertData<DocumentsTable>(documentsTable);
            if (isInserted)
            {
                return documentsTable.document_id;
            }

            return -1;
        }

        /// <summary>
        /// Finds the first active qualification under the given authority whose name contains the
        /// given name, ignoring case; for example, "Labourer" matches an existing "Green Labourer".
        /// Only when none matches is a new active qualification inserted, with no dates or
        /// reference required.
        /// </summary>
        private async Task<int> GetOrSaveQualificationsId(int qualificationAuthID, string name)
        {
            try
            {
                var qualificationName = name;
                var qualification = await dbManager.GetSQLiteAsyncConnection.Table<QualificationsTable>()
                        .Where(x => x.qualification_auth_id == qualificationAuthID
                         && x.qualification_name.ToLower().Contains(qualificationName.ToLower()) && x.is_active).FirstOrDefaultAsync();

                if (qualification != null)
                {
                    return qualification.qualification_list_id;
                }

                var qualificationsTable = new QualificationsTable()
                {
                    qualification_name = name,
                    qualification_auth_id = qualificationAuthID,
                    is_start_date_required = false,
                    is_end_date_required = false,
                    is_active = true,
                    is_ref_required = false,
                    is_verified_date = false,
                    is_remove_access_on_expiry = false,
                    is_firstaider = false
                };
                bool isInserted = await dbManager.InsertData<QualificationsTable>(qualificationsTable);
                if (isInserted)
                {
                    return qualificationsTable.qualification_list_id;
                }
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
            // Reached when the insert fails or an exception was logged.
            return -1;
        }

        /// <summary>
        /// Links a stored document to a user qualification and returns the link id, or -1;
        /// SaveCSCSCardData ignores the result.
        /// </summary>
        private async Task<int> SaveUserQualificationDocs(int userQualificationId, int docId)
        {
            var qualificationsTable = new UserQualificationDocsTable()
            {
                user_qualification_id = userQualificationId,
                document_id = docId
            };
            bool isInserted = await dbManager.InsertData<UserQualificationDocsTable>(qualificationsTable);
            if (isInserted)
            {
                return qualificationsTable.qualification_doc_id;
            }

            return -1;
        }

        /// <summary>
        /// typeId is the token type chosen by the caller. A card expiry, when present, is turned
        /// from "MMM yyyy" text into a full timestamp for valid_to. The card registration number
        /// becomes the token number, and the device id comes from local storage.
        /// </summary>
        public async Task<bool> InsertUserCSCSToken(int userId, int typeId)
        {
            //token_type_id - 50 = cscs_card
            //token_type_id - 52 = scan_cscs_card
            var expireDate = !string.IsNullOrEmpty(_userEnrolRepository.cardModel.ExpiryDate)
                    ? AppDateTime.GetCurrentDateTimeString(AppDateTime.GetFormatedDateTime(_userEnrolRepository.cardModel.ExpiryDate, "MMM yyyy"), "yyyy-MM-dd HH:mm:ss.fffffff") : null;

            var model = new UserTokensTable()
            {
                user_id = userId,
                is_active = 1,
                revision_no = 1,
                token_type_id = typeId,
                enrolled_device_id = LocalPropertiesStorage.GetDeviceId(),
                token_number = _userEnrolRepository.cardModel.CardRegNo,
                valid_to = expireDate
            };
            bool isInserted = await dbManager.InsertData<UserTokensTable>(model);
            // A failure is logged locally and reported to the caller through the return value.
            if (!isInserted)
            {
                LocalPropertiesStorage.WriteInLocalLog("SaveCSCSCardData : unable to insert cscs token in tblUserToken for token type = " + typeId.ToString());
            }
            return isInserted;
        }

        /// <summary>
        /// Delegates to the database, which replaces or creates the facial recognition token from
        /// the repository's face template photo for this user and device.
        /// </summary>
        public async Task<bool> InsertFaceTemplateToken(int userId)
        {
            var isInserted = await dbManager.SubstituteOrCreateFacialRecognitionToken(_userEnrolRepository.FaceTemplatePhoto,
                userId, LocalPropertiesStorage.GetDeviceId());
            return isInserted;
        }

        /// <summary>
        /// Same pattern, using the Mifare card captured during enrolment.
        /// </summary>
        public async Task<bool> InsertMifareToken(int userId)
        {
            var isInserted = await dbManager.SubstituteOrCreateMifareToken(
                    _userEnrolRepository.MifareCardModel, userId, LocalPropertiesStorage.GetDeviceId());
            return isInserted;
        }
    }
}
