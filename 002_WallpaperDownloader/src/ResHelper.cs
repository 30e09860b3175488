/*
 * Supplies the program's user-visible English texts as static methods that return strings, so
 * callers get captions, prompts and status messages by calling a method rather than reading a
 * field. Most methods return a fixed literal. A few build their text from an argument, using
 * concatenation, String.Format, a conditional or an enum's ToString. No state is kept, so the
 * order of calls never matters.
 */
using System;
using System.Web;
using Microsoft.Win32;
using System.Windows.Forms;

namespace WallpaperDownloader
{
    /// <summary>
    /// Every member is static, so callers go through the type name and an instance would carry
    /// nothing.
    /// </summary>
    class ResHelper
    {    
        public static string APP_NAME() { return "Wallpaper Downloader"; }
        public static string FORM_TITLE_NEWS() { return "What's New"; }

        public static string BEGIN_SYNC() { return "Checking for new Bing wallpapers ..."; }
        public static string SYNC_RET_NO() { return "No new wallpaper is found."; }
        public static string SYNC_RET_YES() { return "New wallpapers are found.";}


        public static string BEGIN_DOWNLOAD() { return "Downloading new wallpapers ..."; }
        /// <summary>
        /// The trailing space lets a caller append a name directly, e.g. "Downloading " + "a.jpg"
        /// gives "Downloading a.jpg".
        /// </summary>
        public static string DOWNLOADING_PREFIX() { return "Downloading "; }
        public static string DOWNLOADING_IN_PROGRESS() { return "Download is in progress. Are you sure to abort?"; }
        /// <summary>
        /// The count is turned into text and the noun stays plural for every value, e.g. 5 gives "5
        /// images found ..." and 1 gives "1 images found ...".
        /// </summary>
        public static string DOWNLOADING_IMAGE_COUNT(int count) { return count.ToString() + " images found ..." ; }
        public static string DOWNLOADED_IMAGE_COUNT(int count) { return count.ToString() + " unique images have been successfully downloaded!";  }
        public static string DOWNLOADED_EMPTY() { return "No image downloaded. Please try again later."; }
        public static string END_DOWNLOAD() { return "New wallpaper downloads completed."; }

        /// <summary>
        /// Ends with ": " so a time or NEVER_CHECK's text can follow directly.
        /// </summary>
        public static string LAST_CHECK_PREFIX() { return "Last time check for new images: "; }
        public static string NEVER_CHECK() { return "(Never)"; }

        /// <summary>
        /// Ends with a space after the period, so a sentence appended directly stays separated.
        /// </summary>
        public static string USER_ACCOUNT_REQUIRED() { return "Please sign in with your account. "; }
        public static string USER_ACCOUNT_INVALID() { return "Access denied."; }

        /// <summary>
        /// Only a positive count shows the remaining days, e.g. 3 gives "3 days free trial left".
        /// Zero or any negative value gives the expired message instead.
        /// </summary>
        public static string TRIAL_DAYS_LEFT(int trialDays) { return trialDays > 0 ? trialDays.ToString() + " days free trial left" : "Free trial has expired"; }
        public static string INVALID_USER_PROFILE() { return "Failed to sign in. Please check your email address and password again!"; }
        public static string PASSWORD_REQUIREMENT() { return "Password should at least contain 4 characters."; }
        public static string PASSWORD_NOT_MATACH() { return "Password do not match with retyped one"; }
        public static string THANK_FOR_REGISTRATION() { return "Thank you for supporting this software!"; }
        public static string INVALID_EMAIL() { return "Email address is not valid "; }
        public static string ASK_FOR_ADMIN() { return "To enable this option, please run this program as Administrator."; }
        public static string ASK_FOR_PURCHASE() { return "Please buy license as soon as possible. Thank you for supporting this software."; }

        /// <summary>
        /// String.Format puts the folder into {0}, e.g. "D:\Pics" yields "...this folder (D:\Pics).
        /// Would you...". A null argument is formatted as an empty string, leaving "()".
        /// </summary>
        public static string ASK_FOR_CHOOSE_FOLER(string olderFolder) { return String.Format("You don't have write permission for this folder ({0}). Would you like to choose another folder?", olderFolder); }
               

        public static string EXIT_CONFIRM() { return "Do you really want to exit this program ?"; }

        /// <summary>
        /// These return bare singular unit words, so any number or plural ending must be added by
        /// the caller.
        /// </summary>
        public static string SECOND() { return "second"; }
        public static string MINUTE() { return "minute"; }
        public static string HOUR() { return "hour";  }

        
        public static string ABOUT() { return "About"; }
        public static string MY_ACCOUNT() { return "My Account"; }

        public static string CLOSE() { return "Close"; }
        public static string CANCEL() { return "Cancel"; }
        public static string WALLPAPER() { return "Wallpaper"; }

