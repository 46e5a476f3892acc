/*
 * Builds SQLite statement text for the app's users, time logs, tokens, devices and
 * fingerprint-sensor mapping tables. Most builders begin with USER_SELECTED_COLUMNS and add the
 * select and join fragments from GetQueryForOperativeName and GetQueryForIsDirOperative. They then
 * splice in further fragments chosen from settings read through
 * AppSettingsRepository.GetInstance(), so the same arguments can yield different SQL when those
 * settings change. Caller values are inlined as literals, with free-text terms passed through
 * EscapeSql. The fixed strings in the nested classes carry ? placeholders that the caller binds in
 * order. The current date and time are read each time a builder runs and are compared with stored
 * dates as text.
 */
using System;
using Syrovex.Utils;
using Xamarin.Forms;

namespace Syrovex.Database
{
    /// <summary>
    /// Holds no state of its own: each builder returns a new string, and running it is left to the
    /// caller. The main builders share aliases across fragments: U is tblUsers, S is tblSuppliers,
    /// T is tblTimeLogs, tfp is the sign-in token join, and Tra and UT are trades and user types. A
    /// fragment therefore only fits a query that uses those same aliases.
    /// </summary>
    public static class QueryConstants
    {
        /// <summary>
        /// Starts with DISTINCT, so "SELECT " plus this text drops duplicate rows. It ends with a
        /// trailing comma, so every query using it must append at least one more column before
        /// FROM. It expects tblUsers under alias U. user_guid is returned twice: as hex text, and
        /// as the raw value in user_guid_raw. In SQLite, FullName is NULL when either name part is
        /// NULL, because || propagates NULL.
        /// </summary>
        public const string USER_SELECTED_COLUMNS = " DISTINCT U.user_id, U.first_name || ' ' || U.last_name AS FullName, hex(U.user_guid) AS user_guid, U.user_guid AS user_guid_raw, U.is_active, U.supplier_id, U.client_id, U.first_name, U.last_name, U.user_type_id, U.visit_type_id, U.trade_id, U.mobile, U.is_bypass_facial_recognition_threshold, U.photo,U.email,U.mobile_country_id,U.email_verification_status_id,U.mobile_verification_status_id,U.email_verified_date,U.mobile_verified_date,U.temp_user_guid, ";

        /// <summary>
        /// Used only by the manual sign-in branches that select max(tfp.retry_count), which makes
        /// those queries aggregate. It names every plain column the sign-in list selects, including
        /// the FullName and IsSignInItem aliases and the Tra, UT, S and tfp columns. Those joins
        /// must therefore be present. A column added to USER_SELECTED_COLUMNS or to the token
        /// select belongs here too, so the grouping stays in step with the selected columns.
        /// </summary>
        private const string SignInListGroupBy = " GROUP BY U.user_id, FullName, user_guid, user_guid_raw, U.is_active, U.supplier_id, U.client_id, U.first_name,  U.last_name, U.user_type_id, U.visit_type_id, U.trade_id, U.mobile, U.is_bypass_facial_recognition_threshold, U.photo,U.email,U.mobile_country_id,  U.email_verification_status_id, U.mobile_verification_status_id, U.email_verified_date, U.mobile_verified_date,U.temp_user_guid, Tra.trade_name, UT.user_type_name,  S.supplier_name, tfp.token_type_id, tfp.token_number,  IsSignInItem  ";

        // Escapes a value that is placed inside a quoted SQL literal
        private static string EscapeSql(string value)
        {
            // Doubles every single quote, so a search for O'Neil becomes O''Neil and the
            // surrounding quoted literal stays closed. A null input returns null through ?., which
            // string concatenation then treats as empty. Only quotes are changed; % and _ inside a
            // term still act as LIKE wildcards.
            return value?.Replace("'", "''");
        }

        // Returns query for GetOperativeName
        public static void GetQueryForOperativeName(out string operativeJoinQuery, out string operativeSelectQuery)
        {
            #region GetOperativeName
            operativeJoinQuery = "";
            operativeSelectQuery = "";
            // The select fragment ends with a comma, so the caller can follow it with another
            // column. Both joins are LEFT, so a user with no trade or user type still appears,
            // with NULL names. The out order is join first, select second, and every caller in
            // this class receives them that way.
            operativeSelectQuery = "Tra.trade_name, UT.user_type_name, ";
            operativeJoinQuery = " LEFT JOIN tblTrades as Tra ON Tra.trade_id = U.trade_id  LEFT JOIN tblUserTypes as UT ON UT.user_type_id = U.user_type_id ";
            #endregion
        }

        // Returns query for GetQueryForIsDirOperative
        public static void GetQueryForIsDirOperative(out string dirSelectQuery, out string dirJoinQuery)
        {
            #region GetQueryForIsDirOperative
            dirJoinQuery = "";
            dirSelectQuery = "";
            // Both fragments stay empty unless the IsMCDIR setting is on, so callers can
            // interpolate them unconditionally. When it is on, the select adds the client name and
            // IsDirOperative, which is true when the user's client_id matches no client_id in
            // tblDevices. The inner JOIN to tblClients drops users whose client has no row there.
            // Unlike GetQueryForOperativeName, the select comes first here and the join second.
            if (AppSettingsRepository.GetInstance().IsMCDIR)
            {
                dirSelectQuery = " C.client_name, (U.client_id NOT IN (SELECT client_id FROM tblDevices)) AS IsDirOperative, ";
                dirJoinQuery = " JOIN tblClients as C ON c.client_id = U.client_id ";
            }
            #endregion
        }

        // Returns total token count query
        public static string GetTokenCountQuery(int tokenId, string currDate)
        {
            // Returns the tail of a query, not a full statement. It starts with a TokenCount
            // column and then supplies FROM tblUsers AS U and a LEFT JOIN, so the caller puts it
            // right after its last column and follows it with further joins and the WHERE clause.
            // IFNULL gives a user with no matching tokens a count of 0. The fingerprint
            // single-auth type adds two conditions: token_number must be among 21 to 30, and
            // token_data must be present.
            if (tokenId == (int)TokensDetail.FingerPrintSingleAuth)
            {
                // A token counts when currDate lies between valid_from and valid_to. A missing
                // valid_from falls back to a fixed early date, and a missing valid_to falls back
                // to currDate itself, so open-ended tokens always pass. The comparison is on text,
                // so currDate must use the same format as the stored dates.
                return " IFNULL(UTK.TokenCount, 0) as TokenCount  FROM tblUsers AS U  LEFT JOIN ( SELECT user_id, COUNT(*) TokenCount FROM tblUserTokens AS utk WHERE utk.token_type_id = " + tokenId + " AND utk.is_active = 1  AND utk.token_number IN ('21', '22', '23', '24', '25', '26', '27', '28', '29', '30') AND utk.token_data IS NOT NULL  AND '" + currDate + "' BETWEEN IFNULL(utk.valid_from, '1900-01-01') AND IFNULL(utk.valid_to, '" + currDate + "') GROUP BY user_id ) AS UTK ON UTK.user_id = U.user_id ";
            }
            else
                return " IFNULL(UTK.TokenCount, 0) as TokenCount  FROM tblUsers AS U  LEFT JOIN ( SELECT user_id, COUNT(*) TokenCount FROM tblUserTokens AS utk WHERE utk.token_type_id = " + tokenId + " AND utk.is_active = 1  AND '" + currDate + "' BETWEEN IFNULL(utk.valid_from, '1900-01-01') AND IFNULL(utk.valid_to, '" + currDate + "') GROUP BY user_id ) AS UTK ON UTK.user_id = U.user_id ";
        }

