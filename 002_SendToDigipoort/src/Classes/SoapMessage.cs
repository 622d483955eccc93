using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using ServiceStack.Text;
using System.IO.Compression;
using System.Xml.Linq;

namespace SendToDigipoort.Classes
{
    //XML Message API Classes

    public class SoapMessage
    {
        /// <summary>
        /// Shared writer settings used both to build every request and to re-indent replies in
        /// prettifyDetail; OmitXmlDeclaration stops WriteStartDocument from emitting a declaration,
        /// and NewLineOnAttributes puts each namespace declaration on the envelope on its own line.
        /// </summary>
        private readonly XmlWriterSettings _xmlWsSettings;

        /// <summary>
        /// Session cookie container given to every HttpWebRequest this instance makes; logIn adds
        /// the login response cookies to it and logOut swaps in an empty one, so cookies last only
        /// as long as this instance and this field.
        /// </summary>
        private CookieContainer _ccCookieJar;
        /// <summary>
        /// Endpoint for the rendering and file operations of region 1; set only by selectMode,
        /// which the constructor calls, so it is never null after construction.
        /// </summary>
        private string _strRenderingServiceUri;
        /// <summary>
        /// Endpoint used by every user and community operation of region 2.
        /// </summary>
        private string _strUserManagementServiceUri;
        /// <summary>
        /// Endpoint used only by generateDocument.
        /// </summary>
        private string _strGeneratorServiceUri;
        /// <summary>
        /// Endpoint used by the deposit and the message and status queries of region 5.
        /// </summary>
        private string _strCommunicatorServiceUri;

        /// <summary>
        /// bProduction picks the endpoint set through selectMode; the cookie container and the
        /// writer settings are created once here and reused by every later call.
        /// </summary>
        public SoapMessage(bool bProduction)
        {
            _ccCookieJar = new CookieContainer();
            _xmlWsSettings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "     ",
                NewLineChars = Environment.NewLine,
                NewLineHandling = NewLineHandling.Replace,
                OmitXmlDeclaration = true,
                NewLineOnAttributes = true
            };

            //xbrlone WebServicesURI
            selectMode(bProduction);
        }

        /// <summary>
        /// Rewrites all four endpoint fields together, so requests built afterwards go to the
        /// chosen set. It can be called again at any time, but it leaves the cookie container
        /// untouched, so cookies gained under one mode are still in the jar after switching.
        /// </summary>
        public void selectMode(bool bProduction)
        {
            // true selects the first group of paths and false the second; both groups use the same
            // host and differ only in the path segment.
            if (bProduction)
            {
                _strRenderingServiceUri = "https://www.xbrlone.com/WebServices2020/DocumentRenderingService.asmx";
                _strUserManagementServiceUri = "https://www.xbrlone.com/webservices2020/UserManagement.asmx";
                _strGeneratorServiceUri = "https://www.xbrlone.com/webservices2020/GeneratorService.asmx";
                _strCommunicatorServiceUri = "https://www.xbrlone.com/webservices2020/CommunicatorService.asmx";
            }
            else
            {
                _strRenderingServiceUri = "https://www.xbrlone.com/pre-webservices/DocumentRenderingService.asmx";
                _strUserManagementServiceUri = "https://www.xbrlone.com/pre-webservices/UserManagement.asmx";
                _strGeneratorServiceUri = "https://www.xbrlone.com/pre-webservices/GeneratorService.asmx";
                _strCommunicatorServiceUri = "https://www.xbrlone.com/pre-webservices/CommunicatorService.asmx";

            }
        }

        //-------------------------------------------------------------
        #region 1. XBRLONE RENDERING SERVICES
        //-------------------------------------------------------------
        //1A. LOGIN
        //-------------------------------------------------------------
        public List<string> logIn(string strLogInUsername, string strLogInPassword)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            // Each operation writes into its own MemoryStream; the writer's output becomes the
            // request body once WriteMessageEnd has flushed it.
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            // WriteMessageStart returns the same writer, so the reassignment keeps one writer
            // throughout; the operation element must be written between this call and
            // WriteMessageEnd so that it lands inside the SOAP Body.
            xmlwIn = WriteMessageStart(xmlwIn);
            //logIn Parameters
            xmlwIn.WriteStartElement("LogIn", "http://xbrlone.com/rendering");
            // Children are written without a namespace argument, so they appear unprefixed inside
            // the operation element that declared its namespace; the password goes out as element
            // text and is also part of the request text returned at index 0.
            xmlwIn.WriteElementString("UserEmail", strLogInUsername);
            xmlwIn.WriteElementString("Password", strLogInPassword);
            // Each WriteEndElement closes the innermost open element, so LogIn is closed here
            // before WriteMessageEnd closes Body and Envelope.
            xmlwIn.WriteEndElement();

            // Must run before ToArray: it closes the two envelope elements and flushes the writer,
            // and without the flush buffered text could be missing from the stream.
            WriteMessageEnd(xmlwIn);

