-- Stand-in back end's starting data. @server_url is the server's own base URL (no trailing slash).
-- Token types: 2 signature, 20 fingerprint (token_number 21-30 = finger), 41 PIN (manual sign in), 43 single-user
-- device, 50 CSCS card, 52 dual-auth CSCS card, 53 Mifare card, 54 face template.

INSERT INTO tblClients VALUES (1, 'Northbank Construction Ltd', 1,
  'Northbank Construction Ltd holds your name, contact details, photograph and sign-in times to run this site safely. They are kept for two years and never shared outside the project team. Ask the site manager to see or correct your data.',
  500, 12, NULL);

INSERT INTO tblLocations VALUES
 (1, 1, 1, 0, 'NB-1001', 'Harbour Quay Tower', 14,
  'Wear your PPE at all times. Report to the site office before starting work. Keep walkways clear. Fire assembly point: Gate A car park.',
  1, 1, 80, 0, 0, 51507351, -127758, 500, NULL),
 (2, 1, 1, 0, 'NB-1002', 'Millbrook Depot', 12,
  'Vehicles have priority in the yard. Use the marked pedestrian routes.', 0, 0, 80, 0, 1, 51520100, -98400, 300, NULL);

INSERT INTO tblLocationZones VALUES (1, 1, 'Main Gate', 1, NULL), (2, 1, 'Level 3 Deck', 1, NULL), (3, 2, 'Yard', 1, NULL);
INSERT INTO tblWBSTypes VALUES (1, 1, 1, 'Labour', NULL), (2, 1, 1, 'Plant', NULL);
INSERT INTO tblLocationWBS VALUES
 (1, 1, 1, 1, 'WBS-100', 'Groundworks', 1, NULL),
 (2, 1, 2, 1, 'WBS-200', 'Steel Frame', 1, NULL),
 (3, 1, 2, 1, 'WBS-210', 'Crane Lifts', 2, NULL),
 (4, 2, 3, 1, 'WBS-300', 'Deliveries', 2, NULL);

-- This device; admin PIN 4321 (pin_encrypt = AESCrypt.Encrypt("4321", Constants.SECRET_KEY)).
INSERT INTO tblDevices (device_id, client_id, device_unique_id, is_active, location_id, zone_id, pin_encrypt,
  config_settings, sync_freq, is_update_available, device_model_id, ws_api, ws_subscription_key, syncTimeout)
VALUES (1, 1, '8d3f6a2e-1b47-4c9e-a5d2-7e0c9b4f1a36', 1, 1, 1, 'lvik0LtmR6JM+VUSkoN5+A==',
  'singleusermode=0;manualsignin=3;hs=1;pe=1;capturewbs=1;capturewbstype=1;checkqualifications=1;cscs=3;userenrolment=1;allowuseredit=1;operativedetails=1;photocapture=1;pv=0;failedidlogging=1;adminpin4failedidlog=1;synctimeout=10;',
  30, 0, 1, @server_url, 'verify-key-2026', 10);
INSERT INTO tblDeviceConfig VALUES (1, 1, 1, 'fsr=5000;showsigninoperatives=1;pinhomescreenbuttonenabled=1;', NULL);

INSERT INTO tblAmazonCredentials VALUES (1, 'AKIASYROVEXLOCAL0001', 'syrovex-local-rekognition-secret', NULL, NULL, NULL);
INSERT INTO tblAddressCountries VALUES
 (1, 1, 826, 'United Kingdom', '+44', 1, 1, 'GB', 1, NULL),
 (2, 1, 372, 'Ireland', '+353', 1, 1, 'IE', 0, NULL);

INSERT INTO tblSuppliers VALUES
 (1, 1, 1, 'Northbank Construction Ltd', X'5a1c0e2b9d4f4a7e8b3c6d1e2f3a4b51', NULL),
 (2, 1, 1, 'Apex Scaffolding', X'5a1c0e2b9d4f4a7e8b3c6d1e2f3a4b52', NULL),
 (3, 1, 1, 'Brightline Electrical', X'5a1c0e2b9d4f4a7e8b3c6d1e2f3a4b53', NULL),
 (4, 1, 0, 'Former Supplier Ltd', X'5a1c0e2b9d4f4a7e8b3c6d1e2f3a4b54', NULL);
