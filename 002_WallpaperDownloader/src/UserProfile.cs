/*
 * Keeps the user's account details (name, email, password hash) in the shared app registry key and
 * builds a machine-and-user serial from WindowsAPI and Globals. Init also records a first-run UTC
 * tick count under a separate Explorer subkey, writing it once and reading it back later.
 * ValidateUserProfile hashes the password, checks it through DownloadHelper and stores the email
 * and hash only on a positive result. Static helpers check email and password format and produce a
 * Base64 SHA-1 hash.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace WallpaperDownloader
{
    internal class UserProfile
    {
        private const string REG_VALUE_APP_ID = "AppID";
        /// <summary>
        /// Name of the value holding the first-run tick count, which is kept under the WPAuto key,
        /// not the app key.
        /// </summary>
        private const string REG_VALUE_APP_DATA = "ClassID";
        private const string REG_VALUE_USER_NAME = "UserName";
        private const string REG_VALUE_USER_EMAIL = "UserEmail";
        private const string REG_VALUE_USER_CODE = "UserCode";

        /// <summary>
        /// Shared instance that SettingHelper.Load and Save call.
        /// </summary>
        private static UserProfile _instance = new UserProfile();

        public UserProfile() { }

        public static UserProfile get()
        {
            return _instance;
        }

        private string _userName;
        private string _userEmail;
        /// <summary>
        /// Holds the hash from HashPassword, never the plain password.
        /// </summary>
        private string _userPassCode;
        private string _userSN;
        private DateTime _userDate;

        public string getUserName()
        {
            return _userName;
        }

        public string getUserEmail()
        {
            return _userEmail;
        }

        public string getUserPassCode()
        {
            return _userPassCode;
        }

        public string getUserSN()
        {
            return _userSN;
        }

        public bool Init()
        {
            RegistryKey regKey = SettingHelper.GetAppRegKey();
            _userName = (string)regKey.GetValue(REG_VALUE_USER_NAME);
            _userEmail = (string)regKey.GetValue(REG_VALUE_USER_EMAIL);
            _userPassCode = (string)regKey.GetValue(REG_VALUE_USER_CODE);
            // Only computed when empty, so later Init calls keep the first serial: the hard-disk
            // serial, "-", then the Windows user name.
            if (_userSN == null || _userSN.Length == 0)
            {
                _userSN = WindowsAPI.getHDSerialNumber() + "-" + Globals.GetWindowsUserName();
            }
            regKey.Close();

            RegistryKey appKey = SettingHelper.GetAppRegKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\WPAuto");
            // A missing value reads as 0, which triggers the one-time write of the current
            // UtcNow.Ticks as a QWORD; later runs rebuild that same UTC instant.
            long lClassID = (long)appKey.GetValue(REG_VALUE_APP_DATA, 0L);
            if(lClassID == 0)
            {
                lClassID = DateTime.UtcNow.Ticks;
                appKey.SetValue(REG_VALUE_APP_DATA, lClassID, RegistryValueKind.QWord);
            }
            _userDate = new DateTime(lClassID, DateTimeKind.Utc);
            appKey.Close();
            return true;
        }

        public bool Save()
        {
            RegistryKey regKey = SettingHelper.GetAppRegKey();
            // Nulls become empty strings because RegistryKey.SetValue rejects null.
            regKey.SetValue(REG_VALUE_USER_NAME, _userName == null ? String.Empty : _userName, RegistryValueKind.String);
            regKey.SetValue(REG_VALUE_USER_EMAIL, _userEmail == null ? String.Empty : _userEmail, RegistryValueKind.String);
            regKey.SetValue(REG_VALUE_USER_CODE, _userPassCode == null ? String.Empty : _userPassCode, RegistryValueKind.String);
            regKey.Close();
            return true;
        }

        public bool IsUserEmailEmpty()
        {
            return String.IsNullOrEmpty(_userEmail);
        }

        public bool IsUserPassCodeEmpty()
        {
            return String.IsNullOrEmpty(_userPassCode);
        }

        /// <summary>
        /// Overwrites the stored values with empty strings rather than deleting them.
        /// </summary>
        public void ClearUserRegInfo()
        {
            _userName = String.Empty;
            _userEmail = String.Empty;
            _userPassCode = String.Empty;
            Save();
        }

        public bool IsUserAccountValid()
        {
            // Only checks that an email is stored; the password hash isn't looked at.
            return !IsUserEmailEmpty();
        }

        /// <summary>
        /// Returns the id from CheckUserAccount unchanged; zero or less leaves the stored email and
        /// hash as they were.
        /// </summary>
        public int ValidateUserProfile(string userEmail, string passCode)
        {
            // hash password before send
            string _userPass = HashPassword(passCode);

            int _userId = DownloadHelper.get().CheckUserAccount(userEmail, _userPass);
            if (_userId > 0)
            {
                _userEmail = userEmail;
                _userPassCode = _userPass;
                Save();
            }
            return _userId;
        }

        public static bool ValideEmail(string email)
        {
            bool _isValid = false;
            if (!String.IsNullOrEmpty(email))
            {
                email = email.Trim();
                int idx = email.IndexOf('@');
                if (idx != -1)
                {
                    int dotIdx = email.IndexOf('.', idx + 1);
                    if (dotIdx > (idx + 1) && dotIdx < (email.Length - 1) && idx > 1)
                    {
                        _isValid = true;
                    }
                }
            }
            return _isValid;
        }

        public static bool ValidePassword(string password)
        {
            bool _isValid = false;
            // Requires four or more characters and a hash that isn't empty.
            if (!String.IsNullOrEmpty(password) && password.Length >= 4)
            {
                string hashedPassword = HashPassword(password);
                _isValid = !String.IsNullOrEmpty(hashedPassword);
            }
            return _isValid;
        }

        /// <summary>
        /// Returns the Base64 form of the 20-byte SHA-1 digest of the UTF-8 bytes, which is 28
        /// characters; any exception, such as from null input, is traced and yields an empty
        /// string.
        /// </summary>
        public static string HashPassword(string str)
        {
            string hashedStr = "";

            try
            {                
                SHA1 sha1 = SHA1.Create();
                UTF8Encoding objUTF8 = new UTF8Encoding();
                byte[] bytes = objUTF8.GetBytes(str);
                sha1.ComputeHash(bytes);
                hashedStr = Convert.ToBase64String(sha1.Hash);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            return hashedStr;
        }
    }
}