        // Returns Users Signed In
        internal static string SignedInUsersQuery(string searchString, string logOffTimeOff, int zoneId)
        {
            string sql;

            // Each fragment defaults to empty, so the final interpolation simply omits any part
            // whose condition is not met.
            string isSearchString = "";
            string IsSingleUserModeJoin = "";
            string IsSingleUserModeFilter = "";
            string zoneFilter = "";
            string qualificationNoInTimeQuery = "";
            string qualificationSubQuery = "";

            // A null or empty search adds no filter. An all-digit term matches anywhere in
            // user_id, so 12 finds users 12, 112 and 1203. Any other term is trimmed and matched
            // against the FullName alias, which SQLite allows in WHERE.
            if (!string.IsNullOrEmpty(searchString))
            {
                if (CommonUtil.IsHasOnlyNumeric(searchString))
                {
                    isSearchString = " AND (U.user_id LIKE '%" + EscapeSql(searchString) + "%') ";
                }
                else
                {
                    searchString = searchString.Trim();
                    isSearchString = " AND (FullName LIKE '%" + EscapeSql(searchString) + "%') ";
                }
            }

            // Only YesParamTrue adds the device token join here. The WHERE filter then keeps rows
            // whose joined token is of the Device type and whose token_number equals a tblDevices
            // device_id. Users without such a token drop out of the list.
            if (AppSettingsRepository.GetInstance().IsSingleUserMode == (int)DonSingleUserMode.YesParamTrue)
            {
                IsSingleUserModeJoin = " LEFT JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                IsSingleUserModeJoin += " JOIN tblDevices as D ON D.device_id = tfp.token_number ";
                IsSingleUserModeFilter = " AND tfp.token_type_id = " + ((int)DonTokenTypeName.Device).ToString();
            }

            // A negative zoneId means no zone filter; for example, -1 lists every zone. A value of
            // 0 or above keeps only logs whose geolocation login zone matches.
            if (zoneId >= 0)
            {
                zoneFilter = " AND Z.zone_id = " + zoneId + " ";
            }

            GetQueryForOperativeName(out string getOperativeName, out string getOperativeTradeName);

            // Today's date without a time part. The qualification subqueries compare
            // qualification_enddate with it as text using <, so a qualification ending today is
            // not yet counted as expired.
            string to_day = AppDateTime.GetCurrentDateTimeString(DateTime.Now, "yyyy-MM-dd");

            // With qualification checks on, the ExpiredQualificationsCount column and its LEFT
            // JOIN are added together; the column would be unresolved without the join. Archived
            // rows are excluded unless CheckQualificationsIncludingArchived is set. There is no
            // IFNULL, so a user with no expired qualification gets NULL rather than 0.
            if (AppSettingsRepository.GetInstance().CheckQualifications > 0)
            {
                qualificationNoInTimeQuery = " UQ.ExpiredQualificationsCount, ";
                if (!AppSettingsRepository.GetInstance().CheckQualificationsIncludingArchived)
                {
                    qualificationSubQuery = $" LEFT JOIN ( SELECT user_id, COUNT(*) AS ExpiredQualificationsCount FROM tblUserQualifications WHERE is_archived= 0 AND  qualification_enddate < '{to_day}' GROUP BY user_id ) AS UQ ON UQ.user_id = U.user_id";
                }
                else
                {
                    qualificationSubQuery = $" LEFT JOIN ( SELECT user_id, COUNT(*) AS ExpiredQualificationsCount FROM tblUserQualifications WHERE  qualification_enddate < '{to_day}' GROUP BY user_id ) AS UQ ON UQ.user_id = U.user_id";
                }
            }

            // Each row is an open time log (logoff_date IS NULL) of a user in an active supplier.
            // Because S is joined on T.supplier_id, a user without a log finds no supplier and is
            // left out. is_over_time is true when login_date is at or before logOffTimeOff,
            // compared as text. Zone and login image come from LEFT JOINs, so they are NULL when
            // missing. The newest sign-ins come first.
            sql = "SELECT " + USER_SELECTED_COLUMNS + $"{getOperativeTradeName} S.supplier_name, T.login_date, Z.zone_name, Z.zone_id, TI.login_image, T.login_device_id, {qualificationNoInTimeQuery}NOT (T.login_date > '{logOffTimeOff}') as is_over_time " + "  FROM tblUsers as U" + "  LEFT JOIN tblTimeLogs as T ON U.user_id = T.user_id" + $"  JOIN tblSuppliers as S ON S.supplier_id = T.supplier_id {IsSingleUserModeJoin}" + " LEFT JOIN tblTimeLogsGeoLocation as TG ON TG.time_id = T.time_id " + $" LEFT JOIN tblLocationZones as Z ON TG.login_zone_id = Z.zone_id LEFT JOIN tblTimeLogsImages as TI ON TI.time_id = T.time_id{qualificationSubQuery}{getOperativeName}" + $" WHERE  S.is_active = 1 {IsSingleUserModeFilter} AND T.logoff_date IS NULL {isSearchString}{zoneFilter} ORDER BY T.login_date DESC";

            return sql;
        }

        // Returns count of Users Signed In
        internal static string AllSignedInUsersCountQuery()
        {
            string sql;
            string IsSingleUserModeJoin = "";
            string IsSingleUserModeFilter = "";

            // Uses the same single user mode join and filter as SignedInUsersQuery, but no search,
            // zone or qualification parts. COUNT(DISTINCT U.user_id) counts a user with two open
            // logs once, and the result is a single row with a Count column.
            if (AppSettingsRepository.GetInstance().IsSingleUserMode == (int)DonSingleUserMode.YesParamTrue)
            {
                IsSingleUserModeJoin = " LEFT JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                IsSingleUserModeJoin += " JOIN tblDevices as D ON D.device_id = tfp.token_number ";
                IsSingleUserModeFilter = " AND tfp.token_type_id = " + ((int)DonTokenTypeName.Device).ToString();
            }

            sql = "SELECT COUNT(DISTINCT U.user_id) as Count " + " FROM tblUsers as U" + "  LEFT JOIN tblTimeLogs as T ON U.user_id = T.user_id" + $"  JOIN tblSuppliers as S ON S.supplier_id = T.supplier_id {IsSingleUserModeJoin}" + $" WHERE  S.is_active = 1 {IsSingleUserModeFilter} AND T.logoff_date IS NULL ";

            return sql;
        }