INSERT INTO tblUserTypes VALUES (1, 1, 'Operative', 1, NULL), (2, 1, 'Supervisor', 1, NULL), (3, 1, 'Visitor', 1, NULL);
INSERT INTO tblTrades VALUES (1, 1, 'Bricklayer', 1, NULL), (2, 1, 'Electrician', 1, NULL), (3, 1, 'Scaffolder', 1, NULL),
 (4, 1, 'Site Manager', 1, NULL);
INSERT INTO tblVisitTypes VALUES (1, 1, 1, 'Work', 1, '#2E7D32', NULL), (2, 1, 1, 'Delivery', 0, '#1565C0', NULL),
 (3, 1, 1, 'Meeting', 0, '#6A1B9A', NULL);
INSERT INTO tblUserVerificationStatus VALUES (1, 'Not verified', '#9E9E9E', NULL), (2, 'Pending', '#FFA000', NULL),
 (3, 'Verified', '#2E7D32', NULL);

-- Operatives. The photo is a 16x16 PNG face.
INSERT INTO tblUsers VALUES
 (1, X'9f1b2c3d4e5f40718293a4b5c6d7e801', 0, NULL, 1, 1, 1, 'Alice', 'Walker', 2, 1, 4, '07700900101', '1', 'alice.walker@northbank.example',
  X'89504e470d0a1a0a0000000d4948445200000010000000100802000000909168360000004b4944415478da633871e7034988018dff6cdf0234844f03a66a4c3d0c0455a3e961204635b21e0634d51a722278b8583410b464b86840d6334d43030d61095672228e9ca4414ee2230601008c3f57572fa449580000000049454e44ae426082',
  0, 3, 3, '2025-01-06 09:00:00', '2025-01-06 09:00:00', NULL),
 (2, X'9f1b2c3d4e5f40718293a4b5c6d7e802', 0, NULL, 1, 2, 1, 'Ben', 'Carter', 1, 1, 3, '07700900102', '1', 'ben.carter@apex.example', NULL,
  0, 1, 1, NULL, NULL, NULL),
 (3, X'9f1b2c3d4e5f40718293a4b5c6d7e803', 0, NULL, 1, 3, 1, 'Chloe', 'Davies', 1, 1, 2, '07700900103', '1', 'chloe.davies@brightline.example', NULL,
  0, 1, 1, NULL, NULL, NULL),
 (4, X'9f1b2c3d4e5f40718293a4b5c6d7e804', 0, NULL, 1, 1, 1, 'Dan', 'Evans', 1, 1, 1, '07700900104', '1', NULL, NULL,
  0, 1, 1, NULL, NULL, NULL),
 (5, X'9f1b2c3d4e5f40718293a4b5c6d7e805', 0, NULL, 1, 2, 0, 'Eve', 'Foster', 1, 1, 3, '07700900105', '1', NULL, NULL,
  0, 1, 1, NULL, NULL, NULL);

-- PINs (type 41): Alice 1111, Ben 2222, Chloe 3333. Alice: two fingerprint templates (fingers 21, 22) and a face
-- template. Ben: CSCS card 12345678. Chloe: Mifare card 00417325.
INSERT INTO tblUserTokens (user_token_id, user_id, is_active, revision_no, token_type_id, token_number, token_data,
  valid_from, valid_to, enrolled_device_id, retry_count) VALUES
 (1, 1, 1, 1, 41, '1111', NULL, '2024-01-01 00:00:00.0000000', NULL, 1, 0),
 (2, 2, 1, 1, 41, '2222', NULL, '2024-01-01 00:00:00.0000000', NULL, 1, 0),
 (3, 3, 1, 1, 41, '3333', NULL, '2024-01-01 00:00:00.0000000', NULL, 1, 0),
 (4, 1, 1, 1, 20, '21', CAST('SRXFP1:alice:right-thumb:7f3a9c21e4b8' AS BLOB), '2024-01-01 00:00:00.0000000', NULL, 1, 0),
 (5, 1, 1, 1, 20, '22', CAST('SRXFP1:alice:right-index:0b6d52fa9e13' AS BLOB), '2024-01-01 00:00:00.0000000', NULL, 1, 0),
 (6, 1, 1, 1, 54, NULL,
  X'89504e470d0a1a0a0000000d4948445200000010000000100802000000909168360000004b4944415478da633871e7034988018dff6cdf0234844f03a66a4c3d0c0455a3e961204635b21e0634d51a722278b8583410b464b86840d6334d43030d61095672228e9ca4414ee2230601008c3f57572fa449580000000049454e44ae426082',
  '2024-01-01 00:00:00.0000000', NULL, 1, 0),
 (7, 2, 1, 1, 50, '12345678', NULL, '2024-01-01 00:00:00.0000000', '2028-06-30 00:00:00.0000000', 1, 0),
 (8, 3, 1, 1, 53, '00417325', NULL, NULL, NULL, 1, 0);

