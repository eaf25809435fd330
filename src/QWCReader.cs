/*
 * Loads a web-service description XML document, either from a path or from a string, into string
 * fields and checks it. ParseQWC walks the children of the QBWCXML root, fills in defaults for
 * optional elements and throws on missing mandatory ones; a RestResources element switches the
 * reader from SOAP to REST mode. Validate then runs a fixed chain of checks on the key URL, which
 * is AppURL for SOAP and the authenticate URL for REST. Each check records its failure text in the
 * shared validateMsg field, and Validate throws that text or returns false. Parsing happens in the
 * constructor, so any instance is already parsed when Validate is called.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net.Security;
using System.Net.NetworkInformation;
using Logger;

namespace QBWebConnector
{
    /// <summary>
    /// Read a QWC file (WebConnectorSettings.xml) or string.
    /// If the constructor input parameter isFile is false, the input is coming from QWCServer, and it is a string containing QWC. 
    /// If it is true, the input parameter is a path to a QWC file. 
    /// </summary>
    public class QWCReader
    {
        #region Private Variables
        private string mAppName;
        private string mAppDisplayName;
        private string mAppUniqueName;
        private string mAppID;
        private string mAppURL;
        private string mAppDesc;
        private string mAppSupport;
        private string mUsername;
        private string mOwnerID;
        private string mFileID;
        private string mQBType;
        private string mStyle;
        private string mNotify;
        private string mPersonalDataPref;
        private string mIsReadOnly;
        private string mUnattendedModePref;
        private string mCertURL;
        private string mRunEvery;
        /// <summary>
        /// Set here so that a file with no AuthFlags element still reports a value; ParseQWC
        /// replaces it only when the element is present.
        /// </summary>
        private string mAuthFlags = "0xF"; // default all on

        /// <summary>
        /// Only IsTrustedApp sets this, when the key URL's domain equals the domain constant in
        /// GlobalConstants. It stays false until Validate gets that far.
        /// </summary>
        private bool isIntuitApp = false;
        /// <summary>
        /// Shared result slot for every check method. A check sets it before returning false,
        /// Validate throws it as the exception message, and several checks reset it to empty when
        /// they pass.
        /// </summary>
        private string validateMsg = "";

        /// <summary>
        /// The three certificate fields are filled only after CheckCertURL completes a request to
        /// CertURL; until then they stay empty.
        /// </summary>
        private string certName = "";
        private string certIssuer = "";
        private string certExpires = "";

        /// <summary>
        /// The REST endpoint fields start as empty strings rather than null. The REST checks at the
        /// end of ParseQWC compare against "", so this initial value is what marks a missing child
        /// element.
        /// </summary>
        private string m_rest_getInteractiveURLURL = "";
        private string m_rest_InteractiveRejectedURL = "";
        private string m_rest_isInteractiveDoneURL = "";
        private string m_rest_serverVersionURL = "";
        private string m_rest_clientVersionURL = "";
        private string m_rest_authenticateURL = "";
        private string m_rest_connectionErrorURL = "";
        private string m_rest_sendRequestXMLURL = "";
        private string m_rest_receiveResponseXMLURL = "";
        private string m_rest_getLastErrorURL = "";
        private string m_rest_closeConnectionURL = "";
        /// <summary>
        /// Starts as "SOAP" and becomes "REST" only when a RestResources element is parsed. Every
        /// check uses it to choose which URL counts as the service URL.
        /// </summary>
        private string m_appType = "SOAP";

        /// <summary>
        /// Used only by ParseURL, which needs at least two dot-separated labels to fill the domain
        /// group.
        /// </summary>
        private Regex URLParse;
        //NON ROUTABLE IP variables
        private static long classANonRoutable = 0;
        /// <summary>
        /// These six statics are overwritten on every IsThisNonRoutable call before they are read.
        /// Their zero initial values and their sharing across instances therefore carry nothing
        /// from one call to the next.
        /// </summary>
        private static long classBNonRoutable = 0;
        private static long classCNonRoutable = 0;
        private static long classANetmask = 0;
        private static long classBNetmask = 0;
        private static long classCNetmask = 0;
        /// <summary>
        /// AppVersion has no default, so it stays null when the element is absent.
        /// </summary>
        private string mAppVersion;
        #endregion

        /// <summary>
        /// Private constructor.
        /// </summary>
        private QWCReader()
		{
            // Ex: http://www.somedomain.com/anotherdomain/stuff#goes|here Spaces are allowed.
			URLParse = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]+\.)*(?<domain>[\w\-]+\.[\w\-]+)(?<port>:\d+)?(/.*)?$",
				RegexOptions.Compiled);
        }

        /// <summary>
        /// Constructor to read qwc file
        /// </summary>
        /// <param name="input">path to file or qwc content as string depending on isFile</param>
        /// <param name="isFile">Set to true if input is a file, else assumes a valid qwc xml'ed string</param>
        public QWCReader(string input, bool isFile)
            : this()
        {
            XPathDocument doc = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTD processing ignored and no resolver, a DOCTYPE is skipped and no external
            // resource named by the document is loaded while reading.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            if (isFile)
            {
                // When isFile is true, the input goes straight to XmlReader.Create as a path or
                // URI. XPathDocument loads the whole tree, so the reader can be disposed right
                // after.
                using (XmlReader reader = XmlReader.Create(input, settings))
                {
                    doc = new XPathDocument(reader);
                }
            }
            else
            {
                // String input is encoded as UTF-8 bytes and read through a read-only stream, so
                // both input modes use the same reader settings.
                Byte[] byteArray = Encoding.UTF8.GetBytes(input);
                MemoryStream ms = new MemoryStream(byteArray, false);
                using (XmlReader reader = XmlReader.Create(ms, settings))
                {
                    doc = new XPathDocument(reader);
                }
            }

            // Parsing runs inside the constructor. A missing mandatory element therefore throws
            // from construction and no half-filled instance is returned.
            ParseQWC(doc);
        }

        /// <summary>
        /// Parses WebConnectorSettings.xml
        /// </summary>
        /// <param name="doc">Input xml is a valid qwc file</param>
        public void ParseQWC(XPathDocument doc)
        {
            // The navigator starts at the document root. The full document text is logged before
            // any checks, so even files that fail the checks appear in the log.
            XPathNavigator nav = doc.CreateNavigator();
            Logger.getLogger().log("QWCReader.ParseQWC()", "Contents of QWC file: -\n" + nav.InnerXml);
            //Use first child to avoid xml header Particularly-when log from uri
            if (nav != null)
            {
                // Moves from the root to the first top-level node, which may be a comment that
                // comes before the root element.
                nav.MoveToFirstChild();
            }
            // Skips leading comments only. If the document holds nothing but comments, MoveToNext
            // fails on the last one and the root-name check below throws with an empty name.
            while (nav.NodeType.ToString() == "Comment")
            {
                if (!nav.MoveToNext()) break;
            }
            // Compare the first node to see if this is a valid QB Web connector file
            if (nav.LocalName != "QBWCXML")
            {
                // Only LocalName is compared, so a namespace prefix on QBWCXML is still accepted.
                throw new Exception("Unexpected root doc: " + nav.LocalName);
            }

            // Move to first child node.
            if (!nav.MoveToFirstChild())
            {
                // No children! can't move much further.
                throw new Exception("QWC XML has no inner data!");
            }
            // Move through the child nodes, parse data as necessary.
            bool outerMoreNodes = true;
            // Each child element is matched by exact, case-sensitive name. Unknown names are
            // ignored, and a repeated element overwrites the earlier value, so the last occurrence
            // wins.
            while (outerMoreNodes)
            {
                // A comment has an empty LocalName. If a comment is the final child, the break
                // leaves the navigator on it, no case matches, and the MoveToNext below ends the
                // loop.
                while (nav.NodeType.ToString() == "Comment")
                {
                    if (!nav.MoveToNext()) break;
                }

                string outerName = nav.LocalName;

                switch (outerName)
                {
                    case "AppName":
                        // nav.Value is the concatenated text of every descendant text node.
                        // Trimming removes only surrounding whitespace, so "  MyApp \n" becomes
                        // "MyApp".
                        mAppName = nav.Value.Trim();
                        break;

                    case "AppDisplayName":
                        mAppDisplayName = nav.Value.Trim();
                        break;

                    case "AppUniqueName":
                        mAppUniqueName = nav.Value.Trim();
                        break;

                    case "AppID":
                        mAppID = nav.Value.Trim();
                        break;

                    case "AppURL":
                        mAppURL = nav.Value.Trim();
                        break;

                    case "AppVersion":
                        mAppVersion = nav.Value.Trim();
                        break;

                    case "AppDescription":
                        mAppDesc = nav.Value.Trim();
                        break;

                    case "AppSupport":
                        mAppSupport = nav.Value.Trim();
                        break;

                    case "UserName":
                        mUsername = nav.Value.Trim();
                        break;

                    case "OwnerID":
                        mOwnerID = nav.Value.Trim();
                        break;

                    case "FileID":
                        mFileID = nav.Value.Trim();
                        break;

                    case "QBType":
                        mQBType = nav.Value.Trim();
                        break;

                    case "Style":
                        mStyle = nav.Value.Trim();
                        break;

                    case "CertURL":
                        mCertURL = nav.Value.Trim();
                        break;

                    case "PersonalDataPref":
                        mPersonalDataPref = nav.Value.Trim();
                        break;

                    case "IsReadOnly":
                        mIsReadOnly = nav.Value.Trim();
                        break;

                    case "UnattendedModePref":
                        mUnattendedModePref = nav.Value.Trim();
                        break;

                    case "AuthFlags":
                        mAuthFlags = nav.Value.Trim();
                        break;

                    case "Notify":
                        mNotify = nav.Value.Trim();
                        break;

                    case "RestResources":
                        // REST mode is chosen as soon as the element appears, even if it is empty.
                        // An empty RestResources then fails the REST checks below, because every
                        // endpoint field stays "".
                        m_appType = "REST";
                        // Steps into the endpoint list. The MoveToParent after the loop brings the
                        // navigator back to RestResources, so the outer MoveToNext continues with
                        // its siblings.
                        if (nav.MoveToFirstChild())
                        {
                            {
                                bool moreNodes = true;
                                while (moreNodes)
                                {
                                    // Endpoint names are case-sensitive. The three interactive
                                    // URLs are stored here but are not required by the checks at
                                    // the end of this method.
                                    switch (nav.LocalName)
                                    {
                                        case "getInteractiveURLURL":
                                            m_rest_getInteractiveURLURL = nav.Value.Trim();
                                            break;

                                        case "InteractiveRejectedURL":
                                            m_rest_InteractiveRejectedURL = nav.Value.Trim();
                                            break;

                                        case "isInteractiveDoneURL":
                                            m_rest_isInteractiveDoneURL = nav.Value.Trim();
                                            break;

                                        case "serverVersionURL":
                                            m_rest_serverVersionURL = nav.Value.Trim();
                                            break;

                                        case "clientVersionURL":
                                            m_rest_clientVersionURL = nav.Value.Trim();
                                            break;

                                        case "authenticateURL":
                                            m_rest_authenticateURL = nav.Value.Trim();
                                            break;

                                        case "connectionErrorURL":
                                            m_rest_connectionErrorURL = nav.Value.Trim();
                                            break;

                                        case "sendRequestXMLURL":
                                            m_rest_sendRequestXMLURL = nav.Value.Trim();
                                            break;

                                        case "receiveResponseXMLURL":
                                            m_rest_receiveResponseXMLURL = nav.Value.Trim();
                                            break;

                                        case "getLastErrorURL":
                                            m_rest_getLastErrorURL = nav.Value.Trim();
                                            break;

                                        case "closeConnectionURL":
                                            m_rest_closeConnectionURL = nav.Value.Trim();
                                            break;
                                    }

                                    moreNodes = nav.MoveToNext();
                                    if (moreNodes == false) break;
                                }
                            }

                            // Without this step the outer loop's MoveToNext would continue among
                            // the RestResources children instead of the top-level elements.
                            nav.MoveToParent();
                        }
                        break;

                    case "Scheduler":
                        // Only the first child of Scheduler is examined. If that child is a
                        // comment or another element, mRunEvery stays null.
                        if (nav.MoveToFirstChild())
                        {
                            if (nav.LocalName == "RunEveryNMinutes")
                            {
                                // Minutes are stored as seconds in text form: "5" → 5 × 60 = 300 →
                                // "300". Non-numeric text makes Convert.ToInt32 throw, and parsing
                                // is aborted.
                                mRunEvery = Convert.ToString(Convert.ToInt32(nav.Value.Trim()) * 60);
                            }
                            if (nav.LocalName == "RunEveryNSeconds")
                            {
                                // A seconds value is kept as the trimmed text without any numeric
                                // check.
                                mRunEvery = nav.Value.Trim();
                            }

                            // Returns to Scheduler so that the outer MoveToNext moves on to its
                            // sibling.
                            nav.MoveToParent();
                        }
                        break;
                }

                // MoveToNext returns false after the last child of QBWCXML, which ends the walk.
                outerMoreNodes = nav.MoveToNext();
                if (outerMoreNodes == false) break;
            }

            // Check mandatory fields
            if (mAppName == null)
            {
                // AppName is checked first and logged on failure. Once present, it is passed to
                // the logger so that later entries carry the application name.
                QBWCLogger.Instance.LogError(0, "Appname is null");
                throw new Exception("Web Service Description is missing AppName field");
            }

            QBWCLogger.Instance.setAppName(mAppName);

            //if AppDisplayName is not found set it to blank. No error.
            if (mAppDisplayName == null)
            {
                // The display name and unique name are optional and become "" when absent, with no
                // error.
                mAppDisplayName = "";
            }
            //if AppDisplayUniqueName is not found set it to blank. No error.
            if (mAppUniqueName == null)
            {
                mAppUniqueName = "";
            }

            // The mandatory checks run in this order, so when several elements are missing, only
            // the first one in this sequence is named in the exception.
            if (mAppID == null)
            {
                throw new Exception("Web Service Description is missing AppID field");
            }
            // AppURL is required only in SOAP mode. REST uses the authenticate URL as its service
            // URL instead.
            if (mAppURL == null && m_appType == "SOAP")
            {
                throw new Exception("Web Service Description is missing AppURL field");
            }
            if (mAppDesc == null)
            {
                throw new Exception("Web Service Description is missing AppDesc field");
            }
            if (mAppSupport == null)
            {
                throw new Exception("Web Service Description is missing AppSupport field");
            }
            if (mUsername == null)
            {
                throw new Exception("Web Service Description is missing Username field");
            }
            if (mOwnerID == null)
            {
                throw new Exception("Web Service Description is missing OwnerID field");
            }
            if (mFileID == null)
            {
                throw new Exception("Web Service Description is missing FileID field");
            }
            if (mQBType == null)
            {
                throw new Exception("Web Service Description is missing QBType field");
            }
            // The "Document" default applies only in SOAP mode, so a REST file without Style
            // leaves Style null.
            if (mStyle == null && m_appType == "SOAP")
            {
                mStyle = "Document";
            }
            // The remaining optional elements are normalized to "" so that callers and Validate
            // never see null for them.
            if (mNotify == null)
            {
                mNotify = "";
            }
            if (mCertURL == null)
            {
                mCertURL = "";
            }
            if (mPersonalDataPref == null)
            {
                mPersonalDataPref = "";
            }
            if (mIsReadOnly == null)
            {
                mIsReadOnly = "";
            }
            if (mUnattendedModePref == null)
            {
                mUnattendedModePref = "";
            }
            if (mAuthFlags == null)
            {
                mAuthFlags = "0xF";
            }

            // If we are using a REST API then check the required parameters and fail is an element is missing
            if (m_appType == "REST")
            {
                // The REST checks compare against "" because the endpoint fields start empty. An
                // element that is present but blank fails in the same way as one that is missing.
                if (m_rest_serverVersionURL == "")
                {
                    throw new Exception("Web Service Description is missing serverVersion field");
                }
                if (m_rest_clientVersionURL == "")
                {
                    throw new Exception("Web Service Description is missing clientVersion field");
                }
                if (m_rest_authenticateURL == "")
                {
                    throw new Exception("Web Service Description is missing authenticate field");
                }
                if (m_rest_connectionErrorURL == "")
                {
                    throw new Exception("Web Service Description is missing connectionError field");
                }
                if (m_rest_sendRequestXMLURL == "")
                {
                    throw new Exception("Web Service Description is missing sendRequestXML field");
                }
                if (m_rest_receiveResponseXMLURL == "")
                {
                    throw new Exception("Web Service Description is missing receiveResponseXML field");
                }
                if (m_rest_getLastErrorURL == "")
                {
                    throw new Exception("Web Service Description is missing getLastError field");
                }
                if (m_rest_closeConnectionURL == "")
                {
                    throw new Exception("Web Service Description is missing closeConnection field");
                }
            }
        }

        //Validation
        public bool Validate()
        {
            //BUG 627635: If the AppURL is localhost, perform DNS check
            if (isLocalhost())
            {
                // A localhost service URL that resolves to the loopback address is accepted at
                // once. The trust, https, domain, certificate and support checks below are all
                // skipped, and IsIntuitApp stays false.
                return true;
            }
            // A service URL whose host is a literal private-range IP address is also accepted
            // without further checks. Otherwise this step may leave a message that the next check
            // overwrites.
            if (isNonRoutable())
            {
                return true;
            }

            // From here on, each failing check throws its validateMsg. Only the support-URL check
            // returns false instead, after asking the user.
            if (!IsTrustedApp())
                throw new Exception(validateMsg);

            if (!CheckHttps())
                throw new Exception(validateMsg);


            if (!CheckDomains())
                throw new Exception(validateMsg);

            // ParseQWC turns a missing CertURL into "", so this branch handles the absent case. It
            // must run before CheckCertURL, which reads CertURL. Once defaulted this way, the host
            // comparison in CheckCertURL matches trivially.
            if (mCertURL == null || mCertURL.Length == 0)
            {
                if (m_appType == "REST")
                {
                    mCertURL = m_rest_authenticateURL;
                }
                if (m_appType == "SOAP")
                {
                    mCertURL = mAppURL;
                }
            }
            if (!CheckCertURL())
                throw new Exception(validateMsg);

            // CheckSupportURL may show a yes/no dialog. It returns false only when the user
            // declines to continue.
            if (!CheckSupportURL())
                return false;


            return true;
        }

        /// <summary>
        /// The URL that identifies the service: AppURL in SOAP mode, the authenticate URL in REST
        /// mode. Several checks repeat this choice inline instead of reading this property.
        /// </summary>
        private String keyURL
        {
            get
            {
                String theURL = AppURL;

                if (m_appType == "REST")
                {
                    theURL = rest_authenticateURL;
                }

                return theURL;
            }
        }

        //BUG 637590
        //TRIMMED DOMAIN
        private bool ParseURL(string URL,
            ref string protocol,
            ref string host,
            ref string domain,
            ref string port)
        {
            Match result = URLParse.Match(URL);
            if (!result.Success)
                return false;

            // Each output is filled only if the caller passed a non-null string, so passing null
            // skips that group.
            if (protocol != null)
                protocol = result.Result("${proto}");
            if (host != null)
                host = result.Result("${host}");
            if (domain != null)
                domain = result.Result("${domain}");
            if (port != null)
                port = result.Result("${port}");

            return true;
        }


        /// <summary>
        /// Checks to ensure that the Application name and ID in the QWC file are trusted
        /// Sets a flag if the app is an Intuit app
        /// </summary>
        /// <returns>True if trusted</returns>
        private bool IsTrustedApp()
        {
            // Preset so that a false return from ParseURL below carries a parse-failure message.
            validateMsg = "Could not parse application URL";

            string protocol = "";
            string host = "";
            string domain = "";
            string port = "";

            bool isValidAppName = false;
            //Check if the app name is in list
            for (int idx = 0; idx < GlobalConstants.TRUSTED_APPNAMES.GetLength(0); idx++)
            {
                if (AppName == GlobalConstants.TRUSTED_APPNAMES[idx])
                {
                    isValidAppName = true;
                    break;
                }
            }
            // Only names found in the trusted list face the ID, protocol and domain rules below.
            // Any other name passes this check immediately.
            if (!isValidAppName) return true;

            //Check the app id and intuit domain

            if (!ParseURL(keyURL, ref protocol, ref host, ref domain, ref port))
            {
                //this means e.domain in not identified the app url hence returning false  
                return false;
            }


            // The flag is set before the ID check, so it can be true even when this method goes on
            // to return false.
            if (domain == GlobalConstants.CONST_INTUIT_DOMAIN)
            {
                isIntuitApp = true;
            }

            validateMsg = "Invalid application name";
            bool isAppID = false;
            //Check if the app id is in list
            for (int idx = 0;
                idx < GlobalConstants.TRUSTED_APPIDS.GetLength(0);
                idx++)
            {
                if (AppID == GlobalConstants.TRUSTED_APPIDS[idx])
                {
                    isAppID = true;
                    break;
                }
            }
            // A listed name paired with an ID that is not in the list fails with the "Invalid
            // application name" message set just above.
            if (!isAppID) return false;

            if (keyURL == null || keyURL == "")
                return false;

            // The protocol and domain are compared as exact, case-sensitive strings against the
            // constants.
            if (protocol != GlobalConstants.CONST_SECURE_HTTP_PROTOCOL)
                return false;

            if (domain != GlobalConstants.CONST_INTUIT_DOMAIN)
                return false;

            validateMsg = "";
            return true;
        }


        #region check for non-routable Ips

        /// <summary>
        /// Checks whether the service URL points to localhost and localhost
        /// resolves to the loopback address.
        /// </summary>
        /// <returns>True if the service runs on localhost</returns>
        private bool isLocalhost()
        {
            string theURL = AppURL;

            if (m_appType == "REST")
            {
                theURL = rest_authenticateURL;
            }

            //BUG 756813: We should allow other Hosts even if they are not "localhost"
            Regex regLocalhost = new Regex("^(" + GlobalConstants.CONST_HTTP_URL_PROTOCOL + "|" + GlobalConstants.CONST_HTTPS_URL_PROTOCOL +
                ")://" + GlobalConstants.CONST_LOCAL_HOST_NAME + @"(:\d+)?(/|$)");
            if (!regLocalhost.IsMatch(theURL))
            {
                return false;
            }

            //Check if the server runs on localhost eg: http://localhost/scsn ==> true, else false.
            if (DnsResolved(GlobalConstants.CONST_LOCAL_HOST_NAME) == true)
            {
                return true;
            }

            return false;
        }

        private bool CheckHttps()
        {
            string theURL = AppURL;

            if (m_appType == "REST")
            {
                theURL = rest_authenticateURL;
            }

            // This is a case-sensitive prefix test, so the scheme must be written exactly as the
            // HTTPS constant followed by "://".
            if (!theURL.StartsWith(GlobalConstants.CONST_HTTPS_URL_PROTOCOL + "://"))
            {
                validateMsg = "The application " + AppName +
                    "'s Service URL is not on a secure (https) server";
                return false;
            }
            return true;
        }



        /// <summary>
        /// This method returns true if the service URL's IP lies in the range of Non-Routable
        /// IPs mentioned in the constant values else returns false.
        /// </summary>
        /// <returns></returns>
        /// 
        private bool isNonRoutable()
        {
            string theURL = AppURL;

            if (m_appType == "REST")
            {
                theURL = rest_authenticateURL;
            }


            Regex regIPFormat = new Regex(@"/\d+\.\d+\.\d+\.\d+",
                    RegexOptions.Compiled);
            if (regIPFormat.IsMatch(theURL))
            {
                // A private-range literal makes Validate accept the URL and stop checking.
                if (IsThisNonRoutable(getIP(theURL)))
                {
                    return true;
                }
                else
                {
                    // A public IP literal is logged and returns false. Validate then runs the
                    // remaining checks, and the first of them replaces this message.
                    validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1068_NONROUTABLE_APP_IP_ADDRESS, AppName);
                    QBWCLogger.Instance.LogError(1068, validateMsg);
                    return false;
                }

            }

            // The support URL is examined only when the service URL held no IP literal.
            if (regIPFormat.IsMatch(AppSupport))
            {
                if (IsThisNonRoutable(getIP(AppSupport)))
                {
                    // A private support URL says nothing of where the service runs: go on with its checks.
                    return false;
                }
                else
                {
                    // A public IP literal in the support URL is logged, but the return value is
                    // still false, the same as for a private one.
                    validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1069_NONROUTABLE_SUPPORT_URL_IP_ADDRESS, AppName);
                    QBWCLogger.Instance.LogError(1069, validateMsg);
                    return false;
                }
            }

            return false;
        }

        private string getIP(string theURL)
        {
            int startIdx = theURL.IndexOf("//");
            if (startIdx >= 0)
            {
                theURL = theURL.Substring(startIdx + 2);
            }

            int lastIdx = theURL.IndexOf("/");
            if (lastIdx >= 0)
            {
                if (theURL.Contains(":"))
                {
                    lastIdx = theURL.IndexOf(":");
                }
                theURL = theURL.Substring(0, lastIdx);
            }
            else if (theURL.Contains(":"))
            {
                theURL = theURL.Substring(0, theURL.IndexOf(":"));
            }

            return theURL;
        }

        /// <summary>
        /// Returns true if the given IP lies in one of the private (non-routable) ranges.
        /// </summary>
        /// <returns>True if non-routable</returns>
        private Boolean IsThisNonRoutable(String ip)
        {
            // The range addresses and masks are converted from the dotted constants on every call.
            classANonRoutable = Dot2LongIP(GlobalConstants.CONST_CLASS_A_NON_ROUTABLE_IP_ADDRESS);
            classBNonRoutable = Dot2LongIP(GlobalConstants.CONST_CLASS_B_NON_ROUTABLE_IP_ADDRESS);
            classCNonRoutable = Dot2LongIP(GlobalConstants.CONST_CLASS_C_NON_ROUTABLE_IP_ADDRESS);

            classANetmask = Dot2LongIP(GlobalConstants.CONST_CLASS_A_NON_ROUTABLE_IP_ADDRESS_MASK);
            classBNetmask = Dot2LongIP(GlobalConstants.CONST_CLASS_B_NON_ROUTABLE_IP_ADDRESS_MASK);
            classCNetmask = Dot2LongIP("255.255.0.0");


            bool isThisNonRoutable = false;

            Int64 longIP = Dot2LongIP(ip);
            if ((longIP & classANetmask) == classANonRoutable)
            {
                isThisNonRoutable = true;
            }
            else if ((longIP & classBNetmask) == classBNonRoutable)
            {
                isThisNonRoutable = true;
            }
            else if ((longIP & classCNetmask) == classCNonRoutable)
            {
                isThisNonRoutable = true;
            }
            else
            {
                isThisNonRoutable = false;
            }

            return isThisNonRoutable;
        }
        #endregion


        ///BUG 637590
        //TRIMMED DOMAIN REGEX ERROR
        private bool CheckDomains()
        {
            bool result = false;

            // BUG 939125: CheckDomains() method -- Trimmed domain case
            string theURL = AppURL;

            if (m_appType == "REST")
            {
                theURL = rest_authenticateURL;
            }

            // Match without any checks on the characters before the first dot.
            Regex regRelaxed = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]+)*(?<port>:\d+)?(/.*)?$",
                RegexOptions.Compiled);

            String theKeyUrlHost = "";
            String theSupportUrlHost = "";


            // The relaxed pattern allows no dots in the host, so it matches only single-label
            // hosts such as "server" or "localhost". Any dotted host fails and falls through to
            // the domain comparison.
            Match matchKeyURL = regRelaxed.Match(theURL);
            Match matchSupportURL = regRelaxed.Match(AppSupport);

            if (matchKeyURL.Success && matchSupportURL.Success)
            {
                theKeyUrlHost = matchKeyURL.Result("${host}");
                theSupportUrlHost = matchSupportURL.Result("${host}");
                // When both URLs have single-label hosts, the hosts must be identical strings,
                // including case.
                if (theKeyUrlHost == theSupportUrlHost)
                {
                    validateMsg = "";
                    result = true;
                }
                else
                {
                    validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1073_APP_URL_AND_SUPPORT_URL_ARE_DIFFERENT, AppName);
                    QBWCLogger.Instance.LogError(1073, validateMsg);
                    result = false;
                }
            }
            else
            {

                Regex regex = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]+\.)*(?<domain>[\w\-]+\.[\w\-]+)(?<port>:\d+)?(/.*)?$",
                    RegexOptions.Compiled);

                String theKeyUrldomain = "";
                String theSupportUrldomain = "";

                Match matchKey = regex.Match(theURL);
                Match matchSupport = regex.Match(AppSupport);

                // The cannot-check message is set and logged whenever this branch runs. It is
                // cleared only when the domains match.
                validateMsg = MM.GetMessage(MM.ErrorCodes.CANNOT_CHECK_IF_URL_AND_SUPPORT_URL_ARE_DIFFERENT, AppName);
                QBWCLogger.Instance.LogError(1000, validateMsg);

                if (matchKey.Success && matchSupport.Success)
                {
                    theKeyUrldomain = matchKey.Result("${domain}");
                    theSupportUrldomain = matchSupport.Result("${domain}");
                    if (theKeyUrldomain == theSupportUrldomain)
                    {
                        validateMsg = "";
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks AppSupport for a reachable server
        /// </summary>
        /// <returns>true if support url is found</returns>
        private bool CheckSupportURL()
        {
            bool isSupportURLVerified = true;
            try
            {
                // ServicePointManager is process-wide, so this protocol setting also applies to
                // every later request made in the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AppSupport);
                // GetResponse throws a WebException for 4xx and 5xx replies, so the default case
                // below sees only other codes, for example 204 No Content.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                HttpStatusCode statusCode = response.StatusCode;
                // The response is closed before the status is examined, which releases the
                // connection whichever branch runs.
                response.Close();
                switch (statusCode)
                {
                    case HttpStatusCode.OK: break;
                    case HttpStatusCode.Accepted: break;
                    default:
                        validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1003_AUTH_ERROR_APP_SUPPORT_URL, AppName, AppSupport);
                        QBWCLogger.Instance.LogError(1003, validateMsg);
                        // The outcome depends on the user's answer: Yes keeps the support URL
                        // accepted, and anything else rejects it.
                        isSupportURLVerified = ShowSuppURLWarning(validateMsg);
                        break;
                }
                return isSupportURLVerified;
            }
            catch (WebException webEx)
            {
                if (webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    // A protocol error includes the server's response, so its status code and
                    // description are added to the text shown to the user.
                    validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1003_AUTH_ERROR_APP_SUPPORT_URL, AppName, AppSupport) +
                        "\r\n\r\nPossible problem:\r\nStatus Code : " + ((HttpWebResponse)webEx.Response).StatusCode;
                    validateMsg += "\r\nStatus Description : " + ((HttpWebResponse)webEx.Response).StatusDescription;
                    isSupportURLVerified = ShowSuppURLWarning(validateMsg);
                }
                else
                {
                    // Other web failures, such as name resolution, timeouts or TLS errors, have no
                    // response to report, so only the general message is shown.
                    validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1003_AUTH_ERROR_APP_SUPPORT_URL, AppName, AppSupport);
                    isSupportURLVerified = ShowSuppURLWarning(validateMsg);
                }
                // The exception is logged after the dialog, so the entry is written after the user
                // has answered.
                QBWCLogger.Instance.LogError(1003, validateMsg + webEx);
                return isSupportURLVerified;
            }
            catch
            {
                // Catches non-web failures, for example a malformed AppSupport that makes
                // WebRequest.Create throw, or an ftp URL whose request object cannot be cast to
                // HttpWebRequest.
                validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1003_AUTH_ERROR_APP_SUPPORT_URL, AppName, AppSupport);
                QBWCLogger.Instance.LogError(1003, validateMsg);
                isSupportURLVerified = ShowSuppURLWarning(validateMsg);
                return isSupportURLVerified;
            }
        }


        /// <summary>
        /// Check if the hostname is resolved
        /// </summary>
        /// <param name="hostString">hostname</param>
        /// <returns>true if resolved</returns>
        private bool DnsResolved(string hostString)
        {
            try
            {
                // Dns.Resolve is obsoleted hence replaced with Dns.GetHostEntry
                Boolean isLookedUpAddressFound = false;
                // Each resolved address is turned into text and compared with the loopback
                // constant as an exact string. An address of the other IP family, whose text form
                // differs, does not count.
                IPHostEntry hostIPs = Dns.GetHostEntry(hostString);
                IPAddress[] address = hostIPs.AddressList;
                String ipAsString;

                for (int i = 0; i < address.Length; i++)
                {
                    ipAsString = Convert.ToString(address[i]);
                    if (ipAsString.Equals(GlobalConstants.CONST_LOOPBACK_ADDRESS))
                    {
                        isLookedUpAddressFound = true;
                        break;
                    }
                }

                return isLookedUpAddressFound;
            }
            catch (SocketException se)
            {
                // Each handler records the failure in validateMsg, logs it and returns false. C#
                // requires the specific exception types to be caught before the general Exception.
                this.validateMsg = "The application " + this.AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to SocketException --" +
                    "\nSource : " + se.Source + "\nMessage : " + se.Message;
                QBWCLogger.Instance.LogError(0, validateMsg);
                return false;
            }
            catch (ArgumentNullException ae)
            {
                this.validateMsg = "The application " + this.AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to ArgumentNullException" +
                    "\nSource : " + ae.Source + "\nMessage : " + ae.Message;
                QBWCLogger.Instance.LogError(0, validateMsg);
                return false;
            }
            catch (NullReferenceException ne)
            {
                this.validateMsg = "The application " + this.AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to NullReferenceException" +
                    "\nSource : " + ne.Source + "\nMessage : " + ne.Message;
                QBWCLogger.Instance.LogError(0, validateMsg);
                return false;
            }
            catch (Exception e)
            {
                this.validateMsg = "The application " + this.AppName + "'s Service URL contains localhost. However, Dns.Resolve() failed due to Exception -- " +
                    "\nSource : " + e.Source + "\nMessage : " + e.Message + "\nSource : " + e.Source + "\nMessage : " + e.Message;
                QBWCLogger.Instance.LogError(0, validateMsg);
                return false;
            }

        }

        /// <summary>
        /// Convert Dotted IP(10.17.2.2) to Number
        /// </summary>
        /// <param name="DottedIP"></param>
        /// <returns></returns>
        public long Dot2LongIP(string DottedIP)
        {
            int i;
            string[] arrDec;
            long num = 0;
            // An empty string maps to 0. Any other input is split on dots, and a non-numeric part
            // makes long.Parse throw.
            if (DottedIP == "")
            {
                return (0);
            }
            else
            {
                arrDec = DottedIP.Split('.');
                for (i = 0; i < arrDec.Length; i++)
                {
                    num <<= 8;
                    num += (long.Parse(arrDec[i]) % 256);
                }
                return (num);
            }
        }
				
		#region CertURL Validation
                /// <summary>
        /// Checks CertURL for a reachable verified server
        /// </summary>
        /// <returns>true if cert url is found</returns>
        private bool CheckCertURL()
        {
            bool ret = false;

            // Take a copy of the "real" url.

            String theURL = AppURL;
            if (m_appType == "REST")
            {
                theURL = rest_authenticateURL;
            }

            // Match without any checks on the characters before the first dot. HOSTS file use case allows a simple name to resolve to loopback address.
            Regex regRelaxed = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]+)*(?<port>:\d+)?(/.*)?$",
                RegexOptions.Compiled);

            String theKeyUrlHost = "";
            String theCertUrlHost = "";

            // The same two-step comparison as CheckDomains is used: exact single-label hosts
            // first, then the last two labels. Here the service URL is compared with CertURL
            // instead of the support URL.
            Match matchKeyURL = regRelaxed.Match(theURL);
            Match matchCertURL = regRelaxed.Match(CertURL);

            if (matchKeyURL.Success && matchCertURL.Success)
            {
                theKeyUrlHost = matchKeyURL.Result("${host}");
                theCertUrlHost = matchCertURL.Result("${host}");
                if (theKeyUrlHost == theCertUrlHost)
                {
                    validateMsg = "";
                    ret = true;
                }
                else
                {
                    validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1072_KEYURL_CERT_URL_ARE_DIFFERENT, AppName);
                    QBWCLogger.Instance.LogError(1072, validateMsg);
                    ret = false;
                }
            }
            else
            {
                Regex regex = new Regex(@"^(?<proto>\w+)://(?<host>[\w\-]+\.)*(?<domain>[\w\-]+\.[\w\-]+)(?<port>:\d+)?(/.*)?$",
                    RegexOptions.Compiled);

                String theKeyUrldomain = "";
                String theCertUrldomain = "";

                Match matchKey = regex.Match(theURL);
                Match matchCert = regex.Match(CertURL);

                // On a domain mismatch, the cannot-check message is logged under 1070. If either
                // URL fails the pattern, ret stays false and nothing is logged.
                validateMsg = MM.GetMessage(MM.ErrorCodes.CANNOT_CHECK_IF_KEYURL_CERT_URL_ARE_DIFFERENT, AppName);

                if (matchKey.Success && matchCert.Success)
                {
                    theKeyUrldomain = matchKey.Result("${domain}");
                    theCertUrldomain = matchCert.Result("${domain}");
                    if (theKeyUrldomain == theCertUrldomain)
                    {
                        validateMsg = "";
                        ret = true;
                    }
                    else
                    {
                        QBWCLogger.Instance.LogError(1070, validateMsg);
                        ret = false;
                    }
                }
            }
            // The certificate request is made only when the hosts or domains agree.
            if (ret)
            {
                try
                {
                    // *** This functionality was put in place for builds where MS.NET Framework 2.0 is used.
                    // In such cases WebRequest doesn't actually check certificate so we need to implement this manual check. For
                    // example, for a certificate named in the URL (e.g. example.com) it'll barf with "Could not find expected certificate"
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    // *** This line is to avoid error of user is not allowed to read the certificates
                    myCertPolicy mypolicy = new myCertPolicy();
                    // The current policy is saved so that it can be put back once the request
                    // finishes.
                    ICertificatePolicy policy = ServicePointManager.CertificatePolicy;
                    ServicePointManager.CertificatePolicy = mypolicy;

                    // A plain GET request goes to CertURL. Afterwards the certificate details are
                    // read back from the policy object that was installed for this request.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CertURL);
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    response.Close();

                    // These fields are assigned only after GetResponse returns without throwing.
                    certName = mypolicy.certName;
                    certIssuer = mypolicy.certIssuer;
                    certExpires = mypolicy.certExpires;

                    // Restore policy
                    ServicePointManager.CertificatePolicy = policy;
                }
                catch (Exception excep)
                {
                    String myMsg = null;
                    // A name-resolution failure is recognized by the exception's message text.
                    // Every other failure is reported as a certificate verification error.
                    if (excep.Message.Contains("The remote name could not be resolved:"))
                    {
                        validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1087_HOST_NOT_REACHABLE) + "\n Check if you are connected to internet \n";
                        QBWCLogger.Instance.LogError(1087, validateMsg);
                        myMsg = validateMsg;
                    }
                    else
                    {
                        validateMsg = MM.GetMessage(MM.ErrorCodes.QBWC1048_COULD_NOT_VERIFY_APP_WEB_SERVER_CERTIFICATE);
                        QBWCLogger.Instance.LogError(1048, validateMsg);
                        myMsg = validateMsg + "\n\n\n";
                    }

                    // This detailed text goes only to the log. validateMsg keeps the short form,
                    // which Validate throws.
                    myMsg = myMsg + "Certificate URL: " + CertURL;
                    myMsg = myMsg + "StackTrace:\n" + excep.StackTrace + "\n\n";
                    myMsg = myMsg + "Message (description of the exception):\n" + excep.Message + "\n\n";
                    myMsg = myMsg + "Source (name of application or object that caused the exception):\n" + excep.Source + "\n\n";
                    myMsg = myMsg + "TargetSite (method that threw the exception):\n" + excep.TargetSite + "\n\n";
                    myMsg = myMsg + "InnerException:\n" + excep.InnerException + "\n\n";

                    // When the server rejected the GET with 405, the log text gets a hint about
                    // pointing CertURL at a URL that accepts GET requests.
                    if (excep.Message.IndexOf("(405) Method Not Allowed") >= 0)
                    {
                        myMsg += "\r\n\r\nNote: One possible solution is to either make Application URL handle GETs, or (more likely) add a <CertURL> specification in the .qwc file pointing to a sibling URL that can handle GET's and whose certificate can be verified.";
                    }

                    Logger.getLogger().log(myMsg);

                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Displays a warning if support url is not working
        /// </summary>
        /// <param name="validateMsg"></param>
        /// <returns></returns>
        private bool ShowSuppURLWarning(string validateMsg)
        {
            // Shows a modal yes/no dialog. Only Yes returns true; No returns false. The parameter
            // hides the field of the same name, so the text shown is the caller's argument.
            DialogResult res = MM.ShowError(validateMsg,
                MM.Buttons.BTN_YESNO, MM.Icons.ICO_QUESTION);

            if (res != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region "Property Getters and Setters"
        /// <summary>
        /// Validation Error Message
        /// </summary>
        public string ValidateMsg
        {
            // After Validate returns false, this holds the support-URL failure text. After a check
            // passes, it may be empty.
            get { return validateMsg; }
        }

        /// <summary>
        /// Application name
        /// </summary>
        public string AppName
        {
            // The setter changes only this field. The logger keeps the name it was given during
            // parsing.
            get { return mAppName; }
            set { mAppName = value; }
        }

        /// <summary>
        /// Application display name
        /// </summary>
        public string AppDisplayName
        {
            get { return mAppDisplayName; }
            set { mAppDisplayName = value; }
        }


        /// <summary>
        /// Application unique name
        /// </summary>
        public string AppUniqueName
        {
            get { return mAppUniqueName; }
            set { mAppUniqueName = value; }
        }

        /// <summary>
        /// AppID is always non-null after construction, because parsing throws when it is missing.
        /// </summary>
        public string AppID
        {
            get { return mAppID; }
        }

        public string AppURL
        {
            get { return mAppURL; }
        }

        public string AppDesc
        {
            get { return mAppDesc; }
        }

        public string AppSupport
        {
            get { return mAppSupport; }
        }

        public string Username
        {
            get { return mUsername; }
        }

        public string OwnerID
        {
            get { return mOwnerID; }
        }

        public string FileID
        {
            get { return mFileID; }
        }

        public string QBType
        {
            get { return mQBType; }
        }

        public string Style
        {
            get { return mStyle; }
        }

        public string Notify
        {
            get { return mNotify; }
        }

        public string PersonalDataPref
        {
            get { return mPersonalDataPref; }
        }

        public string IsReadOnly
        {
            get { return mIsReadOnly; }
        }

        public string UnattendedModePref
        {
            get { return mUnattendedModePref; }
        }

        /// <summary>
        /// This is "" after parsing when the element was absent. Validate replaces it with the
        /// service URL before the certificate check.
        /// </summary>
        public string CertURL
        {
            get { return mCertURL; }
        }

        public string AuthFlags
        {
            get { return mAuthFlags; }
        }

        /// <summary>
        /// The schedule interval in seconds, as text. It is null when no Scheduler, or no
        /// recognized first child, was present.
        /// </summary>
        public string RunEvery
        {
            get { return mRunEvery; }
        }

        /// <summary>
        /// Empty until CheckCertURL completes its certificate request.
        /// </summary>
        public string CertName
        {
            get { return certName; }
        }

        public string CertIssuer
        {
            get { return certIssuer; }
        }

        public string CertExpires
        {
            get { return certExpires; }
        }

        /// <summary>
        /// In SOAP mode, the REST endpoint getters return "".
        /// </summary>
        public string rest_getInteractiveURLURL
        {
            get { return m_rest_getInteractiveURLURL; }
        }
        public string rest_InteractiveRejectedURL
        {
            get { return m_rest_InteractiveRejectedURL; }
        }
        public string rest_isInteractiveDoneURL
        {
            get { return m_rest_isInteractiveDoneURL; }
        }
        public string rest_clientVersionURL
        {
            get { return m_rest_clientVersionURL; }
        }
        public string rest_authenticateURL
        {
            get { return m_rest_authenticateURL; }
        }
        public string rest_connectionErrorURL
        {
            get { return m_rest_connectionErrorURL; }
        }
        public string rest_sendRequestXMLURL
        {
            get { return m_rest_sendRequestXMLURL; }
        }
        public string rest_receiveResponseXMLURL
        {
            get { return m_rest_receiveResponseXMLURL; }
        }
        public string rest_getLastErrorURL
        {
            get { return m_rest_getLastErrorURL; }
        }
        public string rest_closeConnectionURL
        {
            get { return m_rest_closeConnectionURL; }
        }
        /// <summary>
        /// "REST" when a RestResources element was parsed, otherwise "SOAP".
        /// </summary>
        public string appType
        {
            get { return m_appType; }
        }

        /// <summary>
        /// Gets a boolean flag indicating whether the QWC file is an Intuit app
        /// </summary>
        public bool IsIntuitApp
        {
            get
            {
                // Meaningful only after Validate has reached IsTrustedApp. The localhost and
                // private-IP shortcuts return before that, so the flag stays false in those cases.
                return isIntuitApp;
            }
        }

        /// <summary>
        /// Gets the application version as defined in Web connector settings
        /// </summary>
        public String AppVersion
        {
            // Null when the file has no AppVersion element; no default is applied.
            get { return mAppVersion; }
        }
        #endregion
    }
}