        // Gets list of users for Sign In
        public static string GetUserSignInListQuery(string searchString, string timeOut)
        {
            string operativeSearch = "";
            string operativeTokenTypeIdSelect = "";
            string operativeJoin = "";
            string operativeTokenTypeIdFilter = "";
            string operativeGroupBy = "";
            // Current local time with seven fractional digits, compared as text with
            // tfp.valid_from and valid_to. A token is in force when valid_from is at or before now
            // and valid_to is at or after now; a NULL bound counts as open.
            string current_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff");

            GetQueryForOperativeName(out string operativeTradeJoin, out string operativeTradeSelect);
            GetQueryForIsDirOperative(out string operativeDirSelect, out string operativeDirJoin);

            // The term is used without an empty check. An empty string gives LIKE '%%' on either
            // branch, which matches every non-null value, so the list is not narrowed.
            if (CommonUtil.IsHasOnlyNumeric(searchString))
            {
                operativeSearch = " AND (U.user_id LIKE '%" + EscapeSql(searchString) + "%') ";
            }
            else
            {
                searchString = searchString.Trim();
                operativeSearch = " AND (FullName LIKE '%" + EscapeSql(searchString) + "%') ";
            }
            // Both single user mode values inner join tokens to tblDevices and filter by the
            // configured sign-in token type and its validity window. Only users holding a current
            // token whose number is a device id are listed, and no grouping is needed because
            // nothing is aggregated. Any IsSingleUserMode value other than these two and Unknown
            // leaves every token fragment empty.
            switch (AppSettingsRepository.GetInstance().IsSingleUserMode)
            {
                case (int)DonSingleUserMode.YesParamTrue:
                case (int)DonSingleUserMode.YesParamFalse:
                    operativeTokenTypeIdSelect = "";
                    operativeJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                    operativeJoin += " JOIN tblDevices as D ON D.device_id = tfp.token_number ";
                    operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                        $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                        $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                    operativeGroupBy = "";
                    break;

                case (int)DonSingleUserMode.Unknown:
                    // For Unknown, the manual sign-in setting decides, and its own Unknown value
                    // adds nothing. The default label stands before the named cases but runs only
                    // for values no case matches: it inner joins tokens without devices, selects
                    // max(retry_count) and groups with SignInListGroupBy. AppForPIV moves the same
                    // conditions into the LEFT JOIN's ON clause, so users without a current token
                    // stay listed with NULL token columns. The last named case clears every
                    // fragment.
                    switch (AppSettingsRepository.GetInstance().ManualSignin) // Manual sign in details
                    {
                        case (int)DonManualSignIn.Unknown:
                            break;

                        default:
                            operativeTokenTypeIdSelect = " tfp.token_type_id, max(tfp.retry_count) as retry_count, tfp.token_number, ";
                            operativeJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                            operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                                                                   $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                                                                   $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                            operativeGroupBy = SignInListGroupBy;
                            break;
                        case (int)DonManualSignIn.AppForPIV:
                            operativeTokenTypeIdSelect = " tfp.token_type_id, max(tfp.retry_count) as retry_count, tfp.token_number, ";
                            operativeJoin = " LEFT JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id " +
                                " AND tfp.is_active = 1  AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                                $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                                $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                            operativeGroupBy = SignInListGroupBy;
                            operativeTokenTypeIdFilter = "";
                            break;
                        case (int)DonManualSignIn.BomgarForPIV:
                            operativeTokenTypeIdSelect = "";
                            operativeJoin = "";
                            operativeTokenTypeIdFilter = "";
                            operativeGroupBy = "";
                            break;
                    }
                    break;
                default:
                    break;
            }

            // The same NOT IN subquery appears in the select and in the WHERE, so every row
            // returned has IsSignInItem true. Users with an open log that began after timeOut are
            // excluded, while an open log at or before timeOut does not block sign-in. Fragments
            // are joined in the order dir, token, trade, and names are sorted case-insensitively
            // through LOWER.
            string sql = "SELECT " + USER_SELECTED_COLUMNS
                + $"{operativeTradeSelect} S.supplier_name, {operativeTokenTypeIdSelect}{operativeDirSelect}"
                + $" (U.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '{timeOut}')) AS IsSignInItem "
                + " FROM tblUsers as U"
                + $"  JOIN tblSuppliers as S ON U.supplier_id = S.supplier_id {operativeDirJoin}{operativeJoin}{operativeTradeJoin}"
                + " WHERE U.is_active = 1 AND S.is_active = 1 " + operativeTokenTypeIdFilter + operativeSearch
                + $" AND U.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '{timeOut}') "
                + operativeGroupBy + " ORDER BY LOWER(U.first_name), LOWER(U.last_name)";
            return sql;
        }

        // Gets list of users for Sign Out
        public static string GetUserSignOutListQuery(string searchString, string timeOut)
        {
            // The search and token fragments follow the same rules as in GetUserSignInListQuery;
            // only the final statement differs.
            string operativeSearch = "";
            string operativeTokenTypeIdSelect = "";
            string operativeJoin = "";
            string operativeTokenTypeIdFilter = "";
            string operativeGroupBy = "";
            string current_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff");

            GetQueryForOperativeName(out string operativeTradeJoin, out string operativeTradeSelect);
            GetQueryForIsDirOperative(out string operativeDirSelect, out string operativeDirJoin);

            if (CommonUtil.IsHasOnlyNumeric(searchString))
            {
                operativeSearch = " AND (U.user_id LIKE '%" + EscapeSql(searchString) + "%') ";
            }
            else
            {
                searchString = searchString.Trim();
                operativeSearch = " AND (FullName LIKE '%" + EscapeSql(searchString) + "%') ";
            }
            switch (AppSettingsRepository.GetInstance().IsSingleUserMode)
            {
                case (int)DonSingleUserMode.YesParamTrue:
                case (int)DonSingleUserMode.YesParamFalse:
                    operativeTokenTypeIdSelect = "";
                    operativeJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                    operativeJoin += " JOIN tblDevices as D ON D.device_id = tfp.token_number ";
                    operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                        $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                        $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                    operativeGroupBy = "";
                    break;

                case (int)DonSingleUserMode.Unknown:
                    switch (AppSettingsRepository.GetInstance().ManualSignin) // Manual sign in details
                    {
                        case (int)DonManualSignIn.Unknown:
                            break;

                        default:
                            operativeTokenTypeIdSelect = " tfp.token_type_id, max(tfp.retry_count) as retry_count, tfp.token_number, ";
                            operativeJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                            operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                                                                   $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                                                                   $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                            operativeGroupBy = SignInListGroupBy;
                            break;
                        case (int)DonManualSignIn.AppForPIV:
                            operativeTokenTypeIdSelect = " tfp.token_type_id, max(tfp.retry_count) as retry_count, tfp.token_number, ";
                            operativeJoin = " LEFT JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id " +
                                " AND tfp.is_active = 1  AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                                $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                                $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                            operativeGroupBy = SignInListGroupBy;
                            operativeTokenTypeIdFilter = "";
                            break;
                        case (int)DonManualSignIn.BomgarForPIV:
                            operativeTokenTypeIdSelect = "";
                            operativeJoin = "";
                            operativeTokenTypeIdFilter = "";
                            operativeGroupBy = "";
                            break;
                    }
                    break;
                default:
                    break;
            }

            // Here tblTimeLogs is inner joined and limited to open logs that began after timeOut,
            // the opposite of the sign-in list, so every row has IsSignInItem false. Because
            // T.login_date is selected, a user with two such logs yields two rows unless a
            // grouping branch applies. The supplier comes from the user's supplier_id, not from
            // the log's.
            string sql = "SELECT " + USER_SELECTED_COLUMNS
                + $"{operativeTradeSelect}{operativeTokenTypeIdSelect} T.login_date, S.supplier_name, {operativeDirSelect}"
                + $" (U.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '{timeOut}')) AS IsSignInItem "
                + " FROM tblUsers as U"
                + "  JOIN tblTimeLogs as T ON U.user_id = T.user_id"
                + $"  JOIN tblSuppliers as S ON S.supplier_id = U.supplier_id {operativeDirJoin}{operativeJoin}{operativeTradeJoin}"
                + $" WHERE U.is_active = 1 AND S.is_active = 1 {operativeTokenTypeIdFilter}"
                + " AND T.logoff_date IS NULL "
                + $" AND T.login_date > '{timeOut}'{operativeSearch}{operativeGroupBy}"
                + " ORDER BY U.first_name COLLATE NOCASE, U.last_name COLLATE NOCASE";
            return sql;
        }