INSERT INTO tblUserLocations VALUES
 (1, 1, 1, 1, '2025-01-06 08:00:00', 1, '2025-01-06 08:05:00', 1, '2025-01-06 08:06:00', NULL, NULL),
 (2, 2, 1, 1, '2025-01-06 08:00:00', 1, '2025-01-06 08:05:00', 1, '2025-01-06 08:06:00', NULL, NULL),
 (3, 3, 1, 1, '2025-01-07 08:00:00', 1, '2025-01-07 08:05:00', 0, NULL, NULL, NULL);

INSERT INTO tblPPE VALUES (1, 1, 'Hard hat', 1, NULL), (2, 1, 'Hi-vis vest', 1, NULL), (3, 1, 'Safety boots', 1, NULL),
 (4, 1, 'Gloves', 1, NULL), (5, 1, 'Eye protection', 1, NULL);
INSERT INTO tblLocationPPE VALUES (1, 1, 1, NULL), (2, 1, 2, NULL), (3, 1, 3, NULL), (4, 2, 2, NULL);

INSERT INTO tblQualificationAuthorities VALUES (1, 1, 'CSCS', 1, NULL), (2, 1, 'CITB', 1, NULL);
INSERT INTO tblQualifications VALUES
 (1, 'Blue Skilled Worker', 1, 0, 1, 1, 1, 0, 0, 0, NULL),
 (2, 'First Aid at Work', 2, 0, 1, 1, 0, 0, 0, 1, NULL),
 (3, 'SMSTS', 2, 0, 1, 1, 1, 0, 0, 0, NULL);
-- Chloe's first aid certificate has expired.
INSERT INTO tblUserQualifications VALUES
 (1, 2, 1, '12345678', NULL, '2028-06-30', 0, NULL),
 (2, 1, 3, 'SMSTS-55021', NULL, '2027-03-31', 0, NULL),
 (3, 3, 2, 'FAW-88213', NULL, '2024-01-31', 0, NULL);

-- One finished visit, so last logins have something to show.
INSERT INTO tblTimeLogs VALUES (1, 1, 1, 1, 2, 4, 1, 1, '2025-01-10 07:30:00', 0, 0, 1, '2025-01-10 16:45:00', 1, 0, NULL);
INSERT INTO tblTimeLogsGeoLocation VALUES (1, -127758, 51507351, 1, -127760, 51507349, 1, 1, NULL);

INSERT INTO tblJourneyType VALUES (1, 'Car - driver', 0, 1, 1, NULL), (2, 'Car - passenger', 1, 2, 0, NULL),
 (3, 'Van', 0, 3, 1, NULL), (4, 'Public transport', 0, 4, 0, NULL), (5, 'Walk or cycle', 0, 5, 0, NULL);
INSERT INTO tblFuelTypes VALUES (1, 'Petrol', 1, NULL), (2, 'Diesel', 2, NULL), (3, 'Electric', 3, NULL), (4, 'Hybrid', 4, NULL);
INSERT INTO tblEvacuationTypes VALUES (1, 1, 'Fire evacuation', 1, 0, 1, NULL), (2, 1, 'Toolbox talk', 0, 1, 1, NULL),
 (3, 1, 'Evacuation drill', 1, 0, 1, NULL);

-- Server side: the app's Basic credentials and shared key, the device's sync login, its pre-registration code,
-- the file share uploads go to.
INSERT INTO srv_settings VALUES ('api_user', 'kiosk-device'), ('api_password', 'kiosk-pass-2026'),
 ('device_key', 'SyrovexDeviceKey2026');
-- The app checks that the sync user name is the device's unique id.
INSERT INTO srv_users VALUES ('8d3f6a2e-1b47-4c9e-a5d2-7e0c9b4f1a36', 'zs-7Qm4-kiosk', 'syrovex-client-1', 1);
INSERT INTO srv_device_status (device_id, remote_cmd) VALUES (1, 0);
INSERT INTO srv_preregistration_codes VALUES ('5b1e2c3d-4f5a-4b6c-8d7e-9f0a1b2c3d4e', 1, NULL);
INSERT INTO srv_file_shares VALUES ('dwp2');
INSERT INTO srv_version VALUES (lower(hex(randomblob(8))), 0);