        /// <summary>
        /// 100.ToString() yields "100", so the text reads "only the first 100 images will be
        /// shown". The number is written into the text here and is not read from any setting.
        /// </summary>
        public static string TOOLTIP_SHOW_100_IMAGES() { return "For better performance, only the first " + 100.ToString() + " images will be shown"; }
        public static string TOOLTIP_SHOW_MIMINIZED_INFO() { return "Wallpaper Downloader is minimized to system tray.";  }
        /// <summary>
        /// One fixed literal, returned unchanged on every call.
        /// </summary>
        public static string RESTRICT_SYNC_FREQUENCY() { return "To ensure service quality for all users, each user is limited to synchronize with the server once everyday. You can check the new wallpapers on our website www.imagehub.example. You may also help us extend our server capability by donating. Thank you very much!";  }
        
        
        public static string ASK_FOR_UPGRADE() { return "A newer version is available. Would you like to download now?"; }
        
        public static string INVALID_PROXY_HOST() { return "Please input proxy host name and port number"; }
        public static string INVALID_PROXY_CREDENTIAL() { return "Please input proxy authentication username and password";  }

        public static string NEW_USER_SIGN_UP() { return "Sign Up - create your WallpaperDownloader account"; }
        public static string NEW_USER_SIGN_UP_CONFIRM(string strEmail) { return "Congratulations! You account (" + strEmail + ") has been successfully created."; }
        /// <summary>
        /// Built the same way as the confirmation above, with the address placed between the
        /// parentheses.
        /// </summary>
        public static string NEW_USER_NOT_AVAILABLE(string strEmail) { return "The email address (" + strEmail + ") has already been used."; }

        public static string SIGN_IN() { return "Sign In";}
        public static string SIGN_UP() { return "Sign Up";}
        public static string SIGN_OUT() { return "Sign Out";}
        public static string NETWORK_ERROR() { return "A network error occurred. Please try again later"; }
        /// <summary>
        /// Ends with a space so a search term can be appended directly.
        /// </summary>
        public static string FIND_MORE() { return "Search "; }

        public static string CHECK_ACCOUNT() { return "Checking your account ..."; }

        // Menu and dialog captions of the main window
        public static string MENU_FEED() { return "Feed"; }
        public static string MENU_OPEN() { return "Open"; }
        public static string MENU_CHECK_NEW() { return "Check for new wallpapers"; }
        public static string MENU_DOWNLOAD_NEW() { return "Download new wallpapers"; }
        public static string MENU_DOWNLOAD_ALL() { return "Download all wallpapers"; }
        public static string MENU_CHECK_UPGRADE() { return "Check for upgrade"; }
        public static string MENU_EXIT() { return "Exit"; }
        public static string MENU_NEXT() { return "Next wallpaper"; }
        public static string MENU_PREVIOUS() { return "Previous wallpaper"; }
        public static string MENU_SET_WALLPAPER() { return "Set as wallpaper"; }
        public static string MENU_WALLPAPER_PAGE() { return "Current wallpaper's page"; }
        public static string MENU_SHUFFLE() { return "Shuffle"; }
        public static string MENU_SLIDESHOW() { return "Slideshow"; }
        public static string MENU_SLIDESHOW_INTERVAL() { return "Slideshow interval..."; }
        public static string MENU_STYLE() { return "Style"; }
        /// <summary>
        /// The enum value's ToString supplies the caption, so the menu text equals the member's
        /// identifier. A value that matches no defined member shows as its number.
        /// </summary>
        public static string STYLE_NAME(DesktopBackgroundStyle style) { return style.ToString(); }
        public static string MENU_BACKGROUND_COLOR() { return "Background color..."; }
        public static string MENU_IMAGE_SET() { return "Image set"; }
        public static string MENU_LATEST_IMAGES() { return "Latest images..."; }
        public static string MENU_ALL_IMAGES() { return "All images"; }
        public static string MENU_MY_SELECTION() { return "My selection"; }
        public static string MENU_ADD_SELECTION() { return "Add to my selection"; }
        public static string MENU_REMOVE_SELECTION() { return "Remove from my selection"; }
        public static string MENU_OPTIONS() { return "Options"; }
        public static string MENU_SAVE_FOLDER() { return "Save folder..."; }
        public static string MENU_AUTO_STARTUP() { return "Run at startup"; }
        public static string MENU_AUTO_DOWNLOAD() { return "Auto download"; }
        public static string MENU_AUTO_SLIDESHOW() { return "Auto slideshow"; }
        public static string MENU_PROXY() { return "Proxy"; }
        /// <summary>
        /// A nested conditional maps HTTP to "HTTP..." and NONE to "None". Any other value,
        /// including any further member or an undefined number, falls through to "Auto".
        /// </summary>
        public static string PROXY_NAME(SettingHelper.ProxyType proxy) { return proxy == SettingHelper.ProxyType.HTTP ? "HTTP..." : proxy == SettingHelper.ProxyType.NONE ? "None" : "Auto"; }
        /// <summary>
        /// The label shows the expected input as a host and a port joined by a colon, the same pair
        /// INVALID_PROXY_HOST asks for.
        /// </summary>
        public static string LABEL_PROXY_HOST() { return "Host:port"; }
        public static string LABEL_USER_NAME() { return "User name"; }
        public static string LABEL_PASSWORD() { return "Password"; }
        public static string LABEL_EMAIL() { return "Email"; }
        public static string LABEL_IMAGE_COUNT() { return "Number of images"; }
        public static string LABEL_INTERVAL() { return "Interval"; }
        /// <summary>
        /// Shared caption for confirm buttons, returned as a fixed literal like the others.
        /// </summary>
        public static string OK() { return "OK"; }
    }
}