        // Gets user details using Pin. Used for single user mode app sign in
        public static string GetUserQueryUsingPin(string pin, string timeOut)
        {
            // The pin is matched differently by setting. In single user mode, the BomgarForUserId
            // case and the last named case, it is compared to U.user_id. In the default and
            // AppForPIV manual cases, it is compared to tfp.token_number. When ManualSignin is
            // Unknown, or IsSingleUserMode has any other value, pinFilter stays empty and the
            // query is not narrowed by the pin.
            string pinFilter = "";
            string operativeTokenTypeIdSelect = "";
            string operativeJoin = "";
            string operativeTokenTypeIdFilter = "";

            string current_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff");

            GetQueryForOperativeName(out string operativeTradeJoin, out string operativeTradeSelect);
            GetQueryForIsDirOperative(out string operativeDirSelect, out string operativeDirJoin);

            switch (AppSettingsRepository.GetInstance().IsSingleUserMode)
            {
                case (int)DonSingleUserMode.YesParamTrue: // If single user mode is set
                case (int)DonSingleUserMode.YesParamFalse:
                    pinFilter = " AND U.user_id = '" + EscapeSql(pin) + "' ";
                    operativeTokenTypeIdSelect = "";
                    operativeJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                    operativeJoin += " JOIN tblDevices as D ON D.device_id = tfp.token_number ";
                    operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                        $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                        $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                    break;

                case (int)DonSingleUserMode.Unknown: // Manual sign in details
                    // Unlike the list builders, the manual cases select tfp.retry_count without
                    // max and add no GROUP BY, so a user with several matching tokens gives
                    // several rows. In AppForPIV, the token conditions sit in the LEFT JOIN, but
                    // the pin filter on tfp.token_number in WHERE still keeps only rows with a
                    // matching current token. The last named case joins no tokens.
                    switch (AppSettingsRepository.GetInstance().ManualSignin)
                    {
                        case (int)DonManualSignIn.Unknown:
                            break;

                        default:
                            pinFilter = " AND tfp.token_number = '" + EscapeSql(pin) + "' ";
                            operativeTokenTypeIdSelect = " tfp.token_type_id, tfp.retry_count, tfp.token_number, ";
                            operativeJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                            operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                                                                   $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                                                                   $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                            break;
                        case (int)DonManualSignIn.BomgarForUserId:
                            pinFilter = " AND U.user_id = '" + EscapeSql(pin) + "' ";
                            operativeTokenTypeIdSelect = " tfp.token_type_id, tfp.retry_count, tfp.token_number, ";
                            operativeJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                            operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                                $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                                $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                            break;
                        case (int)DonManualSignIn.AppForPIV:
                            pinFilter = " AND tfp.token_number = '" + EscapeSql(pin) + "' ";
                            operativeTokenTypeIdSelect = " tfp.token_type_id, tfp.retry_count, tfp.token_number, ";
                            operativeJoin = " LEFT JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                            operativeJoin += " AND tfp.is_active = 1  AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                                                                   $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                                                                   $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
                            operativeTokenTypeIdFilter = "";
                            break;
                        case (int)DonManualSignIn.BomgarForPIV:
                            pinFilter = " AND U.user_id = '" + EscapeSql(pin) + "' ";
                            operativeTokenTypeIdSelect = "";
                            operativeJoin = "";
                            operativeTokenTypeIdFilter = "";
                            break;
                    }
                    break;
                default:
                    break;
            }

            // tblTimeLogs is LEFT joined with the open-log and timeOut conditions in its ON
            // clause. A user who is not signed in therefore still appears, with NULL login_date
            // and IsSignInItem true. A signed-in user appears with the log's login_date and
            // IsSignInItem false.
            string sql = "SELECT " + USER_SELECTED_COLUMNS
                + operativeTradeSelect + operativeTokenTypeIdSelect + $" T.login_date, S.supplier_name, {operativeDirSelect}"
                + $" (U.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '{timeOut}')) AS IsSignInItem "
                + " FROM tblUsers AS U"
                + $"  JOIN tblSuppliers AS S ON S.supplier_id = U.supplier_id {operativeDirJoin}"
                + " LEFT JOIN tblTimeLogs AS T ON U.user_id = T.user_id "
                + $" AND T.logoff_date IS NULL AND T.login_date > '{timeOut}'{operativeJoin}{operativeTradeJoin}"
                + $" WHERE U.is_active = 1 AND S.is_active = 1 {operativeTokenTypeIdFilter}{pinFilter} ORDER BY U.first_name COLLATE NOCASE, U.last_name COLLATE NOCASE";
            return sql;
        }

