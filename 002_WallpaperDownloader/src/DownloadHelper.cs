/*
 * Keeps the client's sync state with an image feed server and drives the image downloads. One
 * shared instance holds the last sync, last download-all and last upgrade-check times, the
 * download interval and a URL-keyed table of images not yet fetched; Init loads this from the
 * registry and Save writes it back. SyncNow pages through the server's listing and adds new
 * entries to that table, and DownloadImagesNow then fetches each pending one. DownloadAll runs its
 * own listing into a separate list and fetches everything in it. Network calls use the proxy
 * chosen by GetProxy, and failures are kept for GetLastErrorMessage instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Web;

namespace WallpaperDownloader
{
    class DownloadHelper
    {
        /// <summary>
        /// Raised once for each download attempt, with the image and whether DownloadNow returned
        /// 1.
        /// </summary>
        public delegate void DownloadListener( ImageObject imgObj, bool result );
        /// <summary>
        /// Receives the running total of images listed so far by DownloadAll, after each page.
        /// </summary>
        public delegate void CountListener( int count );

        //REG Key
        private const string REG_VALUE_LAST_SYNC = "LastSync";
        private const string REG_VALUE_LAST_UPGRADE_CHECK = "UpgradeCheck";
        private const string REG_VALUE_LAST_DOWNLOAD_ALL = "DownloadAll";
        private const string REG_VALUE_INTERVAL_DOWNLOAD = "DownloadInterval";
        /// <summary>
        /// Multi-string value; each entry is a comma-separated record of three fields with the URL
        /// first. Save writes it and Init reads it back.
        /// </summary>
        private const string REG_VALUE_IMAGE_TO_DOWNLOAD = "PendingDownload";
        private const string REG_VALUE_VERSION_TO_UPGRADE = "NewVersion";
        private const string REG_VALUE_UPGRADE_URL = "NewVersionURL";
        
        /// <summary>
        /// Created when the type is first used; the private constructor makes get() the only way to
        /// reach it.
        /// </summary>
        private static DownloadHelper _instance = new DownloadHelper();
        /// <summary>
        /// The code here assigns these three times from DateTime.UtcNow. An unset value has year 1,
        /// which falls below the year threshold tested in Init, SyncNow, DownloadAll and
        /// getLastSyncTimeString.
        /// </summary>
        private DateTime _lastSyncTime ;
        private DateTime _lastDownloadAllTime;
        private DateTime _lastCheckUpgradeTime;
        /// <summary>
        /// Maps the first record field (the URL) to its ImageObject. Together with
        /// _listImagesToDownload it forms the pending set, and this class only ever adds entries to
        /// it.
        /// </summary>
        private Hashtable _tableImages;
        /// <summary>
        /// Holds the same keys as _tableImages in the order they arrived, so downloads and Save
        /// follow that order.
        /// </summary>
        private List<string> _listImagesToDownload;//key by url
        /// <summary>
        /// Cleared at the start of each DownloadAll run; 1500 is only the initial capacity.
        /// </summary>
        private List<ImageObject> _listAllImages;
        /// <summary>
        /// 2 * 3600 * 1000 = 7,200,000 milliseconds; Init replaces it with the registry value when
        /// one is present.
        /// </summary>
        private int _intervalDownload = (2* 3600 *1000); //Two Hours
        private string _upgradeVersion;
        private string _upgradeURL;

        /// <summary>
        /// Holds the message of the last exception from a network call, and is cleared to null
        /// after a successful call.
        /// </summary>
        private string _lastErrorMessage;
        /// <summary>
        /// DownloadImagesNow and the download phase of DownloadAll both hold this lock, so their
        /// DownloadNow loops never run at the same time.
        /// </summary>
        private Object _lockDownloadInProgress;
        /// <summary>
        /// Polled between pages and between images. Each long operation resets it to false when it
        /// starts, so only a StopDownload call made while one is running cancels it.
        /// </summary>
        private bool _stopDownoad;
        /// <summary>
        /// Init sets this when no sync has been recorded yet.
        /// </summary>
        private bool _firstTimeUser;

        public static DownloadHelper get()
        {
            return _instance;
        }

        private DownloadHelper()
        {
            _lockDownloadInProgress = new Object();
            _tableImages = new Hashtable();
            _listImagesToDownload = new List<string>(50);
            _listAllImages = new List<ImageObject>(1500);
        }

        /// <summary>
        /// Returns an explicit proxy only for the HTTP setting with an address, and attaches
        /// credentials when a user name is set. The NONE setting yields an empty proxy, so requests
        /// go direct. Any other case returns null, and callers then keep the request's default
        /// proxy.
        /// </summary>
        protected IWebProxy GetProxy()
        {

            if (SettingHelper.get().ProxySetting == SettingHelper. ProxyType.HTTP && !string.IsNullOrEmpty(SettingHelper.get().ProxyAddress))
            {
                System.Net.WebProxy proxyObject = new System.Net.WebProxy( SettingHelper.get().ProxyAddress );
                if (!string.IsNullOrEmpty(SettingHelper.get().ProxyUsername))
                {
                    proxyObject.Credentials = new System.Net.NetworkCredential(SettingHelper.get().ProxyUsername, SettingHelper.get().ProxyPassword);
                }
                return proxyObject;
            }
            else if (SettingHelper.get().ProxySetting == SettingHelper.ProxyType.NONE)
            {
                return System.Net.GlobalProxySelection.GetEmptyWebProxy();
            }

            return null;   
        }

        /// <summary>
        /// Every server request in this class is built here, so the same proxy choice applies to
        /// all of them.
        /// </summary>
        protected HttpWebRequest CreateWebRequest( string url)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            IWebProxy proxy = GetProxy();
            if (proxy != null)
            {
                request.Proxy = proxy;
            }
            return request;
        }

        /// <summary>
        /// Cuts everything from the first "&amp;up=" onward and appends a mask, so the pass code
        /// never reaches the trace log. The pass code is always appended last in the requests built
        /// here, so nothing else is lost. For example, "...&amp;us=A&amp;up=xyz" becomes
        /// "...&amp;us=A&amp;up=***".
        /// </summary>
        private static string StripPassCode(string request)
        {
            int index = request.IndexOf("&up=");
            return index < 0 ? request : request.Substring(0, index) + "&up=***";
        }


        /// <summary>
        /// Returns true only when WebClient finishes without an exception. On failure it returns
        /// false and keeps the message for GetLastErrorMessage.
        /// </summary>
        public bool DownloadFile(string url, string localPath)
        {
            bool fRet = false;

            try
            {
                WebClient myWebClient = new WebClient();
                IWebProxy proxy = GetProxy();
                if (proxy != null)
                {
                    myWebClient.Proxy = proxy;
                }
                myWebClient.DownloadFile(url, localPath);
                fRet = true;
                _lastErrorMessage = null;
            }
            catch (Exception ex)
            {
                _lastErrorMessage = ex.Message;
                Trace.WriteLine(ex.Message);
            }
            return fRet;
        }

        public string GetLastErrorMessage()
        {
            return _lastErrorMessage;
        }

        public int GetDownloadInterval()
        {
            return _intervalDownload;
        }

        /// <summary>
        /// Only sets the flag. The running loop sees it at its next check, so the request or image
        /// download already in progress finishes first.
        /// </summary>
        public void StopDownload()
        {
            _stopDownoad = true;
        }

        public bool IsFirstTimeUser()
        {
            return _firstTimeUser;
        }


        /// <summary>
        /// Loads the persisted state and always returns true. A missing time value leaves its field
        /// at the default, which marks a first-time user. A stored time that DateTime.Parse can't
        /// read throws out of this method.
        /// </summary>
        public bool Init()
        {
            RegistryKey keyWallpaper = SettingHelper.GetAppRegKey();

            // Get last sync time.
            string strValueSync = (string)keyWallpaper.GetValue(REG_VALUE_LAST_SYNC);
            if (!string.IsNullOrEmpty(strValueSync))
            {
                _lastSyncTime = DateTime.Parse(strValueSync);
            }
            // A time that was never set has year 1, so it lands here.
            if (_lastSyncTime.Year < 2009)
            {
                _firstTimeUser = true;
            }

            // Get last upgrade Check Time
            string strValueUpgrade = (string)keyWallpaper.GetValue(REG_VALUE_LAST_UPGRADE_CHECK);
            _upgradeVersion = (string)keyWallpaper.GetValue(REG_VALUE_VERSION_TO_UPGRADE);
            _upgradeURL = (string)keyWallpaper.GetValue(REG_VALUE_UPGRADE_URL);
            if (!string.IsNullOrEmpty(strValueUpgrade))
            {
                _lastCheckUpgradeTime = DateTime.Parse(strValueUpgrade);
            }
            string strValueDownloadAll = (string)keyWallpaper.GetValue(REG_VALUE_LAST_DOWNLOAD_ALL);
            if (!string.IsNullOrEmpty(strValueDownloadAll))
            {
                _lastDownloadAllTime = DateTime.Parse(strValueDownloadAll);
            }
            // Save writes this value as a DWord, so the cast to int holds. When the value is
            // absent, the two-hour default applies.
            _intervalDownload = (int)keyWallpaper.GetValue(REG_VALUE_INTERVAL_DOWNLOAD, (2*3600 *1000));


            // Load cached downloading images from registry
            string[] strCachedDownloadImages = (string[])keyWallpaper.GetValue(REG_VALUE_IMAGE_TO_DOWNLOAD);
            if (strCachedDownloadImages != null)
            {
                string[] strImageMetaData;
                foreach (string strToken in strCachedDownloadImages)
                {
                    // The split is limited to 3 so commas in the third field stay inside it;
                    // "u,a,b,c" gives "u", "a" and "b,c". Records with fewer than three fields, or
                    // with a URL already in the table, are dropped.
                    strImageMetaData = strToken.Split(new char[] { ',' }, 3);
                    if (strImageMetaData.Length == 3 && !_tableImages.ContainsKey(strImageMetaData[0]) )
                    {
                        _tableImages.Add(strImageMetaData[0], new ImageObject(strImageMetaData[0], strImageMetaData[1], strImageMetaData[2]));
                        _listImagesToDownload.Add(strImageMetaData[0]);
                    }
                }
            }


            keyWallpaper.Close();
            return true;
        }



        /// <summary>
        /// Writes the times in DateTime.ToString() form, which Init parses back. The upgrade
        /// version and URL are written only when a version is pending, so an emptied
        /// _upgradeVersion leaves the earlier registry values in place.
        /// </summary>
        public bool Save()
        {
            RegistryKey keyWallpaper = SettingHelper.GetAppRegKey();

            keyWallpaper.SetValue(REG_VALUE_LAST_SYNC, _lastSyncTime.ToString(), RegistryValueKind.String);
            keyWallpaper.SetValue(REG_VALUE_LAST_UPGRADE_CHECK, _lastCheckUpgradeTime.ToString(), RegistryValueKind.String);
            keyWallpaper.SetValue(REG_VALUE_LAST_DOWNLOAD_ALL, _lastDownloadAllTime.ToString(), RegistryValueKind.String);
            
            if (!string.IsNullOrEmpty(_upgradeVersion))
            {
                keyWallpaper.SetValue(REG_VALUE_VERSION_TO_UPGRADE, _upgradeVersion, RegistryValueKind.String);
                keyWallpaper.SetValue(REG_VALUE_UPGRADE_URL, _upgradeURL ?? string.Empty, RegistryValueKind.String);
            }
            
            keyWallpaper.SetValue(REG_VALUE_INTERVAL_DOWNLOAD, _intervalDownload, RegistryValueKind.DWord);
            
            ImageObject imgObj;            
            string imgEntryString;

            //Save Images That Has not been downloaded.
            List<string> listImages = new List<string>();
            // Only images still not downloaded are saved, as the string from getImageEntryString.
            // That string must split into three comma fields with the URL first, or Init drops it
            // on the next start.
            foreach (string url in _listImagesToDownload)
            {
                imgObj = (ImageObject)_tableImages[url];
                if (imgObj != null && !imgObj.IsDownloaded() )  
                {
                    imgEntryString = imgObj.getImageEntryString();
                    if (!string.IsNullOrEmpty(imgEntryString))
                    {
                        listImages.Add(imgEntryString);
                    }
                }
            }

            string[] strCachedDownloadImages = listImages.ToArray();
            if (strCachedDownloadImages != null)
            {
                keyWallpaper.SetValue(REG_VALUE_IMAGE_TO_DOWNLOAD, strCachedDownloadImages, RegistryValueKind.MultiString);
            }

            keyWallpaper.Close();
            return true;
        }

        public bool CanSyncNow()
        {
            bool fCanSync = true;

            // Check how many days is passed from last sync
            DateTime now = DateTime.Now;
            // Allows one sync per calendar day. It refuses when today's day-of-year equals that of
            // the last sync converted to local time, and also when Globals reports no network.
            if (now.DayOfYear == _lastSyncTime.ToLocalTime().DayOfYear)
            {
                fCanSync = false;
            }

            //Check Whether the Internet connection is available
            return fCanSync && Globals.IsNetworkAvailable();
        }

        public bool CanCheckUpgradeNow()
        {
            bool fCanCheck = true;

            // Check how many days is passed from last upgrade check
            DateTime now = DateTime.Now;
            // Applies the same once-a-day rule to the upgrade check, keyed on
            // _lastCheckUpgradeTime.
            if (now.DayOfYear == _lastCheckUpgradeTime.ToLocalTime().DayOfYear)
            {
                fCanCheck = false;
            }


            //Check Whether the Internet connection is available
            return fCanCheck && Globals.IsNetworkAvailable();
        }

        /// <summary>
        /// Returns -1 when the server answers "expired". Otherwise it returns the count of every
        /// table entry still not downloaded, including entries found by earlier syncs.
        /// </summary>
        public int SyncNow()
        {
            TimeSpan timeSpan = DateTime.UtcNow - _lastSyncTime;
            // A call within 15 seconds of the last sync sends nothing: it restamps the sync time
            // and returns 0. For example, of two calls 5 s apart the second gives 0. Because the
            // time is restamped, calls that each come within 15 s of the previous one keep being
            // skipped.
            if (timeSpan.TotalMilliseconds < 15000)
            {
                _lastSyncTime = DateTime.UtcNow;
                return 0;
            }


            //Sending "sync" message
            _stopDownoad = false;

            int pageNumber = 0; //Starting for 0 with one page has 10 entries
            bool fSendMore = true;
            bool fSyncSucceed = false;
            bool fSyncExpired = false;

            // Each pass requests one page. The loop continues only when the response contains a
            // "more" line, and ends on "expired", a stop request, a non-OK status or an exception.
            while (fSendMore && !fSyncExpired && !_stopDownoad)
            {
                string request = "http://www.imagefeed.example/sync";

                request += "?v=" + HttpUtility.UrlEncode(Globals.GetVersionString());
                request += "&p=" + pageNumber.ToString();
                request += "&c=archive";     //All Archive Images
                request += "&sr=" + HttpUtility.UrlEncode(Globals.GetScreenResolution());
                request += "&mr=" + HttpUtility.UrlEncode(Globals.GetMonitorResolution());
                // On the first sync the start date becomes seven days ago, so the server is asked
                // for about a week of images. This value stays in the field even if the request
                // then fails.
                if (_lastSyncTime.Year < 2009)
                {
                    _lastSyncTime = DateTime.UtcNow.AddDays(-7);
                }
                request += "&t=" + HttpUtility.UrlEncode(_lastSyncTime.ToString("yyyyMMdd"));//20080524


                //User Key
                request += "&us=" + HttpUtility.UrlEncode(UserProfile.get().getUserSN());

                if (!UserProfile.get().IsUserEmailEmpty())
                {
                    request += "&ue=" + HttpUtility.UrlEncode(UserProfile.get().getUserEmail());
                }
                if (!UserProfile.get().IsUserPassCodeEmpty())
                {
                    // The pass code is appended last, which StripPassCode relies on.
                    request += "&up=" + HttpUtility.UrlEncode(UserProfile.get().getUserPassCode());
                }

                HttpWebResponse getResponse = null;
                try
                {
                    Trace.WriteLine("Sending Request: " + StripPassCode(request));

                    HttpWebRequest getRequest = CreateWebRequest(request);
                    getResponse = (HttpWebResponse)getRequest.GetResponse();

                    //Find out whether sending again.
                    fSendMore = false;
                    // fSendMore was cleared just above, so only a "more" line in this body
                    // requests another page. A non-OK status ends the loop and does not count as
                    // success.
                    if (getResponse.StatusCode == HttpStatusCode.OK)
                    {
                        fSyncSucceed = true;

                        StreamReader reader = new StreamReader(getResponse.GetResponseStream());
                        string responseLine = reader.ReadLine();
                        // Reading stops at the first empty line or at end of stream, so any lines
                        // after a blank one are ignored.
                        while (!string.IsNullOrEmpty(responseLine))
                        {
                            Trace.WriteLine("Response: " + responseLine);

                            // "none" is tested before every other case and breaks out at once, so
                            // any later lines, including a "more", are discarded.
                            if (responseLine.StartsWith("none"))
                            {
                                fSendMore = false;
                                break;//Nothing left on the server side.
                            }
                            if (responseLine.StartsWith("expired"))
                            {
                                fSyncExpired = true;
                            }
                            else if (responseLine.StartsWith("more"))
                            {
                                // More than one send required.
                                fSendMore = true;
                            }
                            else
                            {
                                string[] strParams = responseLine.Split(new char[] { ',' }, 3);
                                // Uses the same three-field split as Init. A URL already in the
                                // table is skipped, so repeated listings don't duplicate pending
                                // images.
                                if (strParams.Length == 3 && !_tableImages.ContainsKey(strParams[0]) )
                                {
                                    _tableImages.Add(strParams[0], new ImageObject(strParams[0], strParams[1], strParams[2])); //key by url
                                    _listImagesToDownload.Add(strParams[0]);
                                }
                            }

                            responseLine = reader.ReadLine();
                        }

                        // The page number advances only after an OK response.
                        pageNumber++;
                    }
                    _lastErrorMessage = null;
                }
                catch (Exception ex)
                {
                    fSendMore = false;
                    _lastErrorMessage = ex.Message;
                    Trace.WriteLine(ex.Message);
                }
                finally
                {
                    if (getResponse != null)
                        getResponse.Close();
                }
            }

            // The sync time moves forward only if at least one page came back OK and the server
            // did not report expiry. Otherwise the next sync asks from the same date again.
            if( fSyncSucceed && !fSyncExpired )
            {
                _lastSyncTime = DateTime.UtcNow;
            }

            int newImagesCount =0;
            #region Calculate New Images
            foreach (DictionaryEntry entry in _tableImages)
            {
                ImageObject imgObj = (ImageObject)entry.Value;
                if (!imgObj.IsDownloaded())
                {
                    newImagesCount++;
                }
            }
            #endregion

            if (fSyncExpired)
            {
                return -1;
            }

            return newImagesCount;



        }

        /// <summary>
        /// Returns the last sync time as local-time text, or the never-checked resource text while
        /// no sync has been recorded.
        /// </summary>
        public string getLastSyncTimeString()
        {
            if (_lastSyncTime.Year >= 2009)
            {
                return _lastSyncTime.ToLocalTime().ToString();
            }
            else
            {
                return ResHelper.NEVER_CHECK();
            }
            
        }

        /// <summary>
        /// Walks the pending list in arrival order and calls DownloadNow on each image not yet
        /// downloaded. Every attempt is reported to listener, so listener must not be null here.
        /// Returns how many attempts returned 1; images that failed stay pending for the next call
        /// or for Save.
        /// </summary>
        public int DownloadImagesNow(DownloadListener listener)
        {
            int iDownloadCount = 0;

            _stopDownoad = false;

            lock (_lockDownloadInProgress)
            {
                ImageObject imgObject;
                int iRet;

                //Downloading the Ready Images
                foreach (String strURL in _listImagesToDownload)
                {
                    if (_stopDownoad)
                    {
                        //Task should be cancelled
                        break;
                    }
                    imgObject = (ImageObject)_tableImages[strURL];
                    if (imgObject != null && !imgObject.IsDownloaded())
                    {
                        iRet = imgObject.DownloadNow();
                        listener(imgObject, (iRet == 1));
                        if (iRet == 1)
                        {
                            iDownloadCount++;
                        }
                    }
                }
            }
            //Calculate the count
            return iDownloadCount;
        }

        /// <summary>
        /// Lists the whole archive from the last download-all date, then downloads every listed
        /// image not yet downloaded. Returns the number downloaded, 0 when throttled, or -1 when
        /// the server answers "denied". Either listener may be null.
        /// </summary>
        public int DownloadAll(CountListener countListener, DownloadListener downloadListener)
        {
            TimeSpan timeSpan = DateTime.UtcNow - _lastDownloadAllTime;
            // Applies the same 15-second throttle as SyncNow, to _lastDownloadAllTime.
            if (timeSpan.TotalMilliseconds < 15000)
            {
                _lastDownloadAllTime = DateTime.UtcNow;
                return 0;
            }
            
            // Listing results go only into _listAllImages. They are not merged with _tableImages
            // and not de-duplicated.
            _listAllImages.Clear();
            _stopDownoad = false;
            int pageNumber = 0; //Starting for 0 with one page has 10 entries
            bool fSendMore = true;
            bool fSyncSucceed = false;
            bool fDownloadDenied = false;

            string strRequest;
            
            while (fSendMore && !fDownloadDenied && !_stopDownoad )
            {
                strRequest = "http://www.imagefeed.example/sync"; 
                strRequest += "?v=" + HttpUtility.UrlEncode(Globals.GetVersionString());
                strRequest += "&p=" + pageNumber.ToString();
                strRequest += "&c=archive";     //All Archive Images
                strRequest += "&sr=" + HttpUtility.UrlEncode(Globals.GetScreenResolution());
                strRequest += "&mr=" + HttpUtility.UrlEncode(Globals.GetMonitorResolution());

                // When no earlier download-all is recorded, the listing starts from a fixed start
                // date.
                if (_lastDownloadAllTime.Year < 2009)
                {
                    _lastDownloadAllTime = new DateTime(2009, 6, 1); //Start with 2009
                }

                strRequest += "&t=" + HttpUtility.UrlEncode(_lastDownloadAllTime.ToString("yyyyMMdd"));
                
                //User Key
                strRequest += "&us=" + HttpUtility.UrlEncode(UserProfile.get().getUserSN()); 
                
                if (!UserProfile.get().IsUserEmailEmpty())
                {
                    strRequest += "&ue=" + HttpUtility.UrlEncode(UserProfile.get().getUserEmail());
                }
                if (!UserProfile.get().IsUserPassCodeEmpty())
                {
                    strRequest += "&up=" + HttpUtility.UrlEncode(UserProfile.get().getUserPassCode());
                }

                HttpWebResponse getResponse = null;
                try
                {
                    Trace.WriteLine("Sending Request: " + StripPassCode(strRequest));

                    
                    HttpWebRequest getRequest = CreateWebRequest(strRequest);
                    getResponse = (HttpWebResponse)getRequest.GetResponse();

                    //Find out whether sending again.
                    fSendMore = false;
                    if (getResponse.StatusCode == HttpStatusCode.OK)
                    {
                        fSyncSucceed = true;
                        
                        StreamReader reader = new StreamReader(getResponse.GetResponseStream());
                        string responseLine = reader.ReadLine();
                        while (!string.IsNullOrEmpty(responseLine))
                        {
                            Trace.WriteLine("Response: " + responseLine);

                            if (responseLine.StartsWith("none"))
                            {
                                fSendMore = false;
                                break;
                            }

                            // "denied" ends paging after this page and makes the method return -1
                            // without downloading anything.
                            if (responseLine.StartsWith("denied"))
                            {
                                fDownloadDenied = true;
                            }
                            else if (responseLine.StartsWith("more"))
                            {
                                // More than one send required.
                                fSendMore = true;
                            }
                            else
                            {
                                string[] strParams = responseLine.Split(new char[] { ',' }, 3);
                                if (strParams.Length == 3)
                                {
                                    // Every three-field line is kept, even one whose URL already
                                    // appeared on an earlier page.
                                    _listAllImages.Add(new ImageObject(strParams[0], strParams[1], strParams[2]));
                                }
                            }

                            responseLine = reader.ReadLine();
                        }

                        // Reported after every OK page with the running total. At ten entries a
                        // page, that is 10 after page 0 and 20 after page 1.
                        if (countListener != null)
                        {
                            countListener(_listAllImages.Count);
                        }
                        pageNumber++;
                    }
                    _lastErrorMessage = null;
                }
                catch (Exception ex)
                {
                    fSendMore = false;
                    // An exception on a later page also clears the success flag. The images from
                    // earlier pages are still downloaded, but the download-all time is not
                    // advanced.
                    fSyncSucceed = false;
                    _lastErrorMessage = ex.Message;
                    Trace.WriteLine(ex.Message);
                }
                finally
                {
                    if (getResponse != null)
                        getResponse.Close();
                }
            }

            int downloadCount = 0;

            if (fDownloadDenied)
            {
                downloadCount = -1;
            }
            else
            {
                //Downloading all the images including already synced
                int iRet;
                // Uses the same lock as DownloadImagesNow.
                lock (_lockDownloadInProgress)
                {
                    foreach (ImageObject imgObj in _listAllImages)
                    {
                        if (_stopDownoad)
                        {
                            //Task should be cancelled;
                            break;
                        }
                        if (!imgObj.IsDownloaded())
                        {
                            //This image has NOT been download
                            iRet = imgObj.DownloadNow();
                            if (downloadListener != null)
                            {
                                downloadListener(imgObj, (iRet == 1));
                            }
                            if( iRet == 1 )
                            {
                                downloadCount++;
                            }
                        }
                    }
                }
                // The date advances only when the listing succeeded and at least one image was
                // downloaded. A run that finds everything already downloaded leaves the date
                // unchanged, so the next run lists from the same date.
                if (fSyncSucceed && !fDownloadDenied && downloadCount>0 )
                {
                    _lastDownloadAllTime = DateTime.UtcNow;
                }
            }
            return downloadCount;
        }

        /// <summary>
        /// Asks the server for its latest version and returns true only when it is newer than the
        /// running one. The check time is stamped only after an OK response, so a failed check can
        /// be retried the same day.
        /// </summary>
        public bool CheckForUpgradeNow()
        {
            bool fNeedToUpdate = false;
            

            string request = "http://www.imagefeed.example/ver";
            request += "?v=" + HttpUtility.UrlEncode(Globals.GetVersionString());

            HttpWebResponse getResponse = null;
            try
            {
                Trace.WriteLine("Sending Request: " + request);
                
                HttpWebRequest getRequest = CreateWebRequest(request);
                getResponse = (HttpWebResponse)getRequest.GetResponse();              

                if (getResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader reader = new StreamReader(getResponse.GetResponseStream());
                    string responseLine = reader.ReadLine();
                    string upgradeVersion ="";
                    while (!string.IsNullOrEmpty(responseLine))
                    {
                        Trace.WriteLine("Response: " + responseLine);
                        
                        // Lines look like "ver:<version>" or "url:<address>", and Substring(4)
                        // drops the prefix. A url line overwrites _upgradeURL even when the
                        // version turns out not to be newer.
                        if (responseLine.StartsWith("ver:"))
                        {
                            upgradeVersion = responseLine.Substring(4);
                        }
                        else if (responseLine.StartsWith("url:"))
                        {
                            _upgradeURL = responseLine.Substring(4);
                        }
                        
                        responseLine = reader.ReadLine();
                    }

                    Version newVersion;
                    // Version compares numerically per component, so 1.10 is newer than 1.9, which
                    // a string comparison would get wrong. A missing or unparsable ver line clears
                    // the pending version.
                    if (Version.TryParse(upgradeVersion, out newVersion) && new Version(Globals.GetVersionString()) < newVersion)
                    {
                        fNeedToUpdate = true;
                        _upgradeVersion = upgradeVersion;
                    }
                    else
                    {
                        _upgradeVersion = string.Empty;
                    }
                    _lastCheckUpgradeTime = DateTime.UtcNow;
                }
            }
            catch (Exception ex)
            {
                _lastErrorMessage = ex.Message;
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                if (getResponse != null)
                    getResponse.Close();
            }
            return fNeedToUpdate;
        }

        public string GetUpgradeURL()
        {
            return _upgradeURL;
        }

        /// <summary>
        /// Recomputes the answer from the stored version on every call. A version loaded by Init
        /// stops counting once the running version reaches it.
        /// </summary>
        public bool ShouldUpgrade()
        {
            bool fRet = false;
            
            if( !string.IsNullOrEmpty(_upgradeVersion))
            {            
                Version newVersion;
                if (Version.TryParse(_upgradeVersion, out newVersion) && new Version(Globals.GetVersionString()) < newVersion)
                {                   
                    fRet = true;
                }
            }

            return fRet;
        }

        // return:-1 error, 0 invalid account, 1 valid account.
        public int CheckUserAccount(string userEmail, string userPasscode)
        {
            // Only the first response line is examined. Testing "valid" before "invalid" is
            // harmless, since "invalid" does not start with "valid". Any other reply, a non-OK
            // status or an exception leaves -1.
            int iRet = -1;
            string request = "http://www.imagefeed.example/usercheck";
            request += "?v=" + HttpUtility.UrlEncode(Globals.GetVersionString());
            request += "&ue=" + HttpUtility.UrlEncode(userEmail);
            request += "&up=" + HttpUtility.UrlEncode(userPasscode);

            try
            {
                Trace.WriteLine("Sending Request: " + StripPassCode(request));

                HttpWebRequest getRequest = CreateWebRequest(request);
                HttpWebResponse getResponse = (HttpWebResponse)getRequest.GetResponse();

                if (getResponse.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader reader = new StreamReader(getResponse.GetResponseStream());
                    string responseLine = reader.ReadLine();
                    if (!string.IsNullOrEmpty(responseLine))
                    {
                        Trace.WriteLine("Response: " + responseLine);

                        if (responseLine.StartsWith("valid"))
                        {
                            iRet = 1;
                        }
                        else if (responseLine.StartsWith("invalid"))
                        {
                            iRet = 0;
                        }
                    }
                }
                getResponse.Close();
            }
            catch (Exception ex)
            {
                _lastErrorMessage = ex.Message;               
                Trace.WriteLine(ex.Message);
                iRet = -1;
            }

            return iRet;
        }

    }
}
