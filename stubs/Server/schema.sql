-- Stand-in back end's database: every table and column the app's SQL and table classes use.
-- Tables named tbl* are synced to the device (each carries the z_rv row version); srv_* stay on the server.

CREATE TABLE tblClients (client_id INTEGER PRIMARY KEY, client_name TEXT, is_active INTEGER, ds_text TEXT,
  total_credit NUMERIC, credit_usage NUMERIC, z_rv INTEGER);
CREATE TABLE tblLocations (location_id INTEGER PRIMARY KEY, client_id INTEGER, is_active INTEGER, is_24hour INTEGER,
  job_ref TEXT, location_name TEXT, auto_signout_hours INTEGER, hs_text TEXT, use_BREEAM INTEGER,
  is_allow_email_mobile_verification INTEGER, facial_recognition_threshold_percentage INTEGER,
  is_bypass_facial_recognition_threshold INTEGER, is_bypass_gps_facial_recognition INTEGER,
  gps_latitude INTEGER, gps_longitude INTEGER, gps_perimeter INTEGER, z_rv INTEGER);
CREATE TABLE tblLocationZones (zone_id INTEGER PRIMARY KEY, location_id INTEGER, zone_name TEXT, is_active INTEGER, z_rv INTEGER);
CREATE TABLE tblWBSTypes (wbs_type_id INTEGER PRIMARY KEY, client_id INTEGER, is_active INTEGER, wbs_name TEXT, z_rv INTEGER);
CREATE TABLE tblLocationWBS (wbs_id INTEGER PRIMARY KEY, location_id INTEGER, zone_id INTEGER, is_active INTEGER,
  wbs_code TEXT, wbs_name TEXT, wbs_type_id INTEGER, z_rv INTEGER);
CREATE TABLE tblDevices (device_id INTEGER PRIMARY KEY, client_id INTEGER, device_unique_id TEXT, is_active INTEGER,
  location_id INTEGER, zone_id INTEGER, mobile_number TEXT, pin TEXT, pin_encrypt TEXT, os TEXT, config_settings TEXT,
  software_version TEXT, sync_freq INTEGER, software_version_url TEXT, software_version_url_encrypt TEXT,
  is_update_available INTEGER, device_model_id INTEGER, ws_api TEXT, ws_subscription_key TEXT,
  software_check_date TEXT, software_installed_date TEXT, software_user_api_token TEXT, software_app_secret TEXT,
  software_update_group TEXT, syncTimeout INTEGER, z_rv INTEGER);
CREATE TABLE tblDeviceConfig (device_config_id INTEGER PRIMARY KEY, client_id INTEGER, device_model_id INTEGER,
  global_config_settings TEXT, z_rv INTEGER);
CREATE TABLE tblDeviceLogs (log_id INTEGER PRIMARY KEY, log_type_id INTEGER, device_id INTEGER, log_date TEXT,
  short_description TEXT, full_description TEXT, z_rv INTEGER);
CREATE TABLE tblAmazonCredentials (id INTEGER PRIMARY KEY, AccessKey TEXT, SecretKey TEXT, accessKey_encrypt TEXT,
  secretKey_encrypt TEXT, z_rv INTEGER);
CREATE TABLE tblAddressCountries (country_id INTEGER PRIMARY KEY, client_id INTEGER, country_code INTEGER,
  country_name TEXT, phone_code TEXT, is_active INTEGER, is_verification INTEGER, country_code_alpha2 TEXT,
  is_default INTEGER, z_rv INTEGER);
CREATE TABLE tblSuppliers (supplier_id INTEGER PRIMARY KEY, client_id INTEGER, is_active INTEGER, supplier_name TEXT,
  supplier_guid BLOB, z_rv INTEGER);
CREATE TABLE tblUserTypes (user_type_id INTEGER PRIMARY KEY, client_id INTEGER, user_type_name TEXT, is_active INTEGER, z_rv INTEGER);
CREATE TABLE tblTrades (trade_id INTEGER PRIMARY KEY, client_id INTEGER, trade_name TEXT, is_active INTEGER, z_rv INTEGER);
CREATE TABLE tblVisitTypes (visit_type_id INTEGER PRIMARY KEY, client_id INTEGER, is_active INTEGER, visit_name TEXT,
  is_default INTEGER, visit_name_colour TEXT, z_rv INTEGER);
CREATE TABLE tblUserVerificationStatus (verification_status_id INTEGER PRIMARY KEY, status_name TEXT, color TEXT, z_rv INTEGER);
CREATE TABLE tblUsers (user_id INTEGER PRIMARY KEY, user_guid BLOB, ext_user_id INTEGER, temp_user_guid TEXT,
  client_id INTEGER, supplier_id INTEGER, is_active INTEGER, first_name TEXT, last_name TEXT, user_type_id INTEGER,
  visit_type_id INTEGER, trade_id INTEGER, mobile TEXT, mobile_country_id TEXT, email TEXT, photo BLOB,
  is_bypass_facial_recognition_threshold INTEGER, email_verification_status_id INTEGER,
  mobile_verification_status_id INTEGER, email_verified_date TEXT, mobile_verified_date TEXT, z_rv INTEGER);