        // Finds operative using user id or mobile number. Used in Edit User screen
        public static string FindOperativesQuery(string searchString, string timeOut, bool isEditUser = false)
        {
            string operativeTokenJoin = "";
            string operativeSearch = "";
            string operativeJoin = "";
            string operativeTokenTypeIdFilter = "";
            string tokenCountSelect = "";

            string current_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff");
            // The token type counted depends on whether a fingerprint sensor is present:
            // single-auth fingerprint when one is, dual-auth otherwise. The count itself comes
            // from GetTokenCountQuery.
            int tokenTypeId = LocalPropertiesStorage.GetIsSensorPresent() ? (int)TokensDetail.FingerPrintSingleAuth : (int)TokensDetail.FingerPrintDualAuth;

            GetQueryForOperativeName(out string operativeTradeJoin, out string operativeTradeSelect);
            GetQueryForIsDirOperative(out string operativeDirSelect, out string operativeDirJoin);

            // Here the term is trimmed before the digit test, so padded digits still take the
            // numeric path. Digits match user_id or mobile; other text matches FullName or the
            // supplier name. A null or empty term adds no filter.
            if (!string.IsNullOrEmpty(searchString))
            {
                searchString = searchString.Trim();
                if (CommonUtil.IsHasOnlyNumeric(searchString))
                {
                    operativeSearch = " AND (U.user_id LIKE '%" + EscapeSql(searchString) + "%' OR U.mobile LIKE '%" + EscapeSql(searchString) + "%') ";
                }
                else
                {
                    operativeSearch = " AND (FullName LIKE '%" + EscapeSql(searchString) + "%' OR S.supplier_name LIKE '%" + EscapeSql(searchString) + "%') ";
                }
            }

            // With no timeOut, the query has neither the login_date and IsSignInItem columns nor
            // the time log join, so callers reading those columns must pass a timeOut. With one,
            // the LEFT JOIN keeps users who have no open log after timeOut.
            if (!string.IsNullOrEmpty(timeOut))
            {
                tokenCountSelect = " T.login_date, " + " (U.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '" + timeOut + "')) AS IsSignInItem, ";
                operativeJoin = " LEFT JOIN tblTimeLogs AS T ON U.user_id = T.user_id " + $" AND T.logoff_date IS NULL AND T.login_date > '{timeOut}'";
            }

            // The device token join and filter apply only when all three hold: editing, single
            // user mode on (any value above Unknown), and the Xamarin.Forms device idiom is Phone.
            // Other idioms editing the same user see every active user.
            if (isEditUser && AppSettingsRepository.GetInstance().IsSingleUserMode > (int)DonSingleUserMode.Unknown && Device.Idiom == TargetIdiom.Phone)
            {
                operativeTokenJoin = " JOIN tblUserTokens as tfp ON U.user_id = tfp.user_id ";
                operativeTokenJoin += " JOIN tblDevices as D ON D.device_id = tfp.token_number ";
                operativeTokenTypeIdFilter = " AND tfp.is_active = 1 AND tfp.token_type_id = " + AppSettingsRepository.GetInstance().SignInTokenTypeNameId +
                    $" AND (tfp.valid_to >= '{current_time}' OR tfp.valid_to IS NULL) " +
                    $" AND (tfp.valid_from <= '{current_time}' OR tfp.valid_from IS NULL) ";
            }

            // The select list runs straight into GetTokenCountQuery, which supplies TokenCount and
            // the FROM clause, so everything after it must be joins. current_time also serves as
            // the date for its validity window, so full timestamps are compared.
            string sql = "SELECT " + USER_SELECTED_COLUMNS
                + $"{operativeTradeSelect} S.supplier_name, "
                + operativeDirSelect
                + tokenCountSelect
                + GetTokenCountQuery(tokenTypeId, current_time)
                + " JOIN tblSuppliers AS S ON S.supplier_id = U.supplier_id "
                + operativeTokenJoin
                + operativeDirJoin
                + operativeJoin
                + operativeTradeJoin
                + $" WHERE U.is_active = 1 AND S.is_active = 1 {operativeSearch}{operativeTokenTypeIdFilter}" + " ORDER BY U.first_name COLLATE NOCASE, U.last_name COLLATE NOCASE";
            return sql;
        }

        // Gets operative type based on search string. Used for filter screen
        public static string GetOperativeTypeQuery(string searchString)
        {
            // A null search adds no filter, while an empty string gives LIKE '%%' and matches
            // every non-null name. The inner join on tblDevices keeps only user types whose
            // client_id is a device's client. Columns are renamed id and name and sorted by name.
            string sql = "";

            string appendTemp = "";
            if (searchString != null)
            {
                appendTemp = " AND UT.user_type_name LIKE '%" + EscapeSql(searchString) + "%' ";
            }

            sql = "SELECT UT.user_type_id AS id ,UT.user_type_name AS name FROM tblUserTypes AS UT INNER JOIN tblDevices AS D ON D.client_id = UT.client_id  WHERE UT.is_active = 1" + appendTemp + " ORDER BY name";
            return sql;
        }

        // Returns query to get Amazon credentials
        public static string GetAmazonCredentialsQuery()
        {
            // Returns every row and column of the credentials table, with no filter or ordering.
            return "SELECT * FROM tblAmazonCredentials";
        }

        // Gets operative trade based on search string. Used for filter screen
        public static string GetOperativeTradeTypeQuery(string searchString)
        {
            // Same shape as GetOperativeTypeQuery, but over tblTrades. Null adds no filter, and
            // only trades of a device's client are returned, as id and name.
            string sql = "";

            string appendTemp = "";
            if (searchString != null)
            {
                appendTemp = " AND T.trade_name LIKE '%" + EscapeSql(searchString) + "%' ";
            }

            sql = "SELECT T.trade_id AS id , T.trade_name AS name FROM tblTrades AS T INNER JOIN tblDevices AS D ON D.client_id = T.client_id  WHERE T.is_active = 1" + appendTemp + " ORDER BY name";
            return sql;
        }

        // Checks if user is logged for today?
        internal static string UserSignedInTodayQuery(int userId, string lastPossibleLogin)
        {
            // userId is an int, so it is inlined unquoted. Any log for the user that began after
            // lastPossibleLogin matches, whether open or closed. An empty result means none;
            // several logs give several login_date rows.
            string sql = "SELECT login_date " + " FROM tblUsers as U, tblTimeLogs as T " + " WHERE U.user_id = T.user_id " + " AND U.user_id =  " + userId.ToString() + $" AND T.login_date > '{lastPossibleLogin}'";

            return sql;
        }

        /// <summary>
        /// Fixed statements with ? placeholders. SelectTypeName binds a client id and returns
        /// active visit types sorted by visit_name. SelectVisitTypeName binds a user id and returns
        /// the visit type row that user references.
        /// </summary>
        public static class VisitType
        {
            // Get type name from visit type id
            public static string SelectTypeName = "SELECT * FROM tblVisitTypes WHERE is_active = 1 AND client_id = ? ORDER BY visit_name";

            // Gets visit type based on user id
            public static string SelectVisitTypeName = "SELECT VT.* FROM tblVisitTypes AS VT JOIN tblUsers AS U ON VT.visit_type_id = U.visit_type_id WHERE user_id = ?";
        }

        /// <summary>
        /// SelectHSTextByLocationClient binds the location id and then the client id, in that
        /// order. SelectSignOutHours has no placeholder and returns one auto_signout_hours value
        /// per device row joined to its location.
        /// </summary>
        public static class Locations
        {
            // Gets health and safety text from location
            public static string SelectHSTextByLocationClient = "SELECT hs_text FROM tblLocations WHERE location_id = ? AND client_id = ?";

            // Gets auto sign out hours from locations
            public static string SelectSignOutHours = "SELECT l.auto_signout_hours FROM tblLocations as l JOIN tblDevices as d ON d.location_id = l.location_id ";
        }