            // Index 0 holds the request text decoded from the stream's UTF-8 bytes; this same
            // string is what gets posted, so the list records exactly what was sent.
            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };

            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/LogIn\\", _strRenderingServiceUri, true)));

            // logIn is the only operation that passes true for bFetchCookie, so only its response
            // cookies are copied into the jar; parseLogIn reads the reply at index 1.
            return arResult;
        }

        //-------------------------------------------------------------
        //1B. LOGOUT
        //WSDL: start. LogOut
        //-------------------------------------------------------------
        public List<string> logOut()
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //logOut Parameters
            xmlwIn.WriteStartElement("LogOut", "http://xbrlone.com/rendering");
            // LogOut carries no parameters, so the operation element is opened and closed empty;
            // the only session data the request carries is the cookies in the jar.
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/LogOut\\", _strRenderingServiceUri, false)));

            //Clear Cookie
            _ccCookieJar = new CookieContainer();

            // By this point the old jar has been used for the request and then replaced with an
            // empty one, even when the reply was an error, so a later session call needs a fresh
            // logIn.
            return arResult;
        }

        //-------------------------------------------------------------
        //1C. UploadFile
        //-------------------------------------------------------------
        public List<string> uploadFile(string strFileID, string strUploadFile, string strType)
        {
            // The whole file is read into memory before the message is built; a missing or
            // unreadable path throws here, before any request is sent. Unlike
            // GetXBRLDocumentBase64, strUploadFile is always treated as a path.
            byte[] bufBinaryContent = File.ReadAllBytes(strUploadFile);
            // Base64 grows the payload by a third: a 3,000-byte file becomes 4,000 characters, all
            // written as the text of one FileStream element.
            string bufBase64Content = Convert.ToBase64String(bufBinaryContent);

            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //Upload Parameters
            xmlwIn.WriteStartElement("UploadFile", "http://xbrlone.com/rendering");
            xmlwIn.WriteElementString("FileID", strFileID);
            xmlwIn.WriteElementString("FileStream", bufBase64Content);
            xmlwIn.WriteElementString("Type", strType);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/UploadFile\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1D. UploadFileShared
        //-------------------------------------------------------------
        public List<string> uploadFileShared(string strUploadFile, string strType, string strTitle, string strDescription, string strFileShareType, string strFilePassword, string strDedicatedCompanyKey, string strCompanyClientID, string strCustomerID)
        {
            // As in uploadFile, the path must name a readable file or this throws before anything
            // is sent.
            byte[] bufBinaryContent = File.ReadAllBytes(strUploadFile);
            string bufBase64Content = Convert.ToBase64String(bufBinaryContent);

            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //UploadShared Parameters
            xmlwIn.WriteStartElement("UploadFileShared", "http://xbrlone.com/rendering");
            xmlwIn.WriteElementString("FileStream", bufBase64Content);
            xmlwIn.WriteElementString("Type", strType);
            xmlwIn.WriteElementString("Title", strTitle);
            xmlwIn.WriteElementString("Description", strDescription);
            // Sharings wraps a single FileShareType child, so one share type is sent per call.
            xmlwIn.WriteStartElement("Sharings");
            xmlwIn.WriteElementString("FileShareType", strFileShareType);
            xmlwIn.WriteEndElement();
            // The remaining parameters follow Sharings in the order of these calls, and that order
            // is the element order on the wire.
            xmlwIn.WriteElementString("FilePassword", strFilePassword);
            xmlwIn.WriteElementString("DedicatedCompanyKey", strDedicatedCompanyKey);
            xmlwIn.WriteElementString("CompanyClientID", strCompanyClientID);
            xmlwIn.WriteElementString("CustomerID", strCustomerID);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/UploadFileShared\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1E. ListFileShared
        //-------------------------------------------------------------
        public List<string> listFileShared(string strCommunityKey, string strCompanyKeyOrEmail)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //listFileShared Parameters
            xmlwIn.WriteStartElement("ListFileShared", "http://xbrlone.com/rendering");
            // Both keys go out as element text; strCompanyKeyOrEmail is a single field whichever
            // of the two it holds.
            xmlwIn.WriteElementString("CommunityKey", strCommunityKey);
            xmlwIn.WriteElementString("CompanyKeyOrEmail", strCompanyKeyOrEmail);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/ListFileShared\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1F. DownloadFile
        //-------------------------------------------------------------
        public List<string> downloadFile(string strFileID, string strFileType)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //downloadFile Parameters
            xmlwIn.WriteStartElement("DownloadFile", "http://xbrlone.com/rendering");
            // Only identifiers are sent; the reply comes back as text at index 1, and nothing here
            // decodes any Base64 it may hold or writes a file.
            xmlwIn.WriteElementString("FileID", strFileID);
            xmlwIn.WriteElementString("FileType", strFileType);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/DownloadFile\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1G. DownloadFileShared
        //-------------------------------------------------------------
        public List<string> downloadFileShared(string strFileID, string strFileType, string strFilePassword)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //downloadFileShared Parameters
            xmlwIn.WriteStartElement("DownloadFileShared", "http://xbrlone.com/rendering");
            // Same request as downloadFile plus FilePassword, sent as element text.
            xmlwIn.WriteElementString("FileID", strFileID);
            xmlwIn.WriteElementString("FileType", strFileType);
            xmlwIn.WriteElementString("FilePassword", strFilePassword);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/DownloadFileShared\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1H. DeleteFile
        //-------------------------------------------------------------
        public List<string> deleteFile(string strFileID, string strFileType)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //DeleteFile Parameters
            xmlwIn.WriteStartElement("DeleteFile", "http://xbrlone.com/rendering");
            // Same two identifiers as downloadFile, sent to the DeleteFile action; the outcome is
            // visible only in the reply text.
            xmlwIn.WriteElementString("FileID", strFileID);
            xmlwIn.WriteElementString("FileType", strFileType);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/DeleteFile\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1I. DeleteFileShared
        //-------------------------------------------------------------
        public List<string> deleteFileShared(string strFileID, string strFilePassword)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //DeleteFileShared Parameters
            xmlwIn.WriteStartElement("DeleteFileShared", "http://xbrlone.com/rendering");
            // Identifies the shared file by ID and password only, without the file type that
            // deleteFile sends.
            xmlwIn.WriteElementString("FileID", strFileID);
            xmlwIn.WriteElementString("FilePassword", strFilePassword);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/DeleteFileShared\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1J. ApplySetting
        //-------------------------------------------------------------
        public List<string> applySetting(string strSetting, string strValue)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //ApplySetting Parameters
            xmlwIn.WriteStartElement("ApplySetting", "http://xbrlone.com/rendering");
            // Setting and Value are free strings; nothing here checks them before sending.
            xmlwIn.WriteElementString("Setting", strSetting);
            xmlwIn.WriteElementString("Value", strValue);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/ApplySetting\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1K. GetSetting
        //-------------------------------------------------------------
        public List<string> getSetting(string strSetting)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GetSetting Parameters
            xmlwIn.WriteStartElement("GetSetting", "http://xbrlone.com/rendering");
            // The setting name is the only parameter; the reply text carries the value.
            xmlwIn.WriteElementString("Setting", strSetting);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/GetSetting\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1L. RenderDocument
        //-------------------------------------------------------------
        public List<string> renderDocumentUsingFormatFile(string strXBRLDocumentContent, string strFormatFileContent, string strCacheRenderOutput, string strCacheReportLog, string strReportLogLanguage, string strCompanyClientID, string strCustomerID)
        {
            // Each content argument may be a file path or the content itself;
            // GetXBRLDocumentBase64 tells them apart with a pattern test, so the same parameter
            // accepts either.
            string bufBase64XBRLDocumentContent = GetXBRLDocumentBase64(strXBRLDocumentContent);
            // The format file goes through the same test on its own, so one argument can be a path
            // while the other is inline text.
            string bufBase64FormatFileContent = GetXBRLDocumentBase64(strFormatFileContent);

            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //RenderDocument Parameters
            xmlwIn.WriteStartElement("RenderDocument", "http://xbrlone.com/rendering");
            // Both payloads are Base64 text; the cache, language and ID arguments follow as
            // strings exactly as passed.
            xmlwIn.WriteElementString("XBRLDocumentContent", bufBase64XBRLDocumentContent);
            xmlwIn.WriteElementString("FormatFileContent", bufBase64FormatFileContent);
            xmlwIn.WriteElementString("CacheRenderOutput", strCacheRenderOutput);
            xmlwIn.WriteElementString("CacheReportLog", strCacheReportLog);
            xmlwIn.WriteElementString("ReportLogLanguage", strReportLogLanguage);
            xmlwIn.WriteElementString("CompanyClientID", strCompanyClientID);
            xmlwIn.WriteElementString("CustomerID", strCustomerID);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/RenderDocument\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //1M. RenderDocumentAuditReport
        //-------------------------------------------------------------
        public List<string> renderDocumentAuditReport(string strXBRLDocumentContent, string strCSSLocation, string strCustomFileName, string strCustomTitle, string strLanguage, string strLabelRole, string strLinkRole, string strEntityInHeader, string strPeriodInHeader, string strUnitInHeader, string strCustomDimensionsInHeader, string strShowAbstractElements, string strShowTuples, string strShowFootnotes, string strShowHiddenItems, string strShowNonInstantiatedElements, string strShowTupleContentInLinkViews, string strCacheRenderOutput, string strCacheReportLog, string strReportLogLanguage, string strCompanyClientID, string strCustomerID)
        {
            // Only the XBRL document goes through GetXBRLDocumentBase64; strCSSLocation and every
            // other argument are sent as plain text.
            string bufBase64XBRLDocumentContent = GetXBRLDocumentBase64(strXBRLDocumentContent);

            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //RenderDocument Parameters
            xmlwIn.WriteStartElement("RenderDocumentAR", "http://xbrlone.com/rendering");
            xmlwIn.WriteElementString("XBRLDocumentContent", bufBase64XBRLDocumentContent);
            xmlwIn.WriteElementString("CSSLocation", strCSSLocation);
            xmlwIn.WriteElementString("CustomFileName", strCustomFileName);
            xmlwIn.WriteElementString("CustomTitle", strCustomTitle);
            xmlwIn.WriteElementString("Language", strLanguage);
            xmlwIn.WriteElementString("LabelRole", strLabelRole);
            xmlwIn.WriteElementString("LinkRole", strLinkRole);
            xmlwIn.WriteElementString("EntityInHeader", strEntityInHeader);
            xmlwIn.WriteElementString("PeriodInHeader", strPeriodInHeader);
            xmlwIn.WriteElementString("UnitInHeader", strUnitInHeader);
            xmlwIn.WriteElementString("CustomDimensionsInHeader", strCustomDimensionsInHeader);
            // The Show and InHeader switches are strings rather than bools, so the caller controls
            // their literal text.
            xmlwIn.WriteElementString("ShowAbstractElements", strShowAbstractElements);
            xmlwIn.WriteElementString("ShowTuples", strShowTuples);
            xmlwIn.WriteElementString("ShowFootnotes", strShowFootnotes);
            xmlwIn.WriteElementString("ShowHiddenItems", strShowHiddenItems);
            xmlwIn.WriteElementString("ShowNonInstantiatedElements", strShowNonInstantiatedElements);
            xmlwIn.WriteElementString("ShowTupleContentInLinkViews", strShowTupleContentInLinkViews);
            xmlwIn.WriteElementString("CacheRenderOutput", strCacheRenderOutput);
            xmlwIn.WriteElementString("CacheReportLog", strCacheReportLog);
            xmlwIn.WriteElementString("ReportLogLanguage", strReportLogLanguage);
            xmlwIn.WriteElementString("CompanyClientID", strCompanyClientID);
            xmlwIn.WriteElementString("CustomerID", strCustomerID);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/rendering/RenderDocumentAR\\", _strRenderingServiceUri, false)));

            return arResult;
        }

        #endregion
        //-------------------------------------------------------------

        //-------------------------------------------------------------
        #region 2. XBRLONE UMS: USER MANAGEMENT SERVICES
        //-------------------------------------------------------------
        //2A. CreateUser
        //-------------------------------------------------------------
        public List<string> createUser(string strEmail, string strFirstName, string strLastName, string strPhoneNumber, string strJobTitle, string strDepartment)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //CreateUser Parameters
            xmlwIn.WriteStartElement("CreateUser", "http://xbrlone.com/UMS");
            // The six fields go out in this order as element text; no field is checked or trimmed.
            xmlwIn.WriteElementString("Email", strEmail);
            xmlwIn.WriteElementString("FirstName", strFirstName);
            xmlwIn.WriteElementString("LastName", strLastName);
            xmlwIn.WriteElementString("PhoneNumber", strPhoneNumber);
            xmlwIn.WriteElementString("JobTitle", strJobTitle);
            xmlwIn.WriteElementString("Department", strDepartment);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            // As with every region 2 call, the request goes to the user-management endpoint and
            // carries the session cookies from the jar.
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/CreateUser\\", _strUserManagementServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //2B. DeleteUser
        //-------------------------------------------------------------
        public List<string> deleteUser(string strUserEmail)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //DeleteUser Parameters
            xmlwIn.WriteStartElement("DeleteUser", "http://xbrlone.com/UMS");
            // The user is identified only by email.
            xmlwIn.WriteElementString("UserEmail", strUserEmail);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/DeleteUser\\", _strUserManagementServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //2C. ModifyUser
        //-------------------------------------------------------------
        public List<string> modifyUser()
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //ModifyUser Parameters
            xmlwIn.WriteStartElement("ModifyUser", "http://xbrlone.com/UMS");
            xmlwIn.WriteElementString("UserEmail", "");
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/ModifyUser\\", _strUserManagementServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //2D. GetUserInfo
        //-------------------------------------------------------------
        public List<string> getUser(string strUserEmail)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GetUser Parameters
            xmlwIn.WriteStartElement("GetUserInfo", "http://xbrlone.com/UMS");
            // The element written is GetUserInfo; parseGetUser reads the reply.
            xmlwIn.WriteElementString("UserEmail", strUserEmail);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/GetUserInfo\\", _strUserManagementServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //2E. GetCommunityMembers
        //-------------------------------------------------------------
        public List<string> getCommunityMembers(string strCommunityKey)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GetCommunityMembers Parameters
            xmlwIn.WriteStartElement("GetCommunityMembers", "http://xbrlone.com/UMS");
            // Returns the raw reply; no parser in this class reads the member list.
            xmlwIn.WriteElementString("CommunityKey", strCommunityKey);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/GetCommunityMembers\\", _strUserManagementServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //2F. GetCommunityMembershipStatus
        //-------------------------------------------------------------
        public List<string> getCommunityMembershipStatus(string strEmail)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GetCommunityMembershipStatus Parameters
            xmlwIn.WriteStartElement("GetCommunityMembershipStatus", "http://xbrlone.com/UMS");
            // The email is the only parameter.
            xmlwIn.WriteElementString("Email", strEmail);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/GetCommunityMembershipStatus\\", _strUserManagementServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //2G. SetIndividualMembershipStatus
        //-------------------------------------------------------------
        public List<string> setIndividualMembershipStatus(string strEmail, string strNewStatus)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //SetIndividualMembershipStatus Parameters
            xmlwIn.WriteStartElement("SetIndividualMembershipStatus", "http://xbrlone.com/UMS");
            // strNewStatus is sent as element text exactly as given.
            xmlwIn.WriteElementString("Email", strEmail);
            xmlwIn.WriteElementString("NewStatus", strNewStatus);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/SetIndividualMembershipStatus\\", _strUserManagementServiceUri, false)));

            return arResult;
        }

        //-------------------------------------------------------------
        //2H. InviteCommunityMember
        //-------------------------------------------------------------
        public List<string> inviteCommunityMember(string strEmail, string strInvitationSubject, string strInvitationBody, string strExpireDate)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //InviteCommunityMember Parameters
            xmlwIn.WriteStartElement("InviteCommunityMember", "http://xbrlone.com/UMS");
            xmlwIn.WriteElementString("Email", strEmail);
            xmlwIn.WriteElementString("InvitationSubject", strInvitationSubject);
            xmlwIn.WriteElementString("InvitationBody", strInvitationBody);
            // ExpireDate is passed through as text with no parsing, unlike the date arguments of
            // the region 5 queries, which go through Convert.ToDateTime.
            xmlwIn.WriteElementString("ExpireDate", strExpireDate);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/UMS/InviteCommunityMember\\", _strUserManagementServiceUri, false)));

            return arResult;
        }



        #endregion
        //-------------------------------------------------------------

        //-------------------------------------------------------------
        #region 3. XBRLONE GENERATOR SERVICES
        //-------------------------------------------------------------
        //3A. GenerateDocument
        //-------------------------------------------------------------
        public List<string> generateDocument(string strSourceFile, string strMapFile, string strTemplateDocument, List<string> lstTaxonomyIdentifier, string strv4GeneratorSourceControlType, List<string> lstArguments, string strLang, string strValueModify, string strDoAuditReport, string strCompanyClientID, string strCustomerID, string strCustomField1, string strCustomField2, string strCustomField3, string strDoValidate, string strStoreToUser, string strStoreFileName, string strCacheResultDocument, string strCacheReportLog, string strReportLogLanguage)
        {
            // Source and map files each go through the path-or-content test in
            // GetXBRLDocumentBase64.
            string bufBase64SourceFile = GetXBRLDocumentBase64(strSourceFile);
            string bufBase64MapFile = GetXBRLDocumentBase64(strMapFile);

            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GenerateDocument Parameters
            xmlwIn.WriteStartElement("GenerateDocument", "http://xbrlone.com/generator");
            xmlwIn.WriteElementString("SourceFile", bufBase64SourceFile);
            xmlwIn.WriteElementString("MapFile", bufBase64MapFile);
            // strTemplateDocument is sent as plain text, without the path test or Base64 encoding.
            xmlwIn.WriteElementString("TemplateDocument", strTemplateDocument);
            // Each identifier becomes its own string child, in list order; an empty list writes an
            // empty TaxonomyIdentifier element, and a null list throws in the loop before anything
            // is sent.
            xmlwIn.WriteStartElement("TaxonomyIdentifier");
            foreach (var strTaxonomyIdentifier in lstTaxonomyIdentifier)
            {
                xmlwIn.WriteElementString("string", strTaxonomyIdentifier);
            }
            xmlwIn.WriteEndElement();
            // PriorityOrder and PriorityList nest one v4GeneratorSourceControlType value, so only
            // one entry can be given per call.
            xmlwIn.WriteStartElement("PriorityOrder");
            xmlwIn.WriteStartElement("PriorityList");
            xmlwIn.WriteElementString("v4GeneratorSourceControlType", strv4GeneratorSourceControlType);
            xmlwIn.WriteEndElement();
            xmlwIn.WriteEndElement();
            // Same pattern as TaxonomyIdentifier: one string child per argument, an empty element
            // for an empty list.
            xmlwIn.WriteStartElement("Arguments");
            foreach (var strArgument in lstArguments)
            {
                xmlwIn.WriteElementString("string", strArgument);
            }
            xmlwIn.WriteEndElement();
            // The remaining flags and fields go out as strings after Arguments, in the order of
            // these calls.
            xmlwIn.WriteElementString("Lang", strLang);
            xmlwIn.WriteElementString("ValueModify", strValueModify);
            xmlwIn.WriteElementString("DoAuditReport", strDoAuditReport);
            xmlwIn.WriteElementString("CompanyClientID", strCompanyClientID);
            xmlwIn.WriteElementString("CustomerID", strCustomerID);
            xmlwIn.WriteElementString("CustomField1", strCustomField1);
            xmlwIn.WriteElementString("CustomField2", strCustomField2);
            xmlwIn.WriteElementString("CustomField3", strCustomField3);
            xmlwIn.WriteElementString("DoValidate", strDoValidate);
            xmlwIn.WriteElementString("StoreToUser", strStoreToUser);
            xmlwIn.WriteElementString("StoreFileName", strStoreFileName);
            xmlwIn.WriteElementString("CacheResultDocument", strCacheResultDocument);
            xmlwIn.WriteElementString("CacheReportLog", strCacheReportLog);
            xmlwIn.WriteElementString("ReportLogLanguage", strReportLogLanguage);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/generator/GenerateDocument\\", _strGeneratorServiceUri, false)));

            return arResult;
        }

        #endregion
        //-------------------------------------------------------------

        //-------------------------------------------------------------
        #region 5. XBRLONE COMMUNICATOR SERVICES
        //-------------------------------------------------------------
        //5A. DepositDocument
        //-------------------------------------------------------------
        public List<string> depositDocument(string strFileContent, string strFileName, string strMessageType, string strAanleverkenmerk, string strIdentityNumber, string strIdentityType, string strIdentityRole, string strCompanyClientID, string strCustomerID)
        {
            // strFileContent may be a path or inline content; GetXBRLDocumentBase64 decides which.
            string bufBase64FileContent = GetXBRLDocumentBase64(strFileContent);

            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //DepositDocument Parameters
            xmlwIn.WriteStartElement("DepositDocument", "http://xbrlone.com/communicator");
            xmlwIn.WriteElementString("FileContent", bufBase64FileContent);
            xmlwIn.WriteElementString("FileName", strFileName);
            // Exact, case-sensitive comparison: only the literal Suppletie is replaced by OBSUP,
            // and any other value, including suppletie in lowercase, is sent unchanged.
            if (strMessageType == "Suppletie")
            {
                xmlwIn.WriteElementString("MessageType", "OBSUP");
            }
            else
            {
                xmlwIn.WriteElementString("MessageType", strMessageType);
            }

            // The element uses a capital K in AanleverKenmerk, while the parameter is spelled
            // strAanleverkenmerk; parseDepositDocument reads the AanleverKenmerk tag from the
            // reply.
            xmlwIn.WriteElementString("AanleverKenmerk", strAanleverkenmerk);
            xmlwIn.WriteElementString("IdentityNumber", strIdentityNumber);
            xmlwIn.WriteElementString("IdentityType", strIdentityType);
            xmlwIn.WriteElementString("IdentityRole", strIdentityRole);
            xmlwIn.WriteElementString("CompanyClientID", strCompanyClientID);
            xmlwIn.WriteElementString("CustomerID", strCustomerID);
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/communicator/DepositDocument\\", _strCommunicatorServiceUri, false)));

            return arResult;
        }

        //5B. GetMessageKenmerk
        //-------------------------------------------------------------

        public List<string> getMessageKenmerk(string strKenmerk, string strDateFrom, string strDateTo)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GetMessageKenmerk Parameters
            xmlwIn.WriteStartElement("GetMessageKenmerk", "http://xbrlone.com/communicator");
            xmlwIn.WriteElementString("Kenmerk", strKenmerk);
            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it cannot read, and a null string becomes DateTime.MinValue, giving
            // 0001-01-01T00:00:00.000+01:00. Date drops the time, so the result always ends in
            // T00:00:00.000 followed by +01:00, which is literal text and is not taken from the
            // input or the machine's time zone.
            xmlwIn.WriteElementString("DateFrom", Convert.ToDateTime(strDateFrom).Date.ToString("yyyy-MM-ddTHH:mm:ss.000+01:00"));
            xmlwIn.WriteElementString("DateTo", Convert.ToDateTime(strDateTo).Date.ToString("yyyy-MM-ddTHH:mm:ss.000+01:00"));
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/communicator/GetMessageKenmerk\\", _strCommunicatorServiceUri, false)));

            return arResult;
        }
        //5C. GetMessagesList
        //-------------------------------------------------------------
        public List<string> getMessagesList(string strKenmerk, string strDateFrom, string strDateTo)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GetMessagesList Parameters
            xmlwIn.WriteStartElement("GetMessagesList", "http://xbrlone.com/communicator");
            // The first argument, named strKenmerk, is sent as the MessageType element rather than
            // as a Kenmerk.
            xmlwIn.WriteElementString("MessageType", strKenmerk);
            // Same date handling as getMessageKenmerk: midnight of each given day with the fixed
            // +01:00 suffix.
            xmlwIn.WriteElementString("DateFrom", Convert.ToDateTime(strDateFrom).Date.ToString("yyyy-MM-ddTHH:mm:ss.000+01:00"));
            xmlwIn.WriteElementString("DateTo", Convert.ToDateTime(strDateTo).Date.ToString("yyyy-MM-ddTHH:mm:ss.000+01:00"));
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/communicator/GetMessagesList\\", _strCommunicatorServiceUri, false)));

            return arResult;
        }
        //5D. GetStatusProcesses
        //-------------------------------------------------------------
        public List<string> getStatusProcesses(string strKenmerk, string strDateFrom, string strDateTo)
        {
            //CREATE XML MESSAGE
            var mStreamIn = new MemoryStream();
            var xmlwIn = XmlWriter.Create(mStreamIn, _xmlWsSettings);
            xmlwIn = WriteMessageStart(xmlwIn);
            //GetStatusProcesses Parameters
            xmlwIn.WriteStartElement("GetStatusProcesses", "http://xbrlone.com/communicator");
            // parseGetStatusProcesses reads the reply to this request.
            xmlwIn.WriteElementString("Kenmerk", strKenmerk);
            xmlwIn.WriteElementString("DateFrom", Convert.ToDateTime(strDateFrom).Date.ToString("yyyy-MM-ddTHH:mm:ss.000+01:00"));
            xmlwIn.WriteElementString("DateTo", Convert.ToDateTime(strDateTo).Date.ToString("yyyy-MM-ddTHH:mm:ss.000+01:00"));
            xmlwIn.WriteEndElement();

            WriteMessageEnd(xmlwIn);

            var arResult = new List<string>
                           {
                               (new string(Encoding.UTF8.GetChars(mStreamIn.ToArray())))
                           };
            //Process Method
            arResult.Add(prettifyDetail(processSemansysRequest(arResult[0], "http://xbrlone.com/communicator/GetStatusProcesses\\", _strCommunicatorServiceUri, false)));

            return arResult;
        }
        #endregion

        //-------------------------------------------------------------

        //-------------------------------------------------------------
        #region 9. PRIVATE
        //-------------------------------------------------------------
        private string GetXBRLDocumentBase64(string strXBRLDocumentContent)
        {
            //Check content or file

            Regex formRegExXBRLDocumentContent = new Regex(@"\.\w\w\w",
                                        RegexOptions.IgnoreCase
                                        | RegexOptions.Compiled
                                        | RegexOptions.IgnorePatternWhitespace);

            // The pattern matches a dot followed by three word characters anywhere in the text,
            // such as report.xbrl or C:\data\file.xml; it also matches inline content that merely
            // contains such a sequence. A null argument throws here.
            var match = formRegExXBRLDocumentContent.Match(strXBRLDocumentContent);

            byte[] bufXBRLDocumentContent;
            if (match.Success && !strXBRLDocumentContent.ToLower().Contains("http"))
            {
                // A matching string that names no existing file throws here, before the message is
                // built.
                bufXBRLDocumentContent = File.ReadAllBytes(strXBRLDocumentContent);
            }
            else
            {
                // Everything else, including text with no dot-plus-three-characters sequence at
                // all, is encoded as UTF-8 bytes.
                bufXBRLDocumentContent = Encoding.UTF8.GetBytes(strXBRLDocumentContent);
            }

            // Both branches end as Base64; for example the three UTF-8 bytes of abc become YWJj.
            return Convert.ToBase64String(bufXBRLDocumentContent);
        }

        /// <summary>
        /// Opens the two envelope levels every request needs and returns the same writer;
        /// afterwards the writer sits inside soap12:Body, and WriteMessageEnd must be called once
        /// to close both levels.
        /// </summary>
        private XmlWriter WriteMessageStart(XmlWriter xmlwInput)
        {
            // WriteStartDocument is called, but with OmitXmlDeclaration in the shared settings no
            // declaration text is written.
            xmlwInput.WriteStartDocument();
            // Binds the soap12 prefix to the SOAP 1.2 envelope namespace, which goes with the
            // application/soap+xml content type used when posting.
            xmlwInput.WriteStartElement("soap12", "Envelope", "http://www.w3.org/2003/05/soap-envelope");
            // The xmlns prefix makes the writer emit these two attributes as namespace
            // declarations for xsi and xsd on the envelope.
            xmlwInput.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            xmlwInput.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");
            // A null namespace with an already bound prefix makes the writer reuse the namespace
            // bound to soap12 on the envelope.
            xmlwInput.WriteStartElement("soap12", "Body", null);

            return xmlwInput;
        }

        /// <summary>
        /// The caller must already have closed its operation element; the first WriteEndElement
        /// then closes Body and the second closes Envelope.
        /// </summary>
        private void WriteMessageEnd(XmlWriter xmlwInput)
        {
            xmlwInput.WriteEndElement();
            xmlwInput.WriteEndElement();
            xmlwInput.WriteEndDocument();
            // Flush pushes buffered output into the MemoryStream so the caller's ToArray sees the
            // whole message; after Close the writer cannot be written to again.
            xmlwInput.Flush();
            xmlwInput.Close();
        }

        /// <summary>
        /// Posts one SOAP message and returns the reply body as a string; on a WebException it
        /// returns the exception text instead, so a failure arrives as an ordinary string and can
        /// be told apart only by its content.
        /// </summary>
        private string processSemansysRequest(string strMessage, string strAction, string strServiceURI, bool bFetchCookie)
        {
            // The string is re-encoded as UTF-8 to match the charset in the content type, and its
            // byte count becomes ContentLength.
            byte[] byteArray = Encoding.UTF8.GetBytes(strMessage);

            // ServicePointManager settings are process-wide statics, so each call also sets them
            // for every other HttpWebRequest in the process; TLS 1.2 or 1.3 is allowed.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            ServicePointManager.Expect100Continue = true;

            // Create a new HttpWebRequest Object to the mentioned URL. 
            var webRequest = (HttpWebRequest)WebRequest.Create(strServiceURI);
            webRequest.KeepAlive = true;
            // The request is sent as HTTP/1.0 while KeepAlive is set.
            webRequest.ProtocolVersion = HttpVersion.Version10;
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            // The SOAP action travels as the action parameter of the content type, the SOAP 1.2
            // form, not in a separate SOAPAction header; the caller's action string is appended
            // exactly as given.
            webRequest.ContentType = "application/soap+xml; charset=utf-8; action=" + strAction;
            // Must equal the number of bytes written below; the Write call sends exactly
            // byteArray.Length bytes.
            webRequest.ContentLength = byteArray.Length;
            // The Host header is set to a fixed value and does not follow the URI chosen by
            // selectMode.
            webRequest.Host = "xbrlone.com";
            // Sharing one container lets cookies captured by logIn go out with every later request
            // from this instance.
            webRequest.CookieContainer = _ccCookieJar;//Session Cookie Container

            // Opening and writing the request stream happen outside the try, so connection or TLS
            // failures at this point throw to the caller instead of becoming result text.
            var newStream = webRequest.GetRequestStream();
            newStream.Write(byteArray, 0, byteArray.Length);
            newStream.Close();

            try
            {
                // GetResponse throws WebException for non-success HTTP status codes, which sends
                // control to the catch below.
                var response = (HttpWebResponse)webRequest.GetResponse();               

                //Retrieve Cookie
                if (bFetchCookie)
                {
                    // Each response cookie is copied with only its name, value and path and added
                    // under the request URI, so its domain comes from that URI.
                    for (var j = 0; j < response.Cookies.Count; j++)
                    {
                        var c = response.Cookies[j];
                        var c2 = new Cookie(c.Name, c.Value, c.Path);
                        _ccCookieJar.Add(new Uri(webRequest.RequestUri.ToString()), c2);
                    }
                }

                // The whole reply body is read as text, as UTF-8 unless a byte order mark says
                // otherwise.
                var result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                // Closing the response releases the connection back to the pool.
                response.Close();

                return result;
            }
            catch (WebException ex)
            {
                // The error response, if any, is closed without its body being read, and
                // ex.ToString(), message plus stack trace, becomes the result; prettifyDetail then
                // fails to parse it and passes it through unchanged.
                ex.Response?.Close();
                //return process Fault
                return ex.ToString();
            }
        }

        /// <summary>
        /// Re-indents an XML string with the shared writer settings; any text XElement.Parse
        /// rejects, such as the exception text from processSemansysRequest or an empty reply, is
        /// returned exactly as it came in.
        /// </summary>
        private string prettifyDetail(string strXml)
        {
            try
            {
                var sb = new StringBuilder();

                var element = XElement.Parse(strXml);

                // With OmitXmlDeclaration set, the output starts directly with the root element;
                // the using block disposes the writer so all text is in sb before ToString runs.
                using (var xmlWriter = XmlWriter.Create(sb, _xmlWsSettings))
                {
                    element.Save(xmlWriter);
                }

                return sb.ToString();
            }
            catch
            {
                // The bare catch takes every exception type, not only XML parse errors.
                return strXml;
            }
        }

        /// <summary>
        /// Every parse pattern goes through here, so all of them ignore case: a pattern for
        /// &lt;kenmerk&gt; also matches &lt;Kenmerk&gt;. A new Regex is built on each call, and
        /// IgnorePatternWhitespace would strip spaces from a pattern, which none of the patterns
        /// here contain.
        /// </summary>
        private Regex formRegex(string strInput)
        {
            return new Regex(strInput, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        }

        /// <summary>
        /// Uses lookbehind and lookahead so each match is only the text between the tags; for
        /// example &lt;Success&gt;true&lt;/Success&gt; yields true.
        /// </summary>
        public LoginResult parseLogIn(string strInput)
        {
            var lr = new LoginResult();

            // (?ms) turns on multiline and singleline mode; singleline lets .* cross the line
            // breaks of an indented reply. The .* is greedy, so if a tag occurs more than once the
            // match runs from the first opening tag to the last closing tag.
            var objRegex = formRegex(@"(?ms)(?<=<Success>).*(?=</Success>)");
            var mcTest = objRegex.Match(strInput);

            // Without a Success tag nothing else is read, and the returned object holds only what
            // LoginResult itself sets.
            if (mcTest.Success)
            {
                lr.success = mcTest.ToString();

                objRegex = formRegex(@"(?ms)(?<=<Conditions>).*(?=</Conditions>)");
                // A missing tag yields a failed match whose ToString is an empty string, so such
                // fields become "" rather than null.
                lr.conditions = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<UserID>).*(?=</UserID>)");
                lr.userID = objRegex.Match(strInput).ToString();
            }

            return lr;
        }

        public GetUserResult parseGetUser(string strInput)
        {
            // Fills nested objects on lr, so GetUserResult must provide non-null company, user,
            // communities and services members, or the assignments below throw.
            var lr = new GetUserResult();

            var objRegex = formRegex(@"(?ms)(?<=<Success>).*(?=</Success>)");
            var mcTest = objRegex.Match(strInput);

            if (mcTest.Success)
            {
                lr.success = mcTest.ToString();

                objRegex = formRegex(@"(?ms)(?<=<Conditions>).*(?=</Conditions>)");
                lr.conditions = objRegex.Match(strInput).ToString();

                //Company Info
                objRegex = formRegex(@"(?ms)(?<=<Company>.*<Name>).*(?=</Name>.*</Company>)");
                // .NET accepts the variable-length lookbehind (?<=<Company>.*<Name>), so a Name
                // only counts when an opening Company tag lies somewhere before it and, through
                // the lookahead, a closing Company tag somewhere after it; the greedy middle then
                // runs to the last such </Name>.
                lr.company.name = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<CompanyKey>).*(?=</CompanyKey>.*</Company>)");
                lr.company.companyKey = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<BusinessNumber>).*(?=</BusinessNumber>.*</Company>)");
                lr.company.businessNumber = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<Industry>).*(?=</Industry>.*</Company>)");
                lr.company.industry = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<Country>).*(?=</Country>.*</Company>)");
                lr.company.country = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<City>).*(?=</City>.*</Company>)");
                lr.company.city = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<Province>).*(?=</Province>.*</Company>)");
                lr.company.province = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<AddressStreet>).*(?=</AddressStreet>.*</Company>)");
                lr.company.addressStreet = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<PostCode>).*(?=</PostCode>.*</Company>)");
                lr.company.postCode = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Company>.*<PhoneNumber>).*(?=</PhoneNumber>.*</Company>)");
                lr.company.phoneNumber = objRegex.Match(strInput).ToString();

                // User Info
                objRegex = formRegex(@"(?ms)(?<=<User>.*<Email>).*(?=</Email>.*</User>)");
                // The User fields use the same bracketing with <User> and </User>, so tags that
                // appear in both sections, such as Country or City, are taken from the User
                // section for these fields.
                lr.user.email = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<CreatedDate>).*(?=</CreatedDate>.*</User>)");
                lr.user.createdDate = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<LastLoginDate>).*(?=</LastLoginDate>.*</User>)");
                lr.user.lastLoginDate = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<FirstName>).*(?=</FirstName>.*</User>)");
                lr.user.firstName = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<LastName>).*(?=</LastName>.*</User>)");
                lr.user.lastName = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<Country>).*(?=</Country>.*</User>)");
                lr.user.country = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<City>).*(?=</City>.*</User>)");
                lr.user.city = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<Province>).*(?=</Province>.*</User>)");
                lr.user.province = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<AddressStreet>).*(?=</AddressStreet>.*</User>)");
                lr.user.addressStreet = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<PostCode>).*(?=</PostCode>.*</User>)");
                lr.user.postCode = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<PhoneNumber>).*(?=</PhoneNumber>.*</User>)");
                lr.user.phoneNumber = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<User>.*<JobTitle>).*(?=</JobTitle>.*</User>)");
                lr.user.jobTitle = objRegex.Match(strInput).ToString();

                //Communities Info
                objRegex = formRegex(@"(?ms)(?<=<Communities>).*(?=</Communities>)");
                // The lazy .*? stops at the first </Community>, so each Community element yields
                // its own match instead of one match spanning all of them.
                var objOuterRegex = formRegex(@"(?ms)(?<=<Community>).*?(?=</Community>)");

                // The match collection is built from the Communities text captured before the loop
                // starts, so reassigning objRegex inside the loop does not change what is
                // iterated; a missing Communities tag gives "" and the loop adds nothing.
                foreach (Match communityMatch in objOuterRegex.Matches(objRegex.Match(strInput).ToString()))
                {
                    var ci = new CommunityInfo();

                    objRegex = formRegex(@"(?ms)(?<=<Name>).*(?=</Name>)");
                    // Within one Community block the greedy field patterns are bounded by that
                    // block; for example <Name>A</Name><CommunityKey>K</CommunityKey> yields name
                    // A and key K.
                    ci.name = objRegex.Match(communityMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<CommunityKey>).*(?=</CommunityKey>)");
                    ci.communityKey = objRegex.Match(communityMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<CreatedDate>).*(?=</CreatedDate>)");
                    ci.createdDate = objRegex.Match(communityMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<CreatedBy>).*(?=</CreatedBy>)");
                    ci.createdBy = objRegex.Match(communityMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<ExpireDate>).*(?=</ExpireDate>)");
                    ci.expireDate = objRegex.Match(communityMatch.Value).ToString();

                    lr.communities.Add(ci);
                }

                //Service Info
                objRegex = formRegex(@"(?ms)(?<=<Services>).*(?=</Services>)");
                // Each lazy <string> match inside Services becomes one entry in lr.services, in
                // document order; three string elements give three entries.
                objOuterRegex = formRegex(@"(?ms)(?<=<string>).*?(?=</string>)");

                foreach (Match serviceMatch in objOuterRegex.Matches(objRegex.Match(strInput).ToString()))
                {
                    lr.services.Add(serviceMatch.Value);
                }

                objRegex = formRegex(@"(?ms)(?<=<ReportLog>).*(?=</ReportLog>)");
                // ReportLog and ErrorMessage are searched in the whole reply, not inside a
                // section.
                lr.reportLog = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<ErrorMessage>).*(?=</ErrorMessage>)");
                lr.errorMessage = objRegex.Match(strInput).ToString();
            }

            return lr;
        }

        /// <summary>
        /// Reads Success and, only when it is present, four more tags from the whole reply.
        /// </summary>
        public GenerateDocumentResult parseGenerateDocument(string strInput)
        {
            var gdr = new GenerateDocumentResult();

            var objRegex = formRegex(@"(?ms)(?<=<Success>).*(?=</Success>)");
            var mcTest = objRegex.Match(strInput);

            if (mcTest.Success)
            {
                gdr.success = mcTest.ToString();

                objRegex = formRegex(@"(?ms)(?<=<AuditReportContent>).*(?=</AuditReportContent>)");
                gdr.auditReportContent = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<ReportLog>).*(?=</ReportLog>)");
                gdr.reportLog = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Conditions>).*(?=</Conditions>)");
                gdr.conditions = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<XbrlDocument>).*(?=</XbrlDocument>)");
                // XbrlDocument and AuditReportContent are kept as the raw text between the tags,
                // with no Base64 decoding and no unescaping of XML entities.
                gdr.xbrlDocument = objRegex.Match(strInput).ToString();
            }

            return gdr;
        }

        /// <summary>
        /// Same Success-gated pattern as the other parsers, copying each status and identity tag of
        /// a deposit reply into DepositDocumentResult.
        /// </summary>
        public DepositDocumentResult parseDepositDocument(string strInput)
        {
            var ddr = new DepositDocumentResult();

            var objRegex = formRegex(@"(?ms)(?<=<Success>).*(?=</Success>)");
            var mcTest = objRegex.Match(strInput);

            if (mcTest.Success)
            {
                ddr.success = mcTest.ToString();

                objRegex = formRegex(@"(?ms)(?<=<Berichtsoort>).*(?=</Berichtsoort>)");
                ddr.berichtsoort = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<EerderAanleverKenmerk>).*(?=</EerderAanleverKenmerk>)");
                // Each lookbehind begins with <, so <EerderAanleverKenmerk> matches only its own
                // pattern; for the same reason the AanleverKenmerk and Kenmerk patterns below do
                // not match inside it, because letters rather than < stand before those names
                // there.
                ddr.eerderAanleverKenmerk = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<IdentiteitBelanghebbende>).*(?=</IdentiteitBelanghebbende>)");
                ddr.identiteitBelanghebbende = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<IdentiteitOntvanger>).*(?=</IdentiteitOntvanger>)");
                ddr.identiteitOntvanger = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Kenmerk>).*(?=</Kenmerk>)");
                ddr.kenmerk = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<RolBelanghebbende>).*(?=</RolBelanghebbende>)");
                ddr.rolBelanghebbende = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<StatusCode>).*(?=</StatusCode>)");
                ddr.statusCode = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<StatusDetails>).*(?=</StatusDetails>)");
                ddr.statusDetails = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<StatusFoutCodeDetails>).*(?=</StatusFoutCodeDetails>)");
                // The StatusFoutCodeDetails tag is stored in statusFoutCode as raw inner text,
                // child tags included.
                ddr.statusFoutCode = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<StatusOmschrijving>).*(?=</StatusOmschrijving>)");
                ddr.statusOmschrijving = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<TijdstempelAangeleverd>).*(?=</TijdstempelAangeleverd>)");
                ddr.tijdstempelAangeleverd = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<TijdstempelStatus>).*(?=</TijdstempelStatus>)");
                ddr.tijdstempelStatus = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<TijdstempelStatusSpecified>).*(?=</TijdstempelStatusSpecified>)");
                ddr.tijdstempelStatusSpecified = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<ReportingFault>).*(?=</ReportingFault>)");
                ddr.reportingFault = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Conditions>).*(?=</Conditions>)");
                ddr.conditions = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<AanleverKenmerk>).*(?=</AanleverKenmerk>)");
                // Matches only a tag spelled AanleverKenmerk right after <, in any case, so
                // EerderAanleverKenmerk is not picked up here.
                ddr.aanleverKenmerk = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<FaultActor>).*(?=</FaultActor>)");
                ddr.faultActor = objRegex.Match(strInput).ToString();
            }

            return ddr;
        }

        /// <summary>
        /// Reads a status reply into StatusProcessInfo, with one StatusProcessDetail per
        /// StatusDetail element, each holding two nested detail objects.
        /// </summary>
        public StatusProcessInfo parseGetStatusProcesses(string strInput)
        {
            var spi = new StatusProcessInfo();

            var objRegex = formRegex(@"(?ms)(?<=<Success>).*(?=</Success>)");
            var mcTest = objRegex.Match(strInput);

            if (mcTest.Success)
            {
                spi.success = mcTest.ToString();

                objRegex = formRegex(@"(?ms)(?<=<ReportingFault>).*(?=</ReportingFault>)");
                spi.reportingFault = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<Conditions>).*(?=</Conditions>)");
                spi.conditions = objRegex.Match(strInput).ToString();

                objRegex = formRegex(@"(?ms)(?<=<StatusResult>).*(?=</StatusResult>)");
                // Each StatusDetail is cut out lazily, as with Community in parseGetUser, so every
                // status becomes its own match within the StatusResult text.
                var objOuterRegex = formRegex(@"(?ms)(?<=<StatusDetail>).*?(?=</StatusDetail>)");

                foreach (Match statusMatch in objOuterRegex.Matches(objRegex.Match(strInput).ToString()))
                {
                    var spd = new StatusProcessDetail();

                    objRegex = formRegex(@"(?ms)(?<=<identiteitbelanghebbende>).*?(?=</identiteitbelanghebbende>)");
                    // The identiteitbelanghebbende block is cut out lazily first, and Nummer and
                    // Type are then read only inside that block; ignoring case lets the lowercase
                    // pattern match any casing of the tag.
                    var ibb = objRegex.Match(statusMatch.Value).ToString();
                    var ibb2 = new IndentiteitbelanghebbendeDetails();

                    objRegex = formRegex(@"(?ms)(?<=<Nummer>).*(?=</Nummer>)");
                    // If the block is missing, ibb is "" and both Nummer and Type become "".
                    ibb2.nummer = objRegex.Match(ibb).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<Type>).*(?=</Type>)");
                    ibb2.type = objRegex.Match(ibb).ToString();

                    spd.identiteitbelanghebbende = ibb2;

                    objRegex = formRegex(@"(?ms)(?<=<kenmerk>).*(?=</kenmerk>)");
                    // kenmerk, statusCode and the following fields are searched within the current
                    // StatusDetail text only.
                    spd.kenmerk = objRegex.Match(statusMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<statusCode>).*(?=</statusCode>)");
                    spd.statusCode = objRegex.Match(statusMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<statusDetails>).*(?=</statusDetails>)");
                    spd.statusDetails = objRegex.Match(statusMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<statusFoutcode>).*(?=</statusFoutcode>)");
                    // Same two-step extraction as identiteitbelanghebbende: the statusFoutcode
                    // block first, then foutbeschrijving and foutcode inside it.
                    var fout = objRegex.Match(statusMatch.Value).ToString();
                    var fout2 = new StatusFoutCodeDetails();

                    objRegex = formRegex(@"(?ms)(?<=<foutbeschrijving>).*(?=</foutbeschrijving>)");
                    fout2.foutBeschrijving = objRegex.Match(fout).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<foutcode>).*(?=</foutcode>)");
                    fout2.foutCode = objRegex.Match(fout).ToString();

                    spd.statusFoutcode = fout2;

                    objRegex = formRegex(@"(?ms)(?<=<statusOmschrijving>).*(?=</statusOmschrijving>)");
                    spd.statusOmschrijving = objRegex.Match(statusMatch.Value).ToString();

                    objRegex = formRegex(@"(?ms)(?<=<tijdstempelStatus>).*(?=</tijdstempelStatus>)");
                    spd.tijdstempelStatus = objRegex.Match(statusMatch.Value).ToString();

                    // One entry per StatusDetail, in document order.
                    spi.statusDetail.Add(spd);
                }


            }

            // Without a Success tag this method adds no entries to statusDetail.
            return spi;
        }
        #endregion
        //-------------------------------------------------------------
    }
}