CREATE TABLE tblUserTokens (user_token_id INTEGER PRIMARY KEY, user_id INTEGER, is_active INTEGER, revision_no INTEGER,
  token_type_id INTEGER, token_number TEXT, token_data BLOB, valid_from TEXT, valid_to TEXT, enrolled_device_id INTEGER,
  retry_count INTEGER, retry_count_date TEXT, z_rv INTEGER);
CREATE TABLE tblFPSensor_Users (ID INTEGER PRIMARY KEY, user_guid BLOB, revision_no INTEGER, z_rv INTEGER);
CREATE TABLE tblUserLocations (user_location_id INTEGER PRIMARY KEY, user_id INTEGER, location_id INTEGER,
  is_ds_accepted INTEGER, ds_ack_date TEXT, is_inducted INTEGER, inducted_date TEXT, is_jobsafety INTEGER,
  jobsafety_ack_date TEXT, oli_inducted INTEGER, z_rv INTEGER);
CREATE TABLE tblPPE (ppe_id INTEGER PRIMARY KEY, client_id INTEGER, ppe_item TEXT, is_active INTEGER, z_rv INTEGER);
CREATE TABLE tblLocationPPE (location_ppe_id INTEGER PRIMARY KEY, location_id INTEGER, ppe_id INTEGER, z_rv INTEGER);
CREATE TABLE tblUserPPE (user_ppe_id INTEGER PRIMARY KEY, user_id INTEGER, location_id INTEGER, ppe_id INTEGER, z_rv INTEGER);
CREATE TABLE tblQualificationAuthorities (qualification_auth_id INTEGER PRIMARY KEY, client_id INTEGER,
  qualification_auth_name TEXT, is_active INTEGER, z_rv INTEGER);
CREATE TABLE tblQualifications (qualification_list_id INTEGER PRIMARY KEY, qualification_name TEXT,
  qualification_auth_id INTEGER, is_start_date_required INTEGER, is_end_date_required INTEGER, is_active INTEGER,
  is_ref_required INTEGER, is_verified_date INTEGER, is_remove_access_on_expiry INTEGER, is_firstaider INTEGER, z_rv INTEGER);
CREATE TABLE tblUserQualifications (qualification_id INTEGER PRIMARY KEY, user_id INTEGER, qualification_list_id INTEGER,
  qualification_refid TEXT, qualification_comment TEXT, qualification_enddate TEXT, is_archived INTEGER, z_rv INTEGER);
CREATE TABLE tblDocuments (document_id INTEGER PRIMARY KEY, document_file_name TEXT, document_file_extension TEXT,
  document_file_lastmodifieddate TEXT, document_mime_type TEXT, document_object BLOB, document_size INTEGER,
  date_modified TEXT, date_created TEXT, z_rv INTEGER);
CREATE TABLE tblUserQualificationDocs (qualification_doc_id INTEGER PRIMARY KEY, user_qualification_id INTEGER,
  document_id INTEGER, z_rv INTEGER);
CREATE TABLE tblTimeLogs (time_id INTEGER PRIMARY KEY, location_id INTEGER, supplier_id INTEGER, user_id INTEGER,
  user_type_id INTEGER, trade_id INTEGER, visit_type_id INTEGER, login_device_id INTEGER, login_date TEXT,
  is_login_manual_entry INTEGER, is_failed_identification INTEGER, location_wbs_id INTEGER, logoff_date TEXT,
  logoff_device_id INTEGER, is_logoff_manual_entry INTEGER, z_rv INTEGER);
CREATE TABLE tblTimeLogsGeoLocation (time_id INTEGER PRIMARY KEY, login_gps_longitude INTEGER, login_gps_latitude INTEGER,
  login_zone_id INTEGER, logoff_gps_longitude INTEGER, logoff_gps_latitude INTEGER, logoff_zone_id INTEGER,
  wbs_type_id INTEGER, z_rv INTEGER);
CREATE TABLE tblTimeLogsImages (time_id INTEGER PRIMARY KEY, login_image BLOB, logoff_image BLOB, z_rv INTEGER);
CREATE TABLE tblTimeLogsFacialRecognition (time_id INTEGER PRIMARY KEY, login_match INTEGER,
  login_is_threshold_bypassed INTEGER, login_is_gps_bypassed INTEGER, login_is_offline INTEGER, logoff_match INTEGER,
  logoff_is_threshold_bypassed INTEGER, logoff_is_gps_bypassed INTEGER, logoff_is_offline INTEGER, z_rv INTEGER);