        /// <summary>
        /// Statements over tblDevices, with no placeholders; device and client filtering is left to
        /// the table contents.
        /// </summary>
        public static class DeviceQueries
        {
            // Used for global and local device settings
            public static string getLocalConfigDeviceSetting = "SELECT config_settings FROM tblDevices";

            /// <summary>
            /// Puts any global setting text in front of the device's own. IFNULL makes a missing
            /// tblDeviceConfig row contribute an empty string, but SQLite's || yields NULL when
            /// either side is NULL, so a NULL D.config_settings makes the whole result NULL.
            /// </summary>
            public static string getGlobalAndLocalConfigDeviceSetting = "SELECT IFNULL(DC.global_config_settings,'') || D.config_settings as config_settings FROM tblDevices AS D LEFT JOIN tblDeviceConfig AS DC ON D.client_id = DC.client_id AND D.device_model_id = DC.device_model_id";

            /// <summary>
            /// Returns all device columns, without any join.
            /// </summary>
            public static string SelectDevice = "SELECT * FROM tblDevices";

            /// <summary>
            /// Same global-plus-local config_settings column as above, followed by explicit device
            /// columns. The last four columns are unqualified and resolve to whichever joined table
            /// defines them.
            /// </summary>
            public static string getDeviceTableWithGlobalSetting = "SELECT IFNULL(DC.global_config_settings,'') || D.config_settings AS config_settings, D.device_id, D.client_id, D.device_unique_id, D.is_active, D.location_id, D.zone_id, D.mobile_number, D.pin, D.os, D.software_version, D.sync_freq, D.software_version_url, D.is_update_available, D.device_model_id, software_user_api_token, software_app_secret, software_update_group, software_version_url_encrypt " + " FROM tblDevices AS D LEFT JOIN tblDeviceConfig AS DC ON D.client_id = DC.client_id" +
                " AND D.device_model_id = DC.device_model_id";
        }

        // Return for query related to CSCS in MainPageViewModel.cs
        public static class CSCSQueries
        {
            public static string QueryGetValidCardByUserId(int userId)
            {
                // Uses DateTime.Now directly, date only. valid_from and valid_to are compared as
                // text, so the card must be in force today. Both card token types, Card and
                // DualAuthCardNumber, are included.
                string current_date = DateTime.Now.ToString("yyyy-MM-dd");
                string sql = $" SELECT * FROM tblUserTokens as c WHERE is_active = 1 AND c.user_id = {userId} AND (c.token_type_id = {(int)DonTokenTypeName.Card} OR c.token_type_id = {(int)DonTokenTypeName.DualAuthCardNumber}) and (valid_from <= '{current_date}' or valid_from is null) and (valid_to >= '{current_date}' or valid_to is null)";

                return sql;
            }

            public static string InvalidateCardByUserId(int userId)
            {
                string current_date = DateTime.Now.ToString("yyyy-MM-dd");
                // Its WHERE matches QueryGetValidCardByUserId's, so it deactivates exactly the
                // rows that query returns for the same user on the same day. Rows already inactive
                // or outside the window are left as they are.
                string sql = $" UPDATE tblUserTokens SET is_active = 0 WHERE is_active = 1 AND user_id = {userId} AND (token_type_id = {(int)DonTokenTypeName.Card} OR token_type_id = {(int)DonTokenTypeName.DualAuthCardNumber}) and (valid_from <= '{current_date}' or valid_from is null) and (valid_to >= '{current_date}' or valid_to is null)";

                return sql;
            }

            // Used in CardRegistrationViewModel.cs
            public static string QueryUserCardValid(string cardNumber)
            {
                // A substring match on token_number, so a partial number such as 123 also finds
                // 451234. No active or date condition is applied, so inactive and expired card
                // tokens are returned too.
                string sql = " SELECT * " + " FROM tblUserTokens as c  WHERE c.token_number like " + "'%" + EscapeSql(cardNumber) + "%'" + $" AND (c.token_type_id = {(int)DonTokenTypeName.Card} OR c.token_type_id = {(int)DonTokenTypeName.DualAuthCardNumber})";
                return sql;
            }

            // Used in CardRegistrationViewModel.cs
            public static string QueryCardNumberFromUserIdForDualAuth(int userID)
            {
                // Returns the user's active DualAuthCardNumber tokens, with no date check; a user
                // with several such tokens gives several rows.
                string sql = "SELECT token_number " + " FROM tblUserTokens " + $"  WHERE user_id = {userID.ToString()}" + $" AND token_type_id = {(int)DonTokenTypeName.DualAuthCardNumber} AND is_active = 1";

                return sql;
            }

            // Used in MainPageViewModel.cs
            public static string QueryUserSignInOutQueryFromCSCSCard(string cardNumber, string timeOut, bool includeInactive)
            {
                // When includeInactive is false, the active-user condition is added. When true,
                // deactivated users are kept, so the caller can still identify the card holder.
                string appendString = "";

                GetQueryForOperativeName(out string operativeJoinQuery, out string operativeSelectQuery);
                GetQueryForIsDirOperative(out string operativeDirSelectQuery, out string operativeDirJoinQuery);

                if (!includeInactive)
                {
                    appendString = " AND U.is_active = 1";
                }

                // tblSuppliers and tblUserTokens are LEFT joined, but the WHERE conditions on
                // S.is_active and the UTK columns still require a matching supplier and card
                // token. Token validity is returned as valid_from, valid_to and isTokenActive
                // rather than filtered, so the caller decides whether the card is usable. The time
                // log join keeps its conditions in ON, so users not signed in still appear.
                string sql = "SELECT " + USER_SELECTED_COLUMNS
                    + $"{operativeSelectQuery} T.login_date, S.supplier_name, "
                    + " UTK.token_type_id, UTK.valid_from , UTK.valid_to, UTK.is_active as isTokenActive,"
                    + $"{operativeDirSelectQuery} (U.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '{timeOut}')) AS IsSignInItem "
                    + " FROM tblUsers AS U"
                    + $"  LEFT JOIN tblSuppliers AS S ON S.supplier_id = U.supplier_id {operativeDirJoinQuery} LEFT JOIN tblUserTokens AS UTK ON UTK.user_id = U.user_id LEFT JOIN tblTimeLogs AS T ON U.user_id = T.user_id "
                    + $" AND T.logoff_date IS NULL AND T.login_date > '{timeOut}' LEFT JOIN tblFPSensor_Users AS FP ON U.user_guid = FP.user_guid {operativeJoinQuery} WHERE S.is_active = 1{appendString}"
                    + $" AND UTK.token_number like '%{EscapeSql(cardNumber)}%'"
                    + $" AND (UTK.token_type_id = {(int)DonTokenTypeName.Card} OR UTK.token_type_id = {(int)DonTokenTypeName.DualAuthCardNumber})"
                    + " ORDER BY U.first_name COLLATE NOCASE, U.last_name COLLATE NOCASE";
                return sql;
            }

            // Returns user details using Card number CSCS
            public static string GetUserDetailQueryFromCSCSCard(string cardNumber, bool includeInactive)
            {
                // Same card lookup and validity columns as QueryUserSignInOutQueryFromCSCSCard,
                // but without the time log join, so it returns no login_date or IsSignInItem.
                string appendString = "";

                if (!includeInactive)
                {
                    appendString = " AND U.is_active = 1";
                }

                GetQueryForOperativeName(out string operativeJoinQuery, out string operativeSelectQuery);
                GetQueryForIsDirOperative(out string operativeDirSelectQuery, out string operativeDirJoinQuery);

                string sql = "SELECT " + USER_SELECTED_COLUMNS
                    + $"{operativeSelectQuery} S.supplier_name, "
                    + $"{operativeDirSelectQuery} UTK.token_type_id, UTK.valid_from , UTK.valid_to, UTK.is_active as isTokenActive "
                    + " FROM tblUsers AS U"
                    + $"  LEFT JOIN tblSuppliers AS S ON S.supplier_id = U.supplier_id {operativeDirJoinQuery} LEFT JOIN tblUserTokens AS UTK ON UTK.user_id = U.user_id LEFT JOIN tblFPSensor_Users AS FP ON U.user_guid = FP.user_guid {operativeJoinQuery} WHERE S.is_active = 1{appendString}"
                    + " AND UTK.token_number like " + "'%" + EscapeSql(cardNumber) + "%'"
                    + $" AND (UTK.token_type_id = {(int)DonTokenTypeName.Card} OR UTK.token_type_id = {(int)DonTokenTypeName.DualAuthCardNumber})"
                    + " ORDER BY U.first_name COLLATE NOCASE, U.last_name COLLATE NOCASE";

                return sql;
            }
        }

        /// <summary>
        /// Fixed statements use ? placeholders that the caller binds in order. The template queries
        /// with three placeholders compare COALESCE(valid_from, early date) with the first
        /// (valid_from must be at or before it), substitute the second for a missing valid_to, and
        /// require the result to be at or after the third. Binding the current time to all three
        /// makes a NULL valid_to count as open-ended. Those queries keep users with more than one
        /// qualifying fingerprint token numbered 21 to 30 whose guid is not yet in
        /// tblFPSensor_Users.
        /// </summary>
        public static class FingerPrintQueries
        {
            /// <summary>
            /// Binds a token number and then a token type id. Here UT is tblUserTokens, and LIMIT 1
            /// returns at most one user even if several hold the token.
            /// </summary>
            public const string QGetUserIDAssociatedWithToken = "SELECT U.user_id FROM tblUsers AS U INNER JOIN tblUserTokens AS UT ON U.user_id = UT.user_id WHERE UT.token_number = ? AND UT.token_type_id = ? LIMIT 1";
            /// <summary>
            /// These two map between a user id and a sensor row ID through user_guid, each
            /// returning at most one row.
            /// </summary>
            public const string QSensorIDFromUserID = "SELECT fp.ID FROM tblFPSensor_Users fp LEFT JOIN tblUsers u on u.user_guid = fp.user_guid WHERE u.user_id = ? LIMIT 1";
            public const string QuserIDFromSensorID = "SELECT u.user_id FROM tblFPSensor_Users fp LEFT JOIN tblUsers u on u.user_guid = fp.user_guid WHERE fp.ID = ? LIMIT 1";
            public const string QuserUserGuid = "SELECT user_guid FROM tblUsers WHERE user_id = ? LIMIT 1";
            /// <summary>
            /// Updates a sensor row's revision_no; the revision is bound first and the row ID
            /// second.
            /// </summary>
            public const string QUpdateUserInSensorMappingTable = "UPDATE tblFPSensor_Users SET revision_no = ? WHERE ID = ? ";
            /// <summary>
            /// Inserts user_guid and then revision_no; no ID is supplied here.
            /// </summary>
            public const string QInsertUserInSensorMappingTable = "INSERT INTO tblFPSensor_Users (user_guid, revision_no) VALUES (?, ?)";
            public const string QDeleteUserInSensorMappingTable = "DELETE FROM tblFPSensor_Users WHERE ID = ? ";
            public const string QDeleteAllUserInSensorMappingTable = "DELETE FROM tblFPSensor_Users WHERE ID = sensorId ";
            /// <summary>
            /// Returns one row holding the number of sensor mapping rows.
            /// </summary>
            public const string QFPSensorCount = "SELECT count(*) as count FROM tblFPSensor_Users";
            /// <summary>
            /// Binds token_data, token_number, revision_no and then user_token_id, in that order.
            /// </summary>
            public const string QUpdateUserTokens = "UPDATE tblUserTokens set token_data = ?, token_number = ?, revision_no = ? where user_token_id = ?";
            /// <summary>
            /// Despite its name, it binds a sensor row ID, and its text is the same as
            /// QuserIDFromSensorID.
            /// </summary>
            public const string QGetUserIdFromGuid = "SELECT u.user_id FROM tblFPSensor_Users fp LEFT JOIN tblUsers u on u.user_guid = fp.user_guid WHERE fp.ID = ? LIMIT 1";
            public const string QGetUserGuidOfSensorId = "SELECT user_guid FROM tblFPSensor_Users WHERE ID = ?";
            /// <summary>
            /// Lists each user id that has a sensor row. The inner join skips sensor rows whose
            /// guid matches no user.
            /// </summary>
            public const string QGetSensorUsers = "SELECT DISTINCT u.user_id FROM tblFPSensor_Users fp INNER JOIN tblUsers u on u.user_guid = fp.user_guid";
            public const string QRemoveUserByGuid = "DELETE FROM tblFPSensor_Users where user_guid = ?";
            /// <summary>
            /// Returns FullName first and then every tblUsers column for one user id.
            /// </summary>
            public const string QSelectUserDetails = "SELECT first_name || ' ' || last_name AS FullName, * FROM tblUsers WHERE user_id = ?";

            // Returns user details using the sensor id of the fingerprint
            public static string GetUserDetailQueryFromFp(string sensorId, string timeOut, bool isSignInOrOut)
            {
                // When isSignInOrOut is true, the U.is_active condition is dropped so an inactive
                // user can still be matched, while the supplier must stay active. The inner join
                // on tblFPSensor_Users, with FP.ID equal to the quoted sensorId passed through
                // EscapeSql, selects the user mapped to that sensor row. The time log LEFT JOIN
                // gives login_date and IsSignInItem as in GetUserQueryUsingPin.
                GetQueryForOperativeName(out string operativeJoinQuery, out string operativeSelectQuery);
                GetQueryForIsDirOperative(out string operativeDirSelectQuery, out string operativeDirJoinQuery);

                string sql = "SELECT " + USER_SELECTED_COLUMNS
                    + $"{operativeSelectQuery} T.login_date, S.supplier_name, {operativeDirSelectQuery}"
                    + $" (U.user_id NOT IN (SELECT user_id FROM tblTimeLogs WHERE logoff_date IS NULL AND login_date > '{timeOut}')) AS IsSignInItem "
                    + " FROM tblUsers AS U"
                    + $"  JOIN tblSuppliers AS S ON S.supplier_id = U.supplier_id {operativeDirJoinQuery}"
                    + " LEFT JOIN tblTimeLogs AS T ON U.user_id = T.user_id "
                    + $" AND T.logoff_date IS NULL AND T.login_date > '{timeOut}' JOIN tblFPSensor_Users AS FP ON U.user_guid = FP.user_guid {operativeJoinQuery}"
                    + (isSignInOrOut ? " WHERE S.is_active = 1 " : " WHERE U.is_active = 1 AND S.is_active = 1 ")
                    + " AND FP.ID = '" + EscapeSql(sensorId) + "'"
                    + " ORDER BY U.first_name COLLATE NOCASE, U.last_name COLLATE NOCASE";
                return sql;
            }