CREATE TABLE tblTimeLogFailEvents (fail_event_id INTEGER PRIMARY KEY, user_id INTEGER, supplier_id INTEGER,
  user_type_id INTEGER, trade_id INTEGER, visit_type_id INTEGER, location_id INTEGER, log_date TEXT, device_id INTEGER,
  is_manual_entry INTEGER, zone_id INTEGER, is_login INTEGER, failed_ident_retry_count INTEGER, logged_by_user_id INTEGER,
  failed_token_type_id INTEGER, image BLOB, image_data TEXT, note TEXT, face_recognition_match_percent INTEGER,
  face_recognition_fail_reason TEXT, gps_longitude INTEGER, gps_latitude INTEGER, z_rv INTEGER);
CREATE TABLE tblJourneyType (id INTEGER PRIMARY KEY, name TEXT, passenger INTEGER, sort INTEGER, use_fuel_type INTEGER, z_rv INTEGER);
CREATE TABLE tblFuelTypes (id INTEGER PRIMARY KEY, name TEXT, sort INTEGER, z_rv INTEGER);
CREATE TABLE tblBREEAMTemplate (id INTEGER PRIMARY KEY, user_id INTEGER, location_id INTEGER, journey_type_id INTEGER,
  fuel_type_id INTEGER, mileage INTEGER, postcode TEXT, car_reg TEXT, travel_time INTEGER, z_rv INTEGER);
CREATE TABLE tblBREEAM (breeam_id INTEGER PRIMARY KEY, time_id_in INTEGER, time_id_out INTEGER, journey_type_id INTEGER,
  fuel_type_id INTEGER, mileage_in INTEGER, mileage_out INTEGER, postcode_in TEXT, postcode_out TEXT, car_reg TEXT,
  travel_time_in INTEGER, travel_time_out INTEGER, z_rv INTEGER);
CREATE TABLE tblEvacuationTypes (evac_type_id INTEGER PRIMARY KEY, client_id INTEGER, evac_type_name TEXT,
  is_use_signin_users INTEGER, is_toolbox INTEGER, is_active INTEGER, z_rv INTEGER);
CREATE TABLE tblEvacuation (evac_id INTEGER PRIMARY KEY, evac_type_id INTEGER, device_id INTEGER, location_id INTEGER,
  evac_date TEXT, evac_signature BLOB, user_id INTEGER, z_rv INTEGER);
CREATE TABLE tblEvacuationUsers (evac_user_id INTEGER PRIMARY KEY, evac_id INTEGER, user_id INTEGER, z_rv INTEGER);

-- A new operative enrolled on a device gets its guid here, as the back end issues them.
CREATE TRIGGER tblUsers_guid AFTER INSERT ON tblUsers WHEN NEW.user_guid IS NULL
BEGIN UPDATE tblUsers SET user_guid = randomblob(16) WHERE user_id = NEW.user_id; END;
CREATE TRIGGER tblSuppliers_guid AFTER INSERT ON tblSuppliers WHEN NEW.supplier_guid IS NULL
BEGIN UPDATE tblSuppliers SET supplier_guid = randomblob(16) WHERE supplier_id = NEW.supplier_id; END;

-- Server-only data.
CREATE TABLE srv_settings (name TEXT PRIMARY KEY, value TEXT);
CREATE TABLE srv_users (user_name TEXT PRIMARY KEY, password TEXT, dbfile TEXT, device_id INTEGER);
CREATE TABLE srv_device_status (device_id INTEGER PRIMARY KEY, remote_cmd INTEGER DEFAULT 0, cell TEXT, wifi TEXT,
  battery_percent INTEGER, latitude REAL, longitude REAL, last_seen TEXT);
CREATE TABLE srv_preregistration_codes (code TEXT PRIMARY KEY, device_id INTEGER, redeemed_date TEXT);
CREATE TABLE srv_registration_requests (request_id INTEGER PRIMARY KEY, device_unique_id TEXT, full_name TEXT,
  company_name TEXT, mobile_number TEXT, serial_id TEXT, device_model TEXT, device_model_info TEXT, request_date TEXT);
CREATE TABLE srv_sync_log (log_id INTEGER PRIMARY KEY, device_id INTEGER, sync_status INTEGER, sync_desc TEXT,
  cell TEXT, wifi TEXT, battery_percent INTEGER, latitude REAL, longitude REAL, log_date TEXT);
CREATE TABLE srv_mail_requests (mail_id INTEGER PRIMARY KEY, device_id INTEGER, email TEXT, subject TEXT, body TEXT,
  request_date TEXT);
CREATE TABLE srv_verifications (verification_id INTEGER PRIMARY KEY, kind TEXT, user_guid TEXT, client_id TEXT,
  address TEXT, first_name TEXT, request_date TEXT);
CREATE TABLE srv_file_shares (share_name TEXT PRIMARY KEY);
-- Sync bookkeeping: the row-version counter, and the rows deleted since (their key as a JSON array).
CREATE TABLE srv_version (epoch TEXT, version INTEGER);
CREATE TABLE srv_deleted (table_name TEXT, pk TEXT, z_rv INTEGER);