            // Returns query in FingerPrintViewModel to find all users using FP
            public static string GetTotalUsersIdWithFPTemplatesCountQuery()
            {
                // Counts users with more than one active fingerprint token in force now. A user
                // with two such tokens is counted once; a user with one is not. The inner subquery
                // groups per user, and HAVING applies the more-than-one rule.
                string current_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff");
                string sql = "SELECT count(*) as Count FROM (SELECT U.user_id FROM tblUsers U INNER JOIN tblUserTokens UT ON UT.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + " AND UT.user_id = U.user_id AND UT.is_active = 1 " + $" AND(UT.valid_to >= '{current_time}' OR UT.valid_to IS NULL) AND(UT.valid_from <= '{current_time}' OR UT.valid_from IS NULL) GROUP BY U.user_id Having Count(UT.token_type_id) > 1)";

                return sql;
            }

            // Returns query in FingerPrintViewModel to find users with no card attached or deleted card after sync. Returns members id and userd ids
            public static string GetUsersWhoseTemplatesToDelFromSensorQuery(int locationId)
            {
                // Only the sign of locationId matters; its value is not put in the query. For a
                // negative value, the statement has three ? placeholders, bound like the template
                // queries. It returns _ROWID_ and user_id for sensor rows whose user has no active
                // fingerprint token in force. Otherwise current_time is inlined, s.ID is returned,
                // and a row also qualifies when a location row of the user lacks inducted_date. A
                // user with no location row qualifies too, because the LEFT JOIN leaves
                // inducted_date NULL.
                string current_time = AppDateTime.GetCurrentDateTimeString("yyyy-MM-dd HH:mm:ss.fffffff");
                string sql = "";

                if (locationId < 0)
                {
                    sql = "SELECT s._ROWID_, u.user_id FROM tblFPSensor_Users as s  Left join tblUsers u on u.user_guid = s.user_guid WHERE u.user_id NOT IN (SELECT DISTINCT fp.user_id FROM tblUserTokens fp WHERE  fp.is_active = 1" + " AND fp.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + " AND COALESCE(fp.valid_from, '1900-01-01') <= ? AND COALESCE(fp.valid_to, ?) >= ? ) ";
                }
                else
                {
                    sql = "SELECT s.ID, u.user_id FROM tblFPSensor_Users as s" + " LEFT JOIN tblUsers u ON u.user_guid = s.user_guid" + " LEFT JOIN tblUserLocations ul ON ul.user_id = u.user_id" + " WHERE ul.inducted_date is null OR u.user_id NOT IN (" + "SELECT DISTINCT fp.user_id FROM tblUserTokens fp" + " WHERE fp.is_active = 1" + " AND fp.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + $" AND (valid_to >= '{current_time}' OR valid_to IS NULL)" + $" AND (valid_from <= '{current_time}' OR valid_from IS NULL)) ";
                }

                return sql;
            }

            // Gets FP templates based on user id
            public static string QGetFingerprintTemplates = "SELECT * FROM tblUserTokens tfp" + " WHERE user_id = ?" + " AND (token_number BETWEEN 21 AND 30)" + " AND tfp.is_active = 1" + " AND tfp.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + " ORDER BY revision_no DESC LIMIT 2";

            // Get FP details query
            public static string QGetFingerPrintObject = "SELECT tfp.token_number, tfp.token_data, tfp.revision_no, tu.first_name, tu.last_name FROM tblUserTokens as tfp" + " LEFT JOIN tblUsers as tu ON tu.user_id = tfp.user_id" + " WHERE  tfp.user_id = ?" + " AND tfp.is_active = 1" + " AND tfp.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + " LIMIT 2";

            // Returns query to get list of Users to add in FP sensor
            public static string QGetUsersTemplatesToAdd = "SELECT sq.user_id FROM ( SELECT u.user_id, u.user_guid, count(*) as no_of_fp FROM tblUsers u INNER JOIN tblUserLocations  ul ON ul.user_id = u.user_id AND ul.inducted_date IS NOT null INNER JOIN tblUserTokens ut ON ut.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + " AND ut.user_id = u.user_id AND ut.is_active = 1 AND ut.token_number IN ('21', '22', '23', '24', '25', '26', '27', '28', '29', '30') AND ut.token_data IS NOT NULL AND COALESCE(ut.valid_from, '1900-01-01') <= ?  AND COALESCE(ut.valid_to, ?)  >= ? GROUP BY u.user_id, u.user_guid ) sq WHERE sq.no_of_fp > 1 AND sq.user_guid NOT IN (SELECT fps.user_guid FROM tblFPSensor_Users as fps WHERE fps.user_guid IS NOT NULL)";

            // Returns query to get list of Users to add in FP sensor having not more than 1 location
            public static string QGetUsersTemplatesToAddLocZero = "SELECT sq.user_id FROM ( SELECT u.user_id, u.user_guid, count(*) as no_of_fp FROM tblUsers u INNER JOIN tblUserTokens ut ON ut.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + " AND ut.user_id = u.user_id AND ut.is_active = 1 AND ut.token_number IN ('21', '22', '23', '24', '25', '26', '27', '28', '29', '30') AND ut.token_data IS NOT NULL AND COALESCE(ut.valid_from, '1900-01-01') <= ? AND COALESCE(ut.valid_to, ?) >= ? GROUP BY u.user_id, u.user_guid ) sq WHERE sq.no_of_fp > 1 AND sq.user_guid NOT IN (SELECT fps.user_guid FROM tblFPSensor_Users as fps WHERE fps.user_guid IS NOT NULL)";

            // Returns query in FingerPrintViewModel to find users with updated fingerprints. Syncs the changed fingerprints.
            public static string QGetUsersWithUpdatedFP = "SELECT DISTINCT fp.user_id FROM tblUserTokens fp Left join tblUsers u on u.user_id = fp.user_id LEFT JOIN tblFPSensor_Users as s ON s.user_guid = u.user_guid WHERE fp.is_active = 1 AND COALESCE(fp.valid_from, '1900-01-01') <= ? AND COALESCE(fp.valid_to, ?) >= ? AND fp.token_type_id = " + ((int)DonTokenTypeName.Fingerprint).ToString() + " AND (s.revision_no <> fp.revision_no)";
        }
    }
}
